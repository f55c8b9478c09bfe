/*
 * Parses a launch argument into a payload, a minimum version and an optional certificate type,
 * then lists each installed plugin that supports this login mode as an icon and a button. Each
 * button either runs the chosen plugin's login signing or hands off to the update form. The
 * constructor fills Arg, Version and CaType and stores the remote version table in both
 * Com.VersionDict and the field, and FrmCALO_Load reads both to decide each button's role. A
 * current plugin's button goes to btn_Click, which loads the assembly into Ass, signs the payload,
 * posts the result to the payload's URL and exits. The AssemblyResolve handler serves dependencies
 * embedded in Ass, so it can only supply them after btn_Click has loaded a plugin.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CA.Common;
using Newtonsoft.Json;

namespace DALVEDEX
{
    public partial class FrmCALO : Form
    {
        public FrmCALO(string arg)
        {
            InitializeComponent();
            sArg = arg;
            string a = arg.Replace("sxcalo://", "").Replace("/", "");
            // Empty pieces are dropped, so for "?1.2" the query text lands in Arg and Version
            // stays unset; an argument with nothing left after stripping makes args[0] throw.
            string[] args = a.Split("?".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            Arg = args[0];
            if (args.Length > 1)
            {
                string[] p = args[1].Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (p.Length > 0) {
                    Version = p[0];
                }
                if (p.Length > 1)
                {
                    CaType = p[1];
                }
            }

            //获取远程版本信息
            Com.VersionDict = VersionDict = Com.GetLastVersionDictFromRemote();
            // With no remote table or no "version" key, both sides of the comparison are the URL
            // version, so Version is unchanged; otherwise the higher of the two becomes the
            // default minimum.
            string version = (VersionDict != null && VersionDict.ContainsKey("version")) ? VersionDict["version"] : Version;
            Version = Com.CompareVersion(version, Version) >= 0 ? version : Version;
            //处理内嵌dll
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        /// <summary>
        /// Looks up the missing dependency among the loaded plugin's resources as "{plugin assembly
        /// name}.Libs.{simple name}.dll", where the simple name is the text before the first comma
        /// of the requested full name; returning null gives the runtime no assembly from this
        /// handler.
        /// </summary>
        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (Ass == null)
            {
                return null;
            }
            Stream stream = Ass.GetManifestResourceStream(string.Format("{0}.Libs.{1}.dll", Ass.GetName().Name, args.Name.Split(',')[0]));
            if (stream == null)
            {
                return null;
            }
            using (stream)
            {
                // Reads the whole resource into a byte array in one Read call and loads the
                // assembly from those bytes.
                var assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, (int)stream.Length);
                return Assembly.Load(assemblyData);
            }
        }

        public delegate void Do();
        private string sArg;
        private string Arg;
        private string Version;
        private string CaType;
        /// <summary>
        /// Remote version table: "version" holds the overall minimum, and lowercase plugin Ids map
        /// to per-plugin minimum versions.
        /// </summary>
        private Dictionary<string, string> VersionDict;
        private List<string> ComponentFiles;
        /// <summary>
        /// Set by btn_Click to the chosen plugin; until then the resolve handler returns null.
        /// </summary>
        private Assembly Ass;
        private ICA.ICAInterface CA;

        private void FrmCALO_Load(object sender, EventArgs e)
        {
            //==查找插件配置类
            string discas = (Com.VersionDict != null && Com.VersionDict.ContainsKey("discas")) ? Com.VersionDict["discas"] : "";
            ComponentFiles = Com.GetComponentFiles(Application.StartupPath + "\\Plugins");
            ICA.ICAInterface ca;
            int cnt = ComponentFiles.Count;
            // Starts at 80 pixels per plugin plus 50 and takes 80 off for each skipped plugin,
            // e.g. 3 plugins with one skipped give 290 - 80 = 210.
            Height = 80 * cnt + 50;
            List<string> idList = new List<string>();
            int y = -1;
            for (int i = 0; i < cnt; i++)
            {
                ca = Com.GetCAObjInOneDLL(ComponentFiles[i]);
                // The "discas" check is a substring test on the whole remote text, so any Id that
                // appears inside it, even as part of a longer entry, is hidden.
                if ((ca == null) || !ca.SupportLO || discas.Contains(ca.Id.ToLower()))
                {
                    Height = Height - 80;
                    continue;
                }
                // y counts only shown rows, so rows stay packed: y = 0 puts the icon at 15 and the
                // button at 22, y = 1 at 95 and 102, 80 pixels apart.
                y += 1;
                // Icon
                PictureBox pb = new PictureBox();
                pb.Image = ca.Icon;
                pb.Width = 200;
                pb.Height = 65;
                pb.Left = 15;
                pb.Top = 15 * (y + 1) + (y) * 65;
                // Button
                Button btn = new Button();
                btn.Width = 130;
                btn.Height = 50;
                btn.Left = 235;
                btn.Top = 15 * (y + 1) + (y) * 65 + 7;
                btn.Cursor = Cursors.Hand;
                //==根据云端版本信息决定
                string version = Version;
                // A per-plugin remote entry overrides the default minimum version for that plugin.
                if (VersionDict != null && VersionDict.ContainsKey(ca.Id.ToLower()))
                {
                    version = VersionDict[ca.Id.ToLower()];
                }
                // An up-to-date plugin's button carries its DLL path for btn_Click; an older one
                // carries "Id_version" for btn_update_Click and is shown in red.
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

                // Outdated plugins are recorded too, so a requested type that is only outdated
                // gets no missing-plugin message and stays as an update button.
                idList.Add(ca.Id.ToLower());
                //指定登录或签章
                if ((Com.CompareVersion(ca.Version, version) >= 0) && !string.IsNullOrEmpty(CaType))
                {
                    // The matching up-to-date plugin is clicked on a new thread, which marshals
                    // PerformClick to the UI thread when needed; the loop then stops, so later
                    // plugins get no row.
                    if (CaType.ToLower().Equals(ca.Id.ToLower()))
                    {
                        ThreadStart job = new ThreadStart(delegate()
                        {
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
                    // Other up-to-date plugins are disabled so only the requested one can run;
                    // outdated buttons stay enabled.
                    btn.Enabled = false;
                }
            }

            // Runs only when a type was requested and no listed plugin has that Id, after which
            // the application exits.
            if (!String.IsNullOrEmpty(CaType) && !idList.Exists(t => t == CaType.ToLower()))
            {
                string name = Com.GetCaNameByType(CaType);
                MessageBox.Show("未安装指定的签章软件，请到http://ca.example/?" + CaType + "下载 " + name + "。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Application.Exit();
            }
        }

        private void btn_update_Click(object sender, EventArgs e)
        {
            // Disables every button so no second action starts while the update form opens.
            foreach (var c in Controls)
            {
                if (c is Button)
                {
                    (c as Button).Enabled = false;
                }
            }
            string arg = (sender as Button).Tag.ToString();
            // FrmUp gets the "Id_version" tag and the untouched launch argument.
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
                LOArg a = new LOArg();
                a.GetArg(Arg);

                Hide();
                Ass = Assembly.LoadFrom(plugin);
                // The plugin must expose a type named "{assembly name}.CA" implementing
                // ICAInterface; otherwise CA is null, the next call throws and the catch below
                // reports it.
                CA = Ass.CreateInstance(string.Format(@"{0}.CA", Ass.GetName().Name)) as ICA.ICAInterface;
                CA.LO_Init();
                //==开始登录
                string sData = CA.LO_Sign(a.Data);
                string cert = CA.LO_GetCertData();
                var dic = CA.LO_GetSignInfo();

                WebClient webClient = new WebClient();
                NameValueCollection np = new NameValueCollection();
                np.Add("Id", a.Id);
                np.Add("SignData", sData);
                np.Add("CertData", cert);
                np.Add("p", a.Params);
                np.Add("caType", CA.Id.ToLower());
                np.Add("Version", CA.Version);
                np.Add("Other", Common.GetClientInfo());
                // Each sign-info entry is posted as its own field and again as JSON in caExtra; a
                // key equal to an earlier field name adds a second value to that field instead of
                // replacing it.
                foreach (var d in dic) {
                    np.Add(d.Key, d.Value);
                }
                np.Add("caExtra", JsonConvert.SerializeObject(dic));
                // Posts the fields form-encoded to the URL parsed from the argument, then shows
                // the reply decoded as UTF-8 and exits.
                string result = Encoding.UTF8.GetString(webClient.UploadValues(a.Url, "POST", np));
                MessageBox.Show(result, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Application.Exit();
            }
            catch (Exception ex)
            {
                // Any failure from parsing through posting is shown and ends the application.
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }
    }
}
