/*
 * Reads a custom-scheme launch argument, then shows one icon-and-button row for each plugin that
 * loads from the Plugins folder and reports SupportLO. The constructor splits the argument into a
 * payload, a minimum version and an optional requested type. It then raises that minimum to the
 * remote "version" entry when the remote one is newer. The Load handler decides for each plugin
 * whether its button opens the signing form or the update form. When a type was requested, Load
 * clicks that plugin's button, or exits if no such plugin is listed. Both click handlers disable
 * every button before handing off and hiding this form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ICA;
using CA.Common;
using System.Threading;
using Newtonsoft.Json;

namespace DALVEDEX
{
    public partial class FrmCASS : Form
    {
        /// <summary>
        /// Raw launch argument, passed unchanged to FrmUp when an update is chosen.
        /// </summary>
        string sArg = string.Empty;
        string Arg = string.Empty;
        string Version = string.Empty;
        //给定证书类型
        string CaType = string.Empty;
        /// <summary>
        /// Version map fetched from the remote source, keyed by "version" and by lower-cased plugin
        /// ids, and also shared through Com.VersionDict.
        /// </summary>
        Dictionary<string, string> VersionDict = null;
        List<string> ComponentFiles = null;
        public FrmCASS(string arg)
        {
            InitializeComponent();
            sArg = arg;
            string a = arg.Replace("sxcass://", "").Replace("/", "");
            string[] args = a.Split("?".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            Arg = args[0];
            if (args.Length > 1)
            {
                string[] p = args[1].Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (p.Length > 0) { Version = p[0]; }
                //获取指定的证书类型
                if (p.Length > 1) { CaType = p[1]; }
            }
            VersionDict = Com.VersionDict = Com.GetLastVersionDictFromRemote();
            string version = VersionDict != null && VersionDict.ContainsKey("version") ? VersionDict["version"] : Version;
            // Keeps the newer of the remote and launch versions; remote 2.0 with launch 1.5 gives
            // 2.0, and with no remote entry the launch value is kept.
            Version = Com.CompareVersion(version, Version) >= 0 ? version : Version;
        }

        private void FrmCASS_Load(object sender, EventArgs e)
        {
            ComponentFiles = Com.GetComponentFiles(Application.StartupPath + "\\Plugins");
            ICAInterface ca;
            int cnt = ComponentFiles.Count;
            // Reserves 80 pixels per file plus 50, then takes 80 back for each plugin skipped
            // below.
            this.Height = 80 * cnt + 50;
            var idList = new System.Collections.Generic.List<string>();
            // Counts only shown rows, so skipped plugins leave no gaps; row y starts at
            // 15(y+1)+65y, e.g. 95 for y=1, with the 50-pixel button 7 pixels lower within the
            // 65-pixel image.
            int y = -1;
            for (int i = 0; i < cnt; i++)
            {
                ca = Com.GetCAObjInOneDLL(ComponentFiles[i]);
                if (null == ca || !ca.SupportLO)
                {
                    this.Height -= 80;
                    continue;
                }
                y++;
                PictureBox pb = new PictureBox();
                pb.Image = ca.Icon;
                pb.Width = 200;
                pb.Height = 65;
                pb.Left = 15;
                pb.Top = 15 * (y + 1) + (y * 65);

                Button btn = new Button();
                btn.Width = 130;
                btn.Height = 50;
                btn.Left = 235;
                btn.Top = 15 * (y + 1) + (y * 65) + 7;
                btn.Cursor = Cursors.Hand;
                string version = Version;
                // A per-plugin entry in the remote map overrides the global minimum version.
                if (VersionDict != null && VersionDict.ContainsKey(ca.Id.ToLower()))
                {
                    version = VersionDict[ca.Id.ToLower()];
                }

                // A current plugin's button carries its DLL path; an outdated one carries
                // "id_version" for FrmUp.
                if(Com.CompareVersion(ca.Version, version) >= 0)
                {
                    btn.Tag = ComponentFiles[i];
                    btn.Text = ca.Name;
                    btn.Click += new EventHandler(btn_Click);
                }
                else
                {
                    btn.Tag = string.Format("{0}_{1}", ca.Id, version);
                    btn.Text = "更新版本";
                    btn.ForeColor = Color.Red;
                    btn.Click += new EventHandler(btn_update_Click);
                }
                Controls.Add(pb);
                Controls.Add(btn);
                idList.Add(ca.Id.ToLower());
                // Only a current plugin can be auto-launched; other current plugins are disabled
                // so only the requested one stays usable, and break stops listing later plugins.
                if(Com.CompareVersion(ca.Version, version) >= 0 && !string.IsNullOrEmpty(CaType))
                {
                    if (CaType.ToLower().Equals(ca.Id.ToLower()))
                    {
                        //调用签名软件
                        ThreadStart job = new ThreadStart(() =>
                        {
                            // The click is routed through Invoke with the Do delegate so btn_Click
                            // runs on the UI thread.
                            if (btn.InvokeRequired)
                            {
                                Do dd = new Do(btn.PerformClick);
                                btn.Invoke(dd, null);
                            }
                            else
                            {
                                btn.PerformClick();
                            }
                        });
                        var t = new Thread(job);
                        t.Start();
                        break;
                    }
                    else
                    {
                        btn.Enabled = false;
                    }
                }
            }

            //若指定的类型未安装，提示安装
            if (!string.IsNullOrEmpty(CaType) && !idList.Exists(t => t == CaType.ToLower()))
            {
                // An outdated requested plugin still counts as installed here, because its id was
                // added to idList and its row offers an update.
                string name = Com.GetCaNameByType(CaType);
                MessageBox.Show("未安装指定的签章软件，请到http://ca.example/?"
                    + CaType + "下载 " + name + "。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Application.Exit();
            }
        }
        /// <summary>
        /// Hands the "id_version" tag and the raw argument to FrmUp.
        /// </summary>
        private void btn_update_Click(object sender, EventArgs e)
        {
            foreach (var ctl in Controls)
            {
                if(ctl is Button)
                {
                    (ctl as Button).Enabled = false;
                }
            }
            string arg = ((Button)sender).Tag.ToString();
            FrmUp f = new FrmUp(arg, sArg);
            f.Show();
            this.Hide();
        }
        /// <summary>
        /// The tag is the plugin DLL path; a failure such as SSArg.GetArg throwing shows the
        /// message and ends the application.
        /// </summary>
        private void btn_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (var ctl in Controls)
                {
                    if (ctl is Button)
                    {
                        (ctl as Button).Enabled = false;
                    }
                }
                string plugin = ((Button)sender).Tag.ToString();
                SSArg a = new SSArg();
                a.GetArg(Arg);
                FrmCASSMain f = new FrmCASSMain(plugin, a);
                this.Hide();
                f.Show();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }

        }

        /// <summary>
        /// Parameterless delegate matching Button.PerformClick, used for Invoke.
        /// </summary>
        public delegate void Do();
    }
}
