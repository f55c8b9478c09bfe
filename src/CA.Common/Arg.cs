/*
 * Holders for launch arguments. GetArg percent-unescapes the string and lets Json.NET fill those
 * properties of the concrete subclass whose names match the JSON fields, leaving the rest
 * untouched. Arg, LOArg and SSArg each declare their own set of string fields. Arg can also write
 * itself back to JSON with MakeArgStr, but that JSON is not percent-encoded.
 */
using System;
using Newtonsoft.Json;

namespace CA.Common
{
    public abstract class BaseArg
    {
        //ARG 为 encodeURIComponent 编码的 JSON 对象，按名称填充属性
        public void GetArg(string arg)
        {
            JsonConvert.PopulateObject(Uri.UnescapeDataString(arg), this);
        }
    }

    public class Arg : BaseArg
    {
        public string Url { get; set; }
        public string FileName { get; set; }
        public string Params { get; set; }
        public string Up { get; set; }
        public string QNTokenUrl { get; set; }
        public string QNKey { get; set; }

        public string MakeArgStr()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class LOArg : BaseArg
    {
        public string Id { get; set; }
        public string Data { get; set; }
        public string Params { get; set; }
        public string Url { get; set; }
    }

    public class SSArg : BaseArg
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public string Up { get; set; }
        public string Params { get; set; }
    }
}
