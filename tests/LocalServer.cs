/*
 * Runs a throwaway HTTP server on a free loopback port for tests. The constructor takes a handler
 * that gets each request and its UTF-8 body and returns the reply text. A background thread serves
 * requests one at a time until Dispose closes the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DALVEDEX.Tests
{
    //测试内的服务器：handle 收到请求与 UTF-8 解出的 body，返回应答文本；返回 null 时答 500
    public class LocalServer : IDisposable
    {
        private HttpListener Listener = new HttpListener();
        public string Url;

        public LocalServer(Func<HttpListenerRequest, string, string> handle)
        {
            // Binding to port 0 makes the OS choose a free port; the TCP listener is stopped at
            // once so HttpListener can take that port.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            //* 以便经代理发往其他主机的请求也能收到
            Listener.Prefixes.Add("http://*:" + port + "/");
            Listener.Start();
            // Requests are handled one after another, so a slow handler delays the next request.
            new Thread(() =>
            {
                while (Listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // After Dispose closes the listener, GetContext throws and the thread ends
                    // here.
                    try { ctx = Listener.GetContext(); } catch { return; }
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string answer = handle(ctx.Request, body);
                    ctx.Response.StatusCode = answer == null ? 500 : 200;
                    // A null answer is sent as the text "error" with status 500.
                    byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "error");
                    // The length is set before writing so the client knows where the body ends.
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            Listener.Close();
        }
    }
}
