/*
 * Parses the launch argument into a payload, a minimum version and an optional signing type, then
 * lists every plugin that loads as an icon and a button, with no SupportLO or "discas" filtering.
 * An up-to-date plugin's button opens FrmMain with its DLL path and the parsed Arg and hides this
 * form. An outdated one passes "Id_version" and the raw argument to FrmUp. A requested type is
 * clicked automatically on a new thread, and a requested type with no listed plugin shows a
 * download notice and exits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CA.Common;

namespace DALVEDEX
{
    public partial class FrmLauncher : Form
    {
        public FrmLauncher(string arg)
        {
            InitializeComponent();
            sArg = arg;
            string a = arg.Replace("dalvedex://", "").Replace("/", "");
            string[] args = a.Split("?".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            Arg = args[0];
            if (args.Length > 1)
            {
                string[] p = args[1].Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (p.Length > 0)
                {
                    Version = p[0];
                }
                if (p.Length > 1)
                {
                    CaType = p[1];
                }
            }

            //获取远程版本信息
            Com.VersionDict = VersionDict = Com.GetLastVersionDictFromRemote();
            string version = (VersionDict != null && VersionDict.ContainsKey("version")) ? VersionDict["version"] : Version;
            // The higher of the remote overall "version" and the URL version becomes the default
            // minimum; without a remote entry the URL version stays.
            Version = Com.CompareVersion(version, Version) >= 0 ? version : Version;
        }

        public delegate void Do();
        private string sArg;
        private string Arg;
        private string Version;
        private string CaType;
        private Dictionary<string, string> VersionDict;
        private List<string> ComponentFiles;

        private void FrmLauncher_Load(object sender, EventArgs e)
        {
            ComponentFiles = Com.GetComponentFiles(Application.StartupPath + "\\Plugins");
            ICA.ICAInterface ca;
            int cnt = ComponentFiles.Count;
            // Allows 80 pixels per plugin plus 50 and is not reduced for plugins that fail to
            // load.
            Height = 80 * cnt + 50;
            List<string> idList = new List<string>();
            for (int i = 0; i < cnt; i++)
            {
                ca = Com.GetCAObjInOneDLL(ComponentFiles[i]);
                // The notice appears once per file that fails to load, and that file gets no row.
                if (ca == null)
                {
                    MessageBox.Show("部分类型的签章由于兼容问题未出现在以下列表中，请到http://ca.example下载安装对应最新版本", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    continue;
                }
                // Icon
                PictureBox pb = new PictureBox();
                pb.Image = ca.Icon;
                pb.Width = 200;
                pb.Height = 65;
                pb.Left = 15;
                // Rows are placed by the file index i, so a skipped file leaves an empty 80-pixel
                // slot; i = 2 puts the icon at 175 and the button at 182.
                pb.Top = 15 * (i + 1) + (i) * 65;
                // Button
                Button btn = new Button();
                btn.Width = 130;
                btn.Height = 50;
                btn.Left = 235;
                btn.Top = 15 * (i + 1) + (i) * 65 + 7;
                btn.Cursor = Cursors.Hand;

                //==根据云端版本信息决定
                string version = Version;
                // A per-plugin remote entry overrides the default minimum version.
                if (VersionDict != null && VersionDict.ContainsKey(ca.Id.ToLower()))
                {
                    version = VersionDict[ca.Id.ToLower()];
                }
                // The DLL path goes to btn_Click; an older plugin's "Id_version" tag goes to
                // btn_update_Click, and its button is shown in red.
                if (Com.CompareVersion(ca.Version, version) >= 0)
                {
                    btn.Tag = ComponentFiles[i];
                    btn.Text = ca.Name;
                    btn.Click += new EventHandler(btn_Click);
                }
                else
                {
                    btn.Tag = string.Format(@"{0}_{1}", ca.Id, version);
                    btn.Text = @"更新版本";
                    btn.ForeColor = Color.Red;
                    btn.Click += new EventHandler(btn_update_Click);
                }
                Controls.Add(pb);
                Controls.Add(btn);

                // Outdated plugins are recorded too, so a requested but outdated type shows no
                // missing-plugin notice.
                idList.Add(ca.Id.ToLower());
                //指定登录或签章
                if ((Com.CompareVersion(ca.Version, version) >= 0) && !string.IsNullOrEmpty(CaType))
                {
                    // The requested plugin is clicked on a new thread that marshals to the UI
                    // thread when needed, and the loop stops, so later files get no row.
                    if (CaType.ToLower().Equals(ca.Id.ToLower()))
                    {
                        ThreadStart job = new ThreadStart(delegate() {
                            //如果不是主线程中调用，按钮是被禁用的
                            if (btn.InvokeRequired)
                            {
                                //==对于winform的控件，如果设置它的background或者caption当前线程和控件创建线程不是同一个，会出错。
                                //解决办法：使用Invoke对调用进行封送。
                                Do dd = new Do(btn.PerformClick);
                                btn.Invoke(dd);
                                return;
                            }
                            btn.PerformClick();
                        });
                        Thread t = new Thread(job);
                        t.Start();
                        //==注意：可能失败
                        break;
                    }
                    // Other up-to-date plugins are disabled when a type was requested; outdated
                    // buttons stay enabled.
                    btn.Enabled = false;
                }
            }
            // Runs only when the requested type matched no listed plugin, after which the
            // application exits.
            if (!string.IsNullOrEmpty(CaType) && !idList.Exists(t => t == CaType.ToLower()))
            {
                string name = Com.GetCaNameByType(CaType);
                MessageBox.Show("未安装指定的签章软件，请到http://ca.example/?" + CaType + "下载 " + name + "。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Application.Exit();
            }
        }

        private void btn_update_Click(object sender, EventArgs e)
        {
            // Disables every button before the update form opens so no second action starts.
            foreach (var c in Controls)
            {
                if (c is Button)
                {
                    (c as Button).Enabled = false;
                }
            }
            string arg = (sender as Button).Tag.ToString();
            FrmUp f = new FrmUp(arg, sArg);
            f.Show();
            Hide();
        }

        private void btn_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (var c in Controls)
                {
                    if (c is Button)
                    {
                        (c as Button).Enabled = false;
                    }
                }

                string plugin = (sender as Button).Tag.ToString();
                Arg a = new Arg();
                a.GetArg(Arg);
                // FrmMain receives the DLL path and the parsed argument; this form is hidden
                // rather than closed.
                FrmMain f = new FrmMain(plugin, a);
                this.Hide();
                f.Show();
            }
            catch (Exception ex)
            {
                // Failures while parsing or opening FrmMain are shown and end the application.
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }
    }
}
