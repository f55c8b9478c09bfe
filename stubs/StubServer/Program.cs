// 替身：代替 URL 所指的页面服务器、版本服务器 (LastVersion.json)、更新服务器、七牛上传服务器，
// 以及厂商的安装程序。不论请求哪个主机，都按路径应答：
//   StubServer.exe <端口> <目录> <pfx>
//                                  是代理：请求转给端口+1 的 HttpListener，CONNECT（https 的更新服务器）先以 pfx 的证书应答 TLS；
//                                  GET 目录下的文件；/uptoken 发上传凭证；<id>_<version>.exe 下载本程序；
//                                  POST /up 普通提交，/ 七牛表单上传，/qnup 七牛后提交，/login、/sign 验证签名
//   StubServer.exe <URL>           作为安装程序：记下 installed 与 URL 后退出
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using CA.Common;
using Newtonsoft.Json;

namespace StubServer
{
    class Program
    {
        private static string Folder;
        private static string Store = "received";
        private static HashSet<string> Tokens = new HashSet<string>();
        private static Encoding Latin1 = Encoding.GetEncoding(28591);

        static void Main(string[] args)
        {
            string self = Assembly.GetEntryAssembly().Location;
            if (args[0].Contains("://"))
            {
                Console.WriteLine("installed " + args[0]);
                File.AppendAllText(self + ".log", "installed " + args[0] + "\n");
                return;
            }
            Folder = args[1];
            Directory.CreateDirectory(Store);
            HttpListener listener = new HttpListener();
            int port = int.Parse(args[0]);
            listener.Prefixes.Add("http://*:" + (port + 1) + "/");
            listener.Start();
            X509Certificate2 cert = new X509Certificate2(args[2]);
            TcpListener front = new TcpListener(IPAddress.Any, port);
            front.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = front.AcceptTcpClient();
                    new Thread(() =>
                    {
                        try { Relay(client, port + 1, cert); } catch (Exception ex) { Console.WriteLine(ex.Message); }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            Console.WriteLine("StubServer listening on port " + args[0]);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                Console.WriteLine("{0} {1}", ctx.Request.HttpMethod, ctx.Request.Url);
                try
                {
                    Handle(ctx, self);
                }
                catch (Exception ex)
                {
                    Answer(ctx, 500, ex.Message);
                }
            }
        }

        private static void Handle(HttpListenerContext ctx, string self)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (ctx.Request.HttpMethod == "GET")
            {
                string file = Path.Combine(Folder, path.TrimStart('/'));
                if (Regex.IsMatch(path, @"^/[^/]+_[^/]+\.exe$"))
                {
                    Answer(ctx, 200, File.ReadAllBytes(self));
                }
                else if (path == "/uptoken")
                {
                    string token = Guid.NewGuid().ToString("N");
                    Tokens.Add(token);
                    Answer(ctx, 200, JsonConvert.SerializeObject(new { uptoken = token }));
                }
                else if (File.Exists(file))
                {
                    Answer(ctx, 200, File.ReadAllBytes(file));
                }
                else
                {
                    Answer(ctx, 404, "not found: " + path);
                }
                return;
            }

            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                ctx.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            if (path == "/up")
            {
                Dictionary<string, string> parts = Multipart(ctx.Request.ContentType, body, true);
                Answer(ctx, 200, Result(parts["md5"], parts["file"]));
            }
            else if (path == "/")
            {
                Dictionary<string, string> parts = Multipart(ctx.Request.ContentType, body, false);
                // Any token issued by this server's /uptoken is accepted. A real Qiniu upload
                // token is signed and carries a scope and deadline, and neither is checked here.
                if (!Tokens.Contains(parts["token"]))
                {
                    Answer(ctx, 401, JsonConvert.SerializeObject(new { error = "invalid token" }));
                    return;
                }
                // The file is stored under the last segment of the key only, so keys that differ
                // only in their folder overwrite each other. Qiniu keeps each object under its
                // full key.
                string saved = Path.Combine(Store, "qiniu_" + Path.GetFileName(parts["key"]));
                File.WriteAllBytes(saved, Latin1.GetBytes(parts["file"]));
                Answer(ctx, 200, JsonConvert.SerializeObject(new { hash = QETag.calcETag(saved), key = parts["key"] }));
            }
            else
            {
                NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
                if (path == "/qnup")
                {
                    string saved = Path.Combine(Store, "qiniu_" + Path.GetFileName(form["key"]));
                    Answer(ctx, 200, File.Exists(saved) ? Result(form["md5"], saved) : JsonConvert.SerializeObject(new { result = false, msg = "七牛上未找到 " + form["key"] }));
                }
                else
                {
                    Answer(ctx, 200, Verify(form));
                }
            }
        }

        private static void Relay(TcpClient client, int port, X509Certificate2 cert)
        {
            using (client)
            using (TcpClient inner = new TcpClient("127.0.0.1", port))
            {
                Stream from = client.GetStream();
                Stream to = inner.GetStream();
                string head = "";
                while (!head.EndsWith("\r\n\r\n"))
                {
                    int b = from.ReadByte();
                    if (b < 0)
                    {
                        return;
                    }
                    head += (char)b;
                }
                if (head.StartsWith("CONNECT "))
                {
                    Console.WriteLine(head.Substring(0, head.IndexOf('\r')));
                    byte[] ok = Latin1.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                    from.Write(ok, 0, ok.Length);
                    SslStream ssl = new SslStream(from);
                    ssl.AuthenticateAsServer(cert);
                    from = ssl;
                }
                else
                {
                    to.Write(Latin1.GetBytes(head), 0, head.Length);
                }
                new Thread(() =>
                {
                    try { to.CopyTo(from); } catch { }
                    client.Close();
                }) { IsBackground = true }.Start();
                try { from.CopyTo(to); } catch { }
            }
        }

        //普通提交存下文件；核对文件的 MD5 与提交的 md5
        private static string Result(string md5, string saved)
        {
            string actual = Common.GetMD5HashFromFile(saved);
            bool ok = actual == md5;
            return JsonConvert.SerializeObject(new { result = ok, msg = ok ? "提交成功：" + Path.GetFileName(saved) + " MD5 一致" : "MD5 不一致：" + actual });
        }

        //files 为 true 时把文件部分存入 Store，值为存放路径；否则值为 Latin1 字节串
        private static Dictionary<string, string> Multipart(string contentType, byte[] body, bool files)
        {
            string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9);
            Dictionary<string, string> parts = new Dictionary<string, string>();
            foreach (string part in Latin1.GetString(body).Split(new string[] { boundary }, StringSplitOptions.None))
            {
                int head = part.IndexOf("\r\n\r\n");
                if (head < 0)
                {
                    continue;
                }
                Match m = Regex.Match(part.Substring(0, head), "name=\"([^\"]*)\"(; filename=\"([^\"]*)\")?");
                string value = part.Substring(head + 4, part.Length - head - 6);
                if (!m.Groups[2].Success)
                {
                    value = Encoding.UTF8.GetString(Latin1.GetBytes(value));
                }
                else if (files)
                {
                    string saved = Path.Combine(Store, Path.GetFileName(Encoding.UTF8.GetString(Latin1.GetBytes(m.Groups[3].Value))));
                    File.WriteAllBytes(saved, Latin1.GetBytes(value));
                    value = saved;
                }
                parts[m.Groups[1].Value] = value;
            }
            return parts;
        }

        //原文为目录下名为 Id 的文件时，用 CertData 验证 SignData
        private static string Verify(NameValueCollection form)
        {
            StringBuilder sb = new StringBuilder("收到：");
            foreach (string key in form.AllKeys)
            {
                string v = form[key] ?? "";
                sb.AppendFormat("{0}={1}; ", key, v.Length > 40 ? v.Substring(0, 40) + "…" : v);
            }
            string file = Path.Combine(Folder, Path.GetFileName(form["Id"] ?? ""));
            if (!File.Exists(file))
            {
                return sb.Append("\n签名未验证：不知原文").ToString();
            }
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(form["CertData"]);
                bool ok = rsa.VerifyData(Encoding.UTF8.GetBytes(File.ReadAllText(file)), "SHA256", Convert.FromBase64String(form["SignData"]));
                return sb.Append(ok ? "\n签名验证通过" : "\n签名验证失败").ToString();
            }
        }

        private static void Answer(HttpListenerContext ctx, int status, string text)
        {
            Answer(ctx, status, Encoding.UTF8.GetBytes(text));
        }

        private static void Answer(HttpListenerContext ctx, int status, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
