/*
 * Loads the chosen plugin assembly and fetches the text to sign from Arg.Url, showing it
 * read-only. On confirmation it signs the text with the plugin and posts the result to Arg.Up.
 * HttpHelper calls run on worker threads, and each event handler re-invokes itself through Invoke
 * so controls are touched only on the UI thread. The AssemblyResolve hook serves dependencies
 * embedded in the plugin as resources, which can succeed only after Load sets Ass. Submission is
 * enabled only after non-empty content arrives, and completion, errors, cancel and empty content
 * all end the application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using ICA;
using CA.Common;
using Newtonsoft.Json;
using System.Threading;

namespace DALVEDEX
{
    public partial class FrmCASSMain : Form
    {
        string Plugin = string.Empty;
        /// <summary>
        /// Plugin assembly loaded in Load; stays null until then, and the resolve hook returns null
        /// while it is null.
        /// </summary>
        Assembly Ass = null;
        ICAInterface CA = null;
        SSArg Arg = null;
        /// <summary>
        /// Text to sign; empty until hrg_completed stores a response, and btn_up_Click refuses to
        /// sign while it is empty.
        /// </summary>
        string UnSignText = string.Empty;
        public FrmCASSMain(string plugin,SSArg arg)
        {
            InitializeComponent();
            Plugin = plugin;
            Arg = arg;
            //注册一个dll查找函数 实现内嵌
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (Ass == null) { return null; }
            // For a request named "Foo, Version=..." against plugin assembly "X", this looks for
            // resource "X.Libs.Foo.dll".
            Stream DLLStream = Ass.GetManifestResourceStream(String.Format("{0}.Libs.{1}.dll", Ass.GetName().Name, args.Name.Split(new char[] { ',' })[0]));
            if (DLLStream == null) { return null; }
            using (DLLStream)
            {
                byte[] ByteArr = new byte[DLLStream.Length];
                // Reads the whole resource in one Read call into a buffer sized to the stream
                // length.
                DLLStream.Read(ByteArr, 0, (int)DLLStream.Length);
                return Assembly.Load(ByteArr);
            }
        }

        private void FrmCASSMain_Load(object sender, EventArgs e)
        {
            try
            {
                Ass = Assembly.LoadFrom(Plugin);
                // Expects a type named "{AssemblyName}.CA"; if it is absent, as yields null,
                // LO_Init throws, and the catch shows the error and exits.
                CA = Ass.CreateInstance(String.Format("{0}.CA", Ass.GetName().Name)) as ICAInterface;
                CA.LO_Init();
                Text = string.Format("{0}  (版本:{1})", CA.Name,CA.Version);
                // Stays disabled until hrg_completed receives non-empty content.
                btn_up.Enabled = false;
                ThreadStart ts1 = new ThreadStart(() => {
                    HttpHelper hh = new HttpHelper();
                    hh.HttpRequestBefore += new HttpHelper.HttpRequestBeforeEventHandler(hrg_before);
                    hh.HttpRequestCompleted += new HttpHelper.HttpRequestCompletedEventHandler(hrg_completed);
                    hh.ErrorMsg += new HttpHelper.ErrorMsgEventHandler(ErrorMsg);
                    // The request carries "id_version" and a fresh GUID as context id; none of the
                    // handlers here use the context id.
                    hh.Get(Arg.Url, string.Format("{0}_{1}", CA.Id, CA.Version), System.Guid.NewGuid().ToString());
                });
                var t1 = new Thread(ts1);
                t1.Start();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message,"错误提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }

        }

        private void btn_up_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(UnSignText))
                {
                    btn_up.Enabled = false;
                    labelTip.Text = "正在签名";
                    string signData = CA.LO_Sign(UnSignText);
                    string certData = CA.LO_GetCertData();
                    Dictionary<string, string> signInfo = CA.LO_GetSignInfo();
                    // Field order sent to the server; a signInfo key that duplicates one already
                    // added makes Add throw, which the catch reports as a failed submission.
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("Id", Arg.Id);
                    dict.Add("SignData", signData);
                    dict.Add("CertData", certData);
                    dict.Add("p", Arg.Params);
                    dict.Add("caType", CA.Id.ToLower());
                    dict.Add("Version", CA.Version);
                    dict.Add("Other", Common.GetClientInfo());
                    foreach (KeyValuePair<string, string> form in signInfo)
                    {
                        dict.Add(form.Key, form.Value);
                    }
                    // signInfo is sent both flattened into the form and as one JSON string under
                    // caExtra.
                    dict.Add("caExtra", JsonConvert.SerializeObject(signInfo));
                    ThreadStart ts1 = new ThreadStart(() => {
                        HttpHelper hh = new HttpHelper();
                        hh.HttpRequestBefore += new HttpHelper.HttpRequestBeforeEventHandler(hrp_before);
                        hh.HttpRequestCompleted += new HttpHelper.HttpRequestCompletedEventHandler(hrp_completed);
                        hh.ErrorMsg += new HttpHelper.ErrorMsgEventHandler(ErrorMsg);
                        hh.Post(Arg.Up, dict, string.Format("{0}_{1}", CA.Id, CA.Version), System.Guid.NewGuid().ToString());
                    });
                    var t1 = new Thread(ts1);
                    t1.Start();
                }
                else
                {
                    labelTip.Text = "签名内容为空";
                    MessageBox.Show("签名内容为空", "错误提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                }
            }
            catch (Exception ex)
            {
                // Re-enables submission so the user can retry after a local failure.
                btn_up.Enabled = true;
                MessageBox.Show("提交签名失败："+ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                labelTip.Text = "提交签名失败";
            }
        }

        /// <summary>
        /// If called from a worker thread, marshals itself to the UI thread with the same arguments
        /// before updating the label.
        /// </summary>
        private void hrg_before(string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new HttpHelper.HttpRequestBeforeEventHandler(hrg_before), new Object[] { contextId });
            }
            else
            {
                labelTip.Text = "正在获取签名内容";
            }
        }

        private void hrg_completed(string result, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new HttpHelper.HttpRequestCompletedEventHandler(hrg_completed), new Object[] { result, contextId });
            }
            else
            {
                // An empty response cannot be signed, so it ends the application instead of
                // enabling submission.
                UnSignText = result;
                if (!string.IsNullOrEmpty(UnSignText))
                {
                    labelTip.Text = "";
                    btn_up.Enabled = true;
                    txt_signText.Text = UnSignText;
                }
                else
                {
                    labelTip.Text = "签名内容为空";
                    MessageBox.Show("签名内容为空", "错误提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                }
            }
        }

        private void hrp_before(string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new HttpHelper.HttpRequestBeforeEventHandler(hrp_before), new Object[] { contextId });
            }
            else
            {
                labelTip.Text = "正在提交签名";
            }
        }

        /// <summary>
        /// Whatever text the server returns is shown to the user, and then the application exits.
        /// </summary>
        private void hrp_completed(string result, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new HttpHelper.HttpRequestCompletedEventHandler(hrp_completed), new Object[] { result, contextId });
            }
            else
            {
                labelTip.Text = "提交返回："+result;
                MessageBox.Show(result, "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Application.Exit();
            }
        }

        /// <summary>
        /// Raised by either request; hides the form first so only the error box remains before
        /// exiting.
        /// </summary>
        private void ErrorMsg(string content, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new HttpHelper.ErrorMsgEventHandler(ErrorMsg), new Object[] { content, contextId });
            }
            else
            {
                this.Hide();
                MessageBox.Show(content, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        /// <summary>
        /// Cancel ends the whole application, not only this form.
        /// </summary>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }


    }
}
