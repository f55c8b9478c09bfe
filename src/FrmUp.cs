using System;
using System.Windows.Forms;

namespace DALVEDEX
{
    public partial class FrmUp : Form
    {
        private string Installer;
        private string SArg;

        public FrmUp(string installer, string sArg)
        {
            InitializeComponent();
            this.Installer = installer;
            this.SArg = sArg;
        }
        private void FrmUp_Load(object sender, EventArgs e)
        {
            label_tips.Text = string.Format("正在下载更新：{0}", Installer);
            string downPath = @"c:\dalvedex\up";
            if (!System.IO.Directory.Exists(downPath))
            {
                System.IO.Directory.CreateDirectory(downPath);
            }
            string downFilePath = string.Format("{0}\\{1}.exe", downPath, Installer);
            string downFileUrl = string.Format("{0}/{1}.exe", "https://updates.example", Installer);
            if (System.IO.File.Exists(downFilePath + ".sxdl"))
            {
                System.IO.File.Delete(downFilePath + ".sxdl");
            }

            System.Threading.ThreadStart start = new System.Threading.ThreadStart(() =>
            {
                CA.Common.HttpHelper hh = new CA.Common.HttpHelper();
                hh.DownLoadCompleted += new CA.Common.HttpHelper.DownLoadCompletedEventHandler(dn_completed);
                hh.DownLoadProgressChanged += new CA.Common.HttpHelper.DownLoadProgressChangedEventHandler(dn_prc);
                hh.ErrorMsg += new CA.Common.HttpHelper.ErrorMsgEventHandler(ErrorMsg);
                hh.DownFile(downFileUrl, downFilePath + ".sxdl", "DALVEDEX_UP_" + Installer, Guid.NewGuid().ToString());
            });
            System.Threading.Thread dt = new System.Threading.Thread(start);
            dt.IsBackground = true;
            dt.Start();
        }

        void dn_prc(long value, long max, string contextId = "")
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CA.Common.HttpHelper.DownLoadProgressChangedEventHandler(dn_prc), new object[] { value, max, contextId });
            }
            else
            {
                progressBar.Maximum = (int)max;
                progressBar.Value = (int)value;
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
                label_tips.Text = string.Format("下载完成：{0}", Installer);
                
                string filePath = downFilePath.Replace(".sxdl", "");
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
                System.IO.File.Move(downFilePath, filePath);

                System.Diagnostics.Process.Start(filePath, SArg);
                Application.Exit();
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
                MessageBox.Show(content, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Application.Exit();
            }
        }

        private void FrmUp_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        private void FrmUp_FormClosed(object sender, FormClosedEventArgs e)
        {
            Application.Exit();
        }
    }
}
