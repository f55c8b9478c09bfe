/*
 * Runs a Qiniu upload in three steps on one HttpHelper. It fetches a token from the JSON field
 * uptoken, posts the file with token and key to the form host, then posts the caller's data plus
 * the returned key and hash to upUrl. Each step parses the text that the previous completion
 * handler stored in result. The failed flag, set by ErrorMsg, stops the chain before the next
 * parse. The events are static, so every subscriber sees every Submit, told apart only by
 * contextId.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CA.Common
{
    public class QNHelper
    {
        //七牛表单上传地址
        private const string UpHost = "http://upload.qiniup.com/";

        public delegate void UpLoadProgressChangedEventHandler(long value, long max, string tips, string contextId = "");
        public delegate void UpLoadCompletedEventHandler(string result, string contextId = "");
        public delegate void ErrorMsgEventHandler(string content, string contextId = "");

        public static event UpLoadProgressChangedEventHandler UpLoadProgressChanged;
        public static event UpLoadCompletedEventHandler UpLoadCompleted;
        public static event ErrorMsgEventHandler ErrorMsg;

        public static void Submit(string tokenUrl, string filePath, string key, string upUrl, Dictionary<string, string> data, string userAgent, string contextId)
        {
            string tips = "";
            string result = null;
            bool failed = false;
            HttpHelper hh = new HttpHelper();
            hh.HttpRequestCompleted += (r, c) => result = r;
            hh.UpLoadCompleted += (r, c) => result = r;
            // The lambda reads tips when each progress call happens, so byte progress carries
            // whatever step text was set last.
            hh.UpLoadProgressChanged += (v, m, c) => Progress(v, m, tips, c);
            hh.ErrorMsg += (content, c) =>
            {
                failed = true;
                Error(content, c);
            };
            try
            {
                // Step changes report -1 for both value and max, unlike the byte counts sent
                // during the upload.
                Progress(-1, -1, tips = "正在获取上传凭证", contextId);
                hh.Get(tokenUrl, userAgent, contextId);
                if (failed) return;
                string token = JObject.Parse(result)["uptoken"].ToString();

                tips = "正在上传文件";
                hh.UpFile(UpHost, new string[] { filePath }, new Dictionary<string, string> { { "token", token }, { "key", key } }, userAgent, contextId);
                if (failed) return;
                JObject jo = JObject.Parse(result);

                Progress(-1, -1, tips = "正在提交", contextId);
                // Copying leaves the caller's dictionary untouched. The key and hash from Qiniu
                // overwrite any entries with the same names.
                Dictionary<string, string> dict = new Dictionary<string, string>(data);
                dict["key"] = jo["key"].ToString();
                dict["hash"] = jo["hash"].ToString();
                hh.Post(upUrl, dict, userAgent, contextId);
                if (failed) return;
            }
            catch (Exception ex)
            {
                // A missing JSON field, an unparsable answer or a null data argument lands here.
                // Each gives one ErrorMsg and no UpLoadCompleted.
                Error("七牛提交失败：" + ex.Message, contextId);
                return;
            }
            if (UpLoadCompleted != null)
            {
                UpLoadCompleted(result, contextId);
            }
        }

        private static void Progress(long value, long max, string tips, string contextId)
        {
            if (UpLoadProgressChanged != null)
            {
                UpLoadProgressChanged(value, max, tips, contextId);
            }
        }

        private static void Error(string content, string contextId)
        {
            if (ErrorMsg != null)
            {
                ErrorMsg(content, contextId);
            }
        }
    }
}
