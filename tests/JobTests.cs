/*
 * Network tests of HttpHelper and QNHelper against LocalServer, whose handler gets each request
 * with its body as text and returns the answer text. ViaProxy points the process-wide default
 * proxy at the server, so a request to another host reaches the same handler. It restores the old
 * proxy even if the job throws. Tests that use QNHelper remove their handlers from its static
 * events afterwards, so later tests see no stale subscribers.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web;
using CA.Common;
using Xunit;

namespace DALVEDEX.Tests
{
    //网络相关的测试放在一个类里依次运行：其中几个把默认代理指向测试服务器
    public class JobTests
    {
        private const string Ok = "{\"result\":true,\"msg\":\"提交成功\"}";

        private static void ViaProxy(LocalServer server, System.Action job)
        {
            IWebProxy old = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy(server.Url);
            try { job(); } finally { WebRequest.DefaultWebProxy = old; }
        }

        [Fact]
        public void DocumentIsDownloadedThenSubmitted()
        {
            string doc = "采购合同\r\n金额：壹万元整";
            string received = null;
            using (LocalServer server = new LocalServer((req, body) =>
            {
                if (req.HttpMethod == "GET") return doc;
                received = body;
                return Ok;
            }))
            {
                string path = Path.GetTempFileName();
                long value = 0, max = 0;
                string completed = null, result = null, error = null;
                HttpHelper hh = new HttpHelper();
                hh.DownLoadProgressChanged += (v, m, c) => { value = v; max = m; };
                hh.DownLoadCompleted += (f, c) => completed = f;
                hh.UpLoadCompleted += (r, c) => result = r;
                hh.ErrorMsg += (e, c) => error = e;

                hh.DownFile(server.Url + "doc.txt", path, "stubca_1.0.0", "");
                Assert.Equal(path, completed);
                Assert.Equal(doc, File.ReadAllText(path));
                // value == max shows the last progress call reached the full length. max > 0 shows
                // the answer carried a length, since without one max would be -1.
                Assert.True(max > 0 && value == max);

                string md5 = Common.GetMD5HashFromFile(path);
                // The handler sees the body as text, so the asserts below match the exact
                // multipart layout: the header, a blank line, then the value with its CRLF.
                hh.UpFile(server.Url + "up", new string[] { path }, new Dictionary<string, string> { { "md5", md5 }, { "p", "单号-1" } }, "stubca_1.0.0", "");
                Assert.Null(error);
                Assert.Equal(Ok, result);
                Assert.Contains("name=\"md5\"\r\n\r\n" + md5 + "\r\n", received);
                Assert.Contains("name=\"p\"\r\n\r\n单号-1\r\n", received);
                Assert.Contains("filename=\"" + Path.GetFileName(path) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n" + doc + "\r\n", received);
            }
        }

        [Fact]
        public void QiniuSubmitGetsTokenUploadsThenPostsKeyAndHash()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "签章文件");
            string upload = null;
            NameValueCollection submit = null;
            using (LocalServer server = new LocalServer((req, body) =>
            {
                if (req.Url.AbsolutePath == "/token") return "{\"uptoken\":\"T1\"}";
                // The upload host is a real host name, so it reaches this handler only through the
                // proxy set by ViaProxy.
                if (req.Url.Host == "upload.qiniup.com")
                {
                    upload = body;
                    return "{\"hash\":\"H1\",\"key\":\"doc-1.txt\"}";
                }
                submit = HttpUtility.ParseQueryString(body);
                return Ok;
            }))
            {
                List<string> tips = new List<string>();
                string result = null, error = null;
                // Each tip is recorded once, in first-seen order, because upload progress repeats
                // the same step text for every chunk.
                QNHelper.UpLoadProgressChangedEventHandler progress = (v, m, t, c) => { if (!tips.Contains(t)) tips.Add(t); };
                QNHelper.UpLoadCompletedEventHandler completed = (r, c) => result = r;
                QNHelper.ErrorMsgEventHandler failed = (e, c) => error = e;
                QNHelper.UpLoadProgressChanged += progress;
                QNHelper.UpLoadCompleted += completed;
                QNHelper.ErrorMsg += failed;
                ViaProxy(server, () => QNHelper.Submit(server.Url + "token", path, "doc-1.txt", server.Url + "submit", new Dictionary<string, string> { { "md5", "m1" } }, "stubca_1.0.0", ""));
                QNHelper.UpLoadProgressChanged -= progress;
                QNHelper.UpLoadCompleted -= completed;
                QNHelper.ErrorMsg -= failed;

                Assert.Null(error);
                // 正在获取上传凭证 and 正在提交 come from the -1 step calls. 正在上传文件 appears only through
                // upload byte progress, because Submit sets it without calling Progress.
                Assert.Equal(new[] { "正在获取上传凭证", "正在上传文件", "正在提交" }, tips);
                Assert.Contains("name=\"token\"\r\n\r\nT1\r\n", upload);
                Assert.Contains("name=\"key\"\r\n\r\ndoc-1.txt\r\n", upload);
                Assert.Contains("签章文件", upload);
                // md5 comes from the caller's data, while key and hash come from the fake Qiniu
                // answer, so Submit must merge both.
                Assert.Equal(new[] { "m1", "doc-1.txt", "H1" }, new[] { submit["md5"], submit["key"], submit["hash"] });
                Assert.Equal(Ok, result);
            }
        }

        [Fact]
        public void TextIsFetchedThenSignaturePosted()
        {
            string text = "本人确认以上内容。";
            NameValueCollection form = null;
            using (LocalServer server = new LocalServer((req, body) =>
            {
                if (req.HttpMethod == "GET") return text;
                form = HttpUtility.ParseQueryString(body);
                return "收到";
            }))
            {
                List<string> steps = new List<string>();
                HttpHelper hh = new HttpHelper();
                hh.HttpRequestBefore += c => steps.Add("before");
                hh.HttpRequestCompleted += (r, c) => steps.Add(r);
                hh.Get(server.Url + "text.txt", "stubca_1.0.0", "");
                // SignData holds +, / and =, and Other holds & inside JSON. These would break the
                // form body if Post did not escape them.
                hh.Post(server.Url + "sign", new Dictionary<string, string> { { "SignData", "a+b/c=" }, { "Other", "{\"u\":\"甲&乙\"}" } }, "stubca_1.0.0", "");

                // Each Get or Post raises HttpRequestBefore ahead of its completion.
                Assert.Equal(new[] { "before", text, "before", "收到" }, steps);
                Assert.Equal("a+b/c=", form["SignData"]);
                Assert.Equal("{\"u\":\"甲&乙\"}", form["Other"]);
            }
        }

        [Fact]
        public void LastVersionIsReadFromVendorWithLowerCaseKeys()
        {
            using (LocalServer server = new LocalServer((req, body) =>
                req.Url.Host == "ca.vendor.example" && req.Url.AbsolutePath == "/LastVersion.json" ? "{\"version\":\"1.0.1\",\"StubCA\":\"1.0.2\"}" : null))
            {
                Dictionary<string, string> dict = null;
                ViaProxy(server, () => dict = Com.GetLastVersionDictFromRemote());
                Assert.Equal("1.0.1", dict["version"]);
                // The served JSON spells the key StubCA, and the test expects it lowercased.
                Assert.Equal("1.0.2", dict["stubca"]);
                //版本逐段按数字比较
                Assert.True(Com.CompareVersion("1.0.10", dict["stubca"]) > 0);
            }
        }

        [Fact]
        public void ErrorMsgWhenServerRefusesOrAnswersErrorStatus()
        {
            List<string> errors = new List<string>();
            bool completed = false;
            HttpHelper hh = new HttpHelper();
            hh.ErrorMsg += (e, c) => errors.Add(e);
            hh.DownLoadCompleted += (f, c) => completed = true;
            hh.HttpRequestCompleted += (r, c) => completed = true;
            QNHelper.UpLoadCompletedEventHandler qnCompleted = (r, c) => completed = true;
            QNHelper.ErrorMsgEventHandler qnFailed = (e, c) => errors.Add(e);
            QNHelper.UpLoadCompleted += qnCompleted;
            QNHelper.ErrorMsg += qnFailed;

            string url;
            // The handler returns null for every request, and the asserts below expect that to
            // come back as status 500.
            using (LocalServer server = new LocalServer((req, body) => null))
            {
                url = server.Url;
                hh.Post(url + "sign", new Dictionary<string, string> { { "Id", "1" } }, "", "");
                // Submit fails at the token step, so it adds one error and never uploads or
                // submits.
                QNHelper.Submit(url + "token", Path.GetTempFileName(), "k", url + "submit", new Dictionary<string, string>(), "", "");
            }
            // This runs after the server's using block has ended. The assert checks only that the
            // error names the URL.
            hh.DownFile(url + "doc.txt", Path.GetTempFileName(), "", "");
            QNHelper.UpLoadCompleted -= qnCompleted;
            QNHelper.ErrorMsg -= qnFailed;

            Assert.False(completed);
            // One error comes from Post, one from Submit's token step and one from DownFile.
            // Submit uses its own HttpHelper, so hh's ErrorMsg handler never counts its failure
            // twice.
            Assert.Equal(3, errors.Count);
            Assert.Contains("500", errors[0]);
            Assert.Contains("500", errors[1]);
            Assert.Contains(url + "doc.txt", errors[2]);
        }
    }
}
