using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Newtonsoft.Json;

namespace DALVEDEX
{
    public partial class FrmMain : Form
    {
        private string Plugin;
        private Assembly Ass;
        private ICA.ICAInterface CA;
        private CA.Common.Arg Arg;
        private int Count;
        private string localPath = "c:\\dalvedex\\temp\\{0}\\temp\\";
        private string downPath = "c:\\dalvedex\\temp\\{0}\\down\\";
        private string FilePath = "";
        private string SaveFilePath = "";

        public FrmMain(string plugin, CA.Common.Arg arg)
        {
            InitializeComponent();

            Plugin = plugin;
            Arg = arg;
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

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
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);
                return Assembly.Load(bytes);
            }
        }


        private void FrmMain_Load(object sender, EventArgs e)
        {
            using (CA.Common.ContextRuntime cr = new CA.Common.ContextRuntime())
            {
                cr.SetValue("SignData", Arg.MakeArgStr());
                cr.SetValue("SignCAType", Plugin);
                cr.SetValue("开始", "加载" + cr.Id);
                try
                {
                    cr.SetValue("第一步", "加载插件初始化窗口");
                    Ass = Assembly.LoadFrom(Plugin);
                    CA = Ass.CreateInstance(string.Format("{0}.CA", Ass.GetName().Name)) as ICA.ICAInterface;
                    CA.Init();
                    CA.Panel.Parent = panel_t;
                    this.Text = string.Format("{0}  (版本:{1})", CA.Name, CA.Version);
                    btn_up.Enabled = false;
                }
                catch (Exception ex)
                {
                    cr.SetValue("异常", ex.ToString());
                    global::CA.Common.LogService.Error(cr.ToString());
                    MessageBox.Show(ex.Message + "\n\rLogId：" + cr.Id, "错误提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    Application.Exit();
                    return;
                }

                localPath = string.Format(localPath, Ass.GetName().Name);
                downPath = string.Format(downPath, Ass.GetName().Name);
                if (!System.IO.Directory.Exists(downPath))
                {
                    System.IO.Directory.CreateDirectory(downPath);
                }
                string downFilePath = downPath + Arg.FileName;                
                if (System.IO.File.Exists(downFilePath))
                {
                    System.IO.File.Delete(downFilePath);
                }

                System.Threading.ThreadStart start = new System.Threading.ThreadStart(() =>
                {
                    CA.Common.HttpHelper hh = new CA.Common.HttpHelper();
                    hh.DownLoadCompleted += new CA.Common.HttpHelper.DownLoadCompletedEventHandler(dn_completed);
                    hh.DownLoadProgressChanged += new CA.Common.HttpHelper.DownLoadProgressChangedEventHandler(dn_prc);
                    hh.ErrorMsg += new CA.Common.HttpHelper.ErrorMsgEventHandler(ErrorMsg);
                    hh.DownFile(Arg.Url, downFilePath, string.Format("{0}_{1}", CA.Id, CA.Version, Guid.NewGuid().ToString()), "");
                });
                System.Threading.Thread dt = new System.Threading.Thread(start);
                dt.Start();
            }
        }


        void dn_prc(long value, long max, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.HttpHelper.DownLoadProgressChangedEventHandler(dn_prc), new object[] { value, max, contextId });
            }
            else
            {
                labelTip.Text = string.Format("正在下载: {0}%", (int)((double)value / max * 100));
            }
        }

        void dn_completed(string downFilePath, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.HttpHelper.DownLoadCompletedEventHandler(dn_completed), new object[] { downFilePath, contextId });
            }
            else
            {
                labelTip.Text = "下载完成";
                if (CA.LoadDoc(downFilePath))
                {
                    this.FilePath = downFilePath;
                    labelTip.Text = "文档加载完成";
                }
                else
                {
                    labelTip.Text = "文档加载失败";
                }

                string verCAList = Com.VersionDict != null && Com.VersionDict.ContainsKey("discas") ? Com.VersionDict["discas"] : "";

                bool caEnabled = !verCAList.Contains(CA.Id.ToLower());
                bool hasParams = !string.IsNullOrEmpty(Arg.Params);
                bool hasSubmitTarget = !string.IsNullOrEmpty(Arg.Up) || !string.IsNullOrEmpty(Arg.QNTokenUrl) && !string.IsNullOrEmpty(Arg.QNKey);

                if (caEnabled&&hasParams&&hasSubmitTarget&&!string.IsNullOrEmpty(this.FilePath))
                {
                    Count = CA.GetSealCount();
                    btn_up.Enabled = true;
                }
                else
                {
                    Count = int.MaxValue;
                    btn_up.Enabled = false;
                }
            }
        }

        void ErrorMsg(string content, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.HttpHelper.ErrorMsgEventHandler(ErrorMsg), new object[] { content, contextId });
            }
            else
            {
                Hide();
                MessageBox.Show(content, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Application.Exit();
            }
        }

        void up_prc(long value, long max, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.HttpHelper.UpLoadProgressChangedEventHandler(up_prc), new object[] { value, max, contextId });
            }
            else
            {
                labelTip.Text = string.Format("正在提交: {0}%", (int)((double)value / max * 100));
            }
        }

        void up_completed(string result, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.HttpHelper.UpLoadCompletedEventHandler(up_completed), new object[] { result, contextId });
            }
            else
            {
                Newtonsoft.Json.Linq.JObject data = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(result);
                string msg = data["msg"].ToString();
                bool code = data["result"].ToObject<bool>();
                labelTip.Text = msg;
                MessageBox.Show(msg, code ? "提示" : "错误", MessageBoxButtons.OK, code ? MessageBoxIcon.Information : MessageBoxIcon.Error);
                Application.Exit();
            }
        }
                
        void ErrorMsg_btnOk_Up(string content, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.HttpHelper.ErrorMsgEventHandler(ErrorMsg_btnOk_Up), new object[] { content, contextId });
            }
            else
            {
                Hide();
                MessageBox.Show(content, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Show();
                btn_up.Enabled = true;
                labelTip.Text = "提交错误";
            }
        }
        


        void upQN_prc(long value, long max, string tips, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.QNHelper.UpLoadProgressChangedEventHandler(upQN_prc), new object[] { value, max, tips, contextId });
            }
            else
            {
                if (max < 0 || value < 0)
                {
                    labelTip.Text = tips;
                }
                else
                {
                    labelTip.Text = string.Format("{2}: {0}/{1}", value, max, tips);
                }
            }
        }

        void upQN_completed(string result, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.QNHelper.UpLoadCompletedEventHandler(upQN_completed), new object[] { result, contextId });
            }
            else
            {
                Newtonsoft.Json.Linq.JObject data = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(result);
                string msg = data["msg"].ToString();
                bool code = data["result"].ToObject<bool>();
                labelTip.Text = msg;
                MessageBox.Show(msg, code ? "提示" : "错误", MessageBoxButtons.OK, code ? MessageBoxIcon.Information : MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        void ErrorMsg_btnOk_UpQN(string content, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.QNHelper.ErrorMsgEventHandler(ErrorMsg_btnOk_UpQN), new object[] { content, contextId });
            }
            else
            {
                Hide();
                MessageBox.Show(content, "错误提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Show();
                btn_up.Enabled = true;
                labelTip.Text = "提交错误";
            }
        }


        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (System.IO.File.Exists(FilePath))
                {
                    System.IO.File.Delete(FilePath);
                }
            }
            catch { }

            try
            {
                if (System.IO.File.Exists(SaveFilePath))
                {
                    System.IO.File.Delete(SaveFilePath);
                }
            }
            catch { }
        }

        private void FrmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            Application.Exit();
        }

        private void btn_up_Click(object sender, EventArgs e)
        {
            using (CA.Common.ContextRuntime cr = new CA.Common.ContextRuntime())
            {
                try
                {
                    cr.SetValue("SignData", this.Arg.MakeArgStr());
                    cr.SetValue("SignCAType", Plugin);
                    cr.SetValue("开始", "提交" + cr.Id);
                    btn_up.Enabled = false;

                    int curr = this.CA.GetSealCount();
                    if (curr <= Count)
                    {
                        MessageBox.Show("请签章后再提交。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        btn_up.Enabled = true;
                    }
                    else
                    {
                        DialogResult dr = MessageBox.Show("请再次确认将提交的文件严格符合相关文件和电子签章完整性要求！确认提交吗？", "疑问", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (dr != DialogResult.Yes)
                        {
                            btn_up.Enabled = true;
                        }
                        else
                        {
                            cr.SetValue("第一步", "保存签章文件");
                            labelTip.Text = "签章文件保存中，请稍候......";
                            if (!System.IO.Directory.Exists(localPath))
                            {
                                System.IO.Directory.CreateDirectory(localPath);
                            }
                            string saveFilePath = localPath + System.IO.Path.GetFileNameWithoutExtension(this.FilePath) + this.CA.Extension;
                            if (this.CA.Save(saveFilePath))
                            {
                                cr.SetValue("第二步", "计算校验值");
                                string md5 = global::CA.Common.Common.GetMD5HashFromFile(saveFilePath);
                                string crc32 = global::CA.Common.CRC32.CheckSumFile(saveFilePath).ToString();
                                string qetag = global::CA.Common.QETag.calcETag(saveFilePath);
                                this.SaveFilePath = saveFilePath;
                                labelTip.Text = "签章文件保存成功，请稍候......";

                                cr.SetValue("第三步", "准备提交参数");
                                int count = this.CA.GetSealCount();
                                System.Collections.Generic.Dictionary<string, string> CaExtra = this.CA.GetSignInfo(count - 1);
                                System.Collections.Generic.Dictionary<string, string> Dict = new System.Collections.Generic.Dictionary<string, string>();
                                Dict.Add("md5", md5);
                                Dict.Add("crc32", crc32);
                                Dict.Add("qetag", qetag);
                                Dict.Add("p", this.Arg.Params);
                                Dict.Add("caType", this.CA.Id.ToLower());
                                Dict.Add("signList", this.CA.GetSignList());
                                foreach (var de in CaExtra)
                                {
                                    Dict.Add(de.Key, de.Value);
                                }
                                Dict.Add("caExtra", Newtonsoft.Json.JsonConvert.SerializeObject(CaExtra));

                                cr.SetValue("第四步", "获取客户端信息");
                                Dict.Add("Other", global::CA.Common.Common.GetClientInfo());

                                string userAgent = string.Format("{0}_{1}", CA.Id, CA.Version);

                                if (!string.IsNullOrEmpty(this.Arg.Up) && !string.IsNullOrEmpty(this.Arg.Params))
                                {
                                    if (string.IsNullOrEmpty(this.Arg.QNTokenUrl) || string.IsNullOrEmpty(this.Arg.QNKey))
                                    {
                                        cr.SetValue("第五步", "普通提交");

                                        System.Threading.ThreadStart start = new System.Threading.ThreadStart(() =>
                                        {
                                            CA.Common.HttpHelper hh = new CA.Common.HttpHelper();
                                            hh.UpLoadCompleted += new CA.Common.HttpHelper.UpLoadCompletedEventHandler(up_completed);
                                            hh.UpLoadProgressChanged += new CA.Common.HttpHelper.UpLoadProgressChangedEventHandler(up_prc);
                                            hh.ErrorMsg += new CA.Common.HttpHelper.ErrorMsgEventHandler(ErrorMsg_btnOk_Up);

                                            hh.UpFile(this.Arg.Up, new string[] { saveFilePath }, Dict, userAgent, Guid.NewGuid().ToString());
                                        });
                                        System.Threading.Thread dt = new System.Threading.Thread(start);
                                        dt.Start();
                                    }
                                    else
                                    {
                                        cr.SetValue("第五步", "上传七牛");

                                        System.Threading.ThreadStart start = new System.Threading.ThreadStart(() =>
                                        {
                                            global::CA.Common.QNHelper.UpLoadProgressChanged -= new CA.Common.QNHelper.UpLoadProgressChangedEventHandler(upQN_prc);
                                            global::CA.Common.QNHelper.UpLoadCompleted -= new CA.Common.QNHelper.UpLoadCompletedEventHandler(upQN_completed);
                                            global::CA.Common.QNHelper.ErrorMsg -= new CA.Common.QNHelper.ErrorMsgEventHandler(ErrorMsg_btnOk_UpQN);
                                            global::CA.Common.QNHelper.UpLoadProgressChanged += new CA.Common.QNHelper.UpLoadProgressChangedEventHandler(upQN_prc);
                                            global::CA.Common.QNHelper.UpLoadCompleted += new CA.Common.QNHelper.UpLoadCompletedEventHandler(upQN_completed);
                                            global::CA.Common.QNHelper.ErrorMsg += new CA.Common.QNHelper.ErrorMsgEventHandler(ErrorMsg_btnOk_UpQN);

                                            global::CA.Common.QNHelper.Submit(
                                                        this.Arg.QNTokenUrl.Replace("$(md5)", md5).Replace("$(MD5)", md5).Replace("$(crc32)", crc32).Replace("$(CRC32)", crc32).Replace("$(qetag)", qetag).Replace("$(QETag)", qetag)
                                                        , this.SaveFilePath
                                                        , this.Arg.QNKey + this.CA.Extension
                                                        , this.Arg.Up
                                                        , Dict, userAgent, Guid.NewGuid().ToString()
                                                );
                                        });
                                        System.Threading.Thread dt = new System.Threading.Thread(start);
                                        dt.Start();
                                    }
                                }
                                else
                                {
                                    cr.SetValue("第五步", "缺失提交信息");
                                    labelTip.Text = "缺失提交信息";
                                }
                            }
                            else
                            {
                                cr.SetValue("第一步", "签章文件保存失败");
                                btn_up.Enabled = true;
                                labelTip.Text = "签章文件保存失败";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    cr.SetValue("异常", ex.ToString());
                    global::CA.Common.LogService.Error(cr.ToString());
                    btn_up.Enabled = true;
                    MessageBox.Show("签章文件提交失败：" + ex.Message + "\n\rLogId：" + cr.Id, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    labelTip.Text = "签章文件提交失败";
                }
            }
        }
    }
}
