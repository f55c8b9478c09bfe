// 替身：代替 CA 厂商的签章插件（驱动证书设备的 DLL）。不接设备：
// 文档盖章只在文本后记一行印章，登录与文本签名用本机生成的 RSA 密钥。
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using ICA;

namespace StubCA
{
    public class CA : ICAInterface
    {
        private string Doc = "";
        private List<DateTime> Seals = new List<DateTime>();
        private TextBox View;
        private RSACryptoServiceProvider Rsa;

        public string Id { get { return "stubca"; } }
        public string Name { get { return "测试CA签章"; } }
        public string Version { get { return "1.0.0"; } }
        public string Extension { get { return ".txt"; } }
        public bool SupportLO { get { return true; } }
        public Control Panel { get; private set; }

        public Image Icon
        {
            get
            {
                Bitmap bmp = new Bitmap(200, 65);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                }
                return bmp;
            }
        }

        public void Init()
        {
            View = new TextBox() { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
            Button btn = new Button() { Text = "盖章", Dock = DockStyle.Top, Height = 32 };
            btn.Click += (s, e) =>
            {
                Seals.Add(DateTime.Now);
                View.Text = Content();
            };
            Panel = new Panel() { Dock = DockStyle.Fill };
            Panel.Controls.Add(View);
            Panel.Controls.Add(btn);
        }

        public bool LoadDoc(string filePath)
        {
            if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
            {
                return false;
            }
            Doc = File.ReadAllText(filePath);
            View.Text = Content();
            return true;
        }

        public int GetSealCount()
        {
            return Seals.Count;
        }

        public bool Save(string filePath)
        {
            File.WriteAllText(filePath, Content());
            return true;
        }

        public Dictionary<string, string> GetSignInfo(int index)
        {
            return new Dictionary<string, string>
            {
                { "SealNo", (index + 1).ToString() },
                { "SealTime", Seals[index].ToString("yyyy-MM-dd HH:mm:ss") }
            };
        }

        private string Content()
        {
            return Doc + (Doc.EndsWith("\n") || Doc == "" ? "" : "\r\n") + GetSignList();
        }

        public string GetSignList()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Seals.Count; i++)
            {
                sb.AppendFormat("[印章{0}] {1} {2:yyyy-MM-dd HH:mm:ss}\r\n", i + 1, Name, Seals[i]);
            }
            return sb.ToString();
        }

        public void LO_Init()
        {
            Rsa = new RSACryptoServiceProvider(2048);
        }

        public string LO_Sign(string data)
        {
            return Convert.ToBase64String(Rsa.SignData(Encoding.UTF8.GetBytes(data), "SHA256"));
        }

        public string LO_GetCertData()
        {
            return Rsa.ToXmlString(false);
        }

        public Dictionary<string, string> LO_GetSignInfo()
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return new Dictionary<string, string>
                {
                    { "CertFingerprint", BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(LO_GetCertData()))).Replace("-", "") },
                    { "SignAlgorithm", "SHA256withRSA" }
                };
            }
        }
    }
}
