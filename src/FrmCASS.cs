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
        string sArg = string.Empty;
        string Arg = string.Empty;
        string Version = string.Empty;
        //给定证书类型
        string CaType = string.Empty;
        Dictionary<string, string> VersionDict = null;
        List<string> ComponentFiles = null;
        public FrmCASS(string arg)
        {
            InitializeComponent();
            sArg = arg;
            string _Arg = arg.Replace("sxcass://", "").Replace("/", "");
            string[] __Args = _Arg.Split("?".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            Arg = __Args[0];
            if (__Args.Length > 1)
            {
                string[] __p = __Args[1].Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (__p.Length > 0) { Version = __p[0]; }
                //获取指定的证书类型
                if (__p.Length > 1) { CaType = __p[1]; }
            }
            VersionDict = Com.VersionDict = Com.GetLastVersionDictFromRemote();
            string __sVersion = VersionDict != null && VersionDict.ContainsKey("version") ? VersionDict["version"] : Version;
            Version = Com.CompareVersion(__sVersion, Version) >= 0 ? __sVersion : Version;
        }

        private void FrmCASS_Load(object sender, EventArgs e)
        {
            ComponentFiles = Com.GetComponentFiles(Application.StartupPath + "\\Plugins");
            ICAInterface __iCA;
            int __iCount = ComponentFiles.Count;
            this.Height = 80 * __iCount + 50;
            var __vIdList = new System.Collections.Generic.List<string>();
            int __iPos = -1;
            for (int i = 0; i < __iCount; i++)
            {
                __iCA = Com.GetCAObjInOneDLL(ComponentFiles[i]);
                if (null == __iCA || !__iCA.SupportLO)
                {
                    this.Height -= 80;
                    continue;
                }
                __iPos++;
                PictureBox __PicBox = new PictureBox();
                __PicBox.Image = __iCA.Icon;
                __PicBox.Width = 200;
                __PicBox.Height = 65;
                __PicBox.Left = 15;
                __PicBox.Top = 15 * (__iPos + 1) + (__iPos * 65);

                Button __Btn = new Button();
                __Btn.Width = 130;
                __Btn.Height = 50;
                __Btn.Left = 235;
                __Btn.Top = 15 * (__iPos + 1) + (__iPos * 65) + 7;
                __Btn.Cursor = Cursors.Hand;
                string __sCaUp = Version;
                if (VersionDict != null && VersionDict.ContainsKey(__iCA.Id.ToLower()))
                {
                    __sCaUp = VersionDict[__iCA.Id.ToLower()];
                }

                if(Com.CompareVersion(__iCA.Version, __sCaUp) >= 0)
                {
                    __Btn.Tag = ComponentFiles[i];
                    __Btn.Text = __iCA.Name;
                    __Btn.Click += new EventHandler(btn_Click);
                }
                else
                {
                    __Btn.Tag = string.Format("{0}_{1}", __iCA.Id, __sCaUp);
                    __Btn.Text = "更新版本";
                    __Btn.ForeColor = Color.Red;
                    __Btn.Click += new EventHandler(btn_update_Click);
                }
                Controls.Add(__PicBox);
                Controls.Add(__Btn);
                __vIdList.Add(__iCA.Id.ToLower());
                if(Com.CompareVersion(__iCA.Version, __sCaUp) >= 0 && !string.IsNullOrEmpty(CaType))
                {
                    if (CaType.ToLower().Equals(__iCA.Id.ToLower()))
                    {
                        //调用签名软件
                        ThreadStart __ts1 = null;
                        if (null == __ts1)
                        {
                            __ts1 = new ThreadStart(() =>
                            {
                                if (__Btn.InvokeRequired)
                                {
                                    Do __Seng = new Do(__Btn.PerformClick);
                                    __Btn.Invoke(__Seng, null);
                                }
                                else
                                {
                                    __Btn.PerformClick();
                                }
                            });
                        }
                        var __t1 = new Thread(__ts1);
                        __t1.Start();
                        break;
                    }
                    else
                    {
                        __Btn.Enabled = false;
                    }
                }
            }

            //若指定的类型未安装，提示安装
            if (!string.IsNullOrEmpty(CaType) && !__vIdList.Exists(t => t == CaType.ToLower()))
            {
                string __sCaName = Com.GetCaNameByType(CaType);
                MessageBox.Show("未安装指定的签章软件，请到http://ca.example/?"
                    + CaType + "下载 " + __sCaName + "。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Application.Exit();
            }
        }
        private void btn_update_Click(object sender, EventArgs e)
        {
            foreach (var ctl in Controls)
            {
                if(ctl is Button)
                {
                    (ctl as Button).Enabled = false;
                }
            }
            string __Tag = ((Button)sender).Tag.ToString();
            FrmUp __FrmMain = new FrmUp(__Tag, sArg);
            __FrmMain.Show();
            this.Hide();
        }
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
                string __Tag = ((Button)sender).Tag.ToString();
                SSArg __Arg = new SSArg();
                __Arg.GetArg(Arg);
                FrmCASSMain __FrmMain = new FrmCASSMain(__Tag, __Arg);
                this.Hide();
                __FrmMain.Show();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }

        }

        public delegate void Do();
    }
}
