/*
 * A blocking HTTP client that reports through events rather than return values. Get and Post go
 * through Request, which raises HttpRequestBefore, then calls Send, then raises
 * HttpRequestCompleted with the UTF-8 text. DownFile streams the answer into a file, and UpFile
 * posts a hand-built multipart body; each raises only its own progress and completion events. Send
 * catches every exception, reports it once through ErrorMsg and returns false, so no completion
 * event fires on failure. Every event hands back the caller's contextId unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace CA.Common
{
    public class HttpHelper
    {
        public delegate void DownLoadProgressChangedEventHandler(long value, long max, string contextId = "");
        public delegate void DownLoadCompletedEventHandler(string filePath, string contextId = "");
        public delegate void UpLoadProgressChangedEventHandler(long value, long max, string contextId = "");
        public delegate void UpLoadCompletedEventHandler(string result, string contextId = "");
        public delegate void HttpRequestBeforeEventHandler(string contextId = "");
        public delegate void HttpRequestCompletedEventHandler(string result, string contextId = "");
        public delegate void ErrorMsgEventHandler(string content, string contextId = "");

        public event DownLoadProgressChangedEventHandler DownLoadProgressChanged;
        public event DownLoadCompletedEventHandler DownLoadCompleted;
        public event UpLoadProgressChangedEventHandler UpLoadProgressChanged;
        public event UpLoadCompletedEventHandler UpLoadCompleted;
        public event HttpRequestBeforeEventHandler HttpRequestBefore;
        public event HttpRequestCompletedEventHandler HttpRequestCompleted;
        public event ErrorMsgEventHandler ErrorMsg;

        /// <summary>
        /// This method raises no events. The query is appended after ? as given, and a failure
        /// throws WebException to the caller instead of going to ErrorMsg.
        /// </summary>
        public static string HttpGet(string url, string query)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                return wc.DownloadString(string.IsNullOrEmpty(query) ? url : url + "?" + query);
            }
        }

        public void DownFile(string url, string filePath, string userAgent, string contextId)
        {
            string result;
            bool ok;
            // FileMode.Create creates or truncates the file before the request, so a failed
            // download leaves an empty or partial file. The stream is closed before
            // DownLoadCompleted runs, so handlers can open the file.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                ok = Send(url, null, null, userAgent, contextId, fs, out result);
            }
            if (ok && DownLoadCompleted != null)
            {
                DownLoadCompleted(filePath, contextId);
            }
        }

        public void UpFile(string url, string[] files, Dictionary<string, string> data, string userAgent, string contextId)
        {
            // The Content-Type header names the bare boundary. Each part starts with -- plus the
            // boundary, and the body ends with the boundary wrapped in -- on both sides. The
            // random suffix makes a match inside the file bytes unlikely.
            string boundary = "----DALVEDEX" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            // Form fields come before files. A null data or files argument throws here, before
            // Send, so the exception reaches the caller rather than ErrorMsg.
            foreach (var d in data)
            {
                Write(body, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, d.Key, d.Value));
            }
            foreach (string file in files)
            {
                Write(body, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", boundary, Path.GetFileName(file)));
                // Each file is read whole into memory, and every file part uses the field name
                // file.
                byte[] bytes = File.ReadAllBytes(file);
                body.Write(bytes, 0, bytes.Length);
                Write(body, "\r\n");
            }
            Write(body, string.Format("--{0}--\r\n", boundary));

            string result;
            if (Send(url, "multipart/form-data; boundary=" + boundary, body.ToArray(), userAgent, contextId, null, out result) && UpLoadCompleted != null)
            {
                UpLoadCompleted(result, contextId);
            }
        }

        public void Get(string url, string userAgent, string contextId)
        {
            Request(url, null, null, userAgent, contextId);
        }

        public void Post(string url, Dictionary<string, string> data, string userAgent, string contextId)
        {
            List<string> fields = new List<string>();
            foreach (var d in data)
            {
                // A value such as a+b/c= goes out with +, / and = percent-escaped, so it decodes
                // back intact on the server.
                fields.Add(WebUtility.UrlEncode(d.Key) + "=" + WebUtility.UrlEncode(d.Value));
            }
            Request(url, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(string.Join("&", fields)), userAgent, contextId);
        }

        private void Request(string url, string contentType, byte[] body, string userAgent, string contextId)
        {
            if (HttpRequestBefore != null)
            {
                HttpRequestBefore(contextId);
            }
            string result;
            if (Send(url, contentType, body, userAgent, contextId, null, out result) && HttpRequestCompleted != null)
            {
                HttpRequestCompleted(result, contextId);
            }
        }

        //有 body 时 POST；有 output 时把应答写入 output，否则以文本返回
        private bool Send(string url, string contentType, byte[] body, string userAgent, string contextId, Stream output, out string result)
        {
            result = null;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.UserAgent = userAgent;
                // Any non-null body means POST, even an empty one such as Post gives for an empty
                // dictionary. ContentLength has to be set before GetRequestStream because write
                // buffering is off. As a result, upload progress counts bytes handed to the
                // connection.
                if (body != null)
                {
                    req.Method = "POST";
                    req.ContentType = contentType;
                    req.ContentLength = body.Length;
                    req.AllowWriteStreamBuffering = false;
                    using (Stream rs = req.GetRequestStream())
                    {
                        Copy(new MemoryStream(body), rs, body.Length, (v, m) => { if (UpLoadProgressChanged != null) UpLoadProgressChanged(v, m, contextId); });
                    }
                }
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                using (Stream rs = res.GetResponseStream())
                {
                    if (output != null)
                    {
                        // ContentLength is -1 when the server sends no length, and that -1 is
                        // passed as max to every progress call.
                        Copy(rs, output, res.ContentLength, (v, m) => { if (DownLoadProgressChanged != null) DownLoadProgressChanged(v, m, contextId); });
                    }
                    else
                    {
                        result = new StreamReader(rs, Encoding.UTF8).ReadToEnd();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // An HTTP error status arrives as a WebException that carries the response, giving
                // text such as 500 Internal Server Error. A failed connection has no response, so
                // the exception message is used instead.
                HttpWebResponse res = ex is WebException ? (ex as WebException).Response as HttpWebResponse : null;
                string msg = res != null ? string.Format("{0} {1}", (int)res.StatusCode, res.StatusDescription) : ex.Message;
                if (ErrorMsg != null)
                {
                    ErrorMsg(string.Format("请求失败：{0}\n{1}", url, msg), contextId);
                }
                return false;
            }
        }

        private static void Copy(Stream from, Stream to, long max, Action<long, long> progress)
        {
            // Progress fires after every chunk with the running total. A 150 KiB stream read in
            // full chunks reports 65536, 131072, then 153600. Only Read returning 0 ends the copy;
            // max is just passed through.
            byte[] buffer = new byte[64 * 1024];
            long value = 0;
            int n;
            while ((n = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                to.Write(buffer, 0, n);
                value += n;
                progress(value, max);
            }
        }

        private static void Write(Stream s, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            s.Write(bytes, 0, bytes.Length);
        }
    }
}
