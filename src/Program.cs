/*
 * With no arguments the program exits without showing a window. Otherwise the prefix of the first
 * argument picks the form to run. Any other text, URL or not, goes to FrmLauncher.
 */
using System;
using System.Windows.Forms;

namespace DALVEDEX
{
    static class Program
    {
        /// <summary>
        /// 浏览器以 URL 启动：sxcalo:// 登录，sxcass:// 文本签名，其余为文档签章
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string arg = args[0];
            if (arg.StartsWith("sxcalo://"))
            {
                Application.Run(new FrmCALO(arg));
            }
            else if (arg.StartsWith("sxcass://"))
            {
                Application.Run(new FrmCASS(arg));
            }
            else
            {
                Application.Run(new FrmLauncher(arg));
            }
        }
    }
}
