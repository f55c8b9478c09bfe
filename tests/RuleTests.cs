/*
 * Checks argument parsing, plugin discovery and loading, and file checksums. Each argument class
 * decodes a URL-escaped JSON string into its fields. Plugin DLLs are found in a directory and
 * probed for a CA object. Known-answer values check the MD5, CRC-32 and ETag helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using CA.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DALVEDEX.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ArgumentsAreDecodedFromTheUrlByName()
        {
            // The URL carries its own query string and the file name has Chinese text and a space,
            // so both must survive escaping of the whole JSON.
            string json = "{\"Url\":\"http://h/doc.txt?x=1&y=2\",\"FileName\":\"合同 1.txt\",\"Params\":\"p\",\"Up\":\"http://h/up\",\"QNTokenUrl\":\"http://h/t?md5=$(md5)\",\"QNKey\":\"k\"}";
            Arg arg = new Arg();
            arg.GetArg(Uri.EscapeDataString(json));
            Assert.Equal("http://h/doc.txt?x=1&y=2", arg.Url);
            Assert.Equal("合同 1.txt", arg.FileName);
            // MakeArgStr must rebuild the same JSON; the two are compared as parsed objects, not
            // as strings.
            Assert.True(JToken.DeepEquals(JObject.Parse(json), JObject.Parse(arg.MakeArgStr())));

            LOArg lo = new LOArg();
            // The "&" in Data would split a plain query string; escaping the JSON keeps it inside
            // the value.
            lo.GetArg(Uri.EscapeDataString("{\"Id\":\"1\",\"Data\":\"挑战&数据\",\"Params\":\"p\",\"Url\":\"http://h/login\"}"));
            Assert.Equal(new[] { "1", "挑战&数据", "p", "http://h/login" }, new[] { lo.Id, lo.Data, lo.Params, lo.Url });

            SSArg ss = new SSArg();
            ss.GetArg(Uri.EscapeDataString("{\"Id\":\"2\",\"Url\":\"http://h/text.txt\",\"Up\":\"http://h/sign\",\"Params\":\"q\"}"));
            Assert.Equal(new[] { "2", "http://h/text.txt", "http://h/sign", "q" }, new[] { ss.Id, ss.Url, ss.Up, ss.Params });
        }

        [Fact]
        public void PluginIsLoadedAndOtherDllRefused()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The directory does not exist yet; the test relies on an empty list here and on the
            // directory being there for the copies below.
            Assert.Empty(Com.GetComponentFiles(dir));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StubCA.dll"), Path.Combine(dir, "StubCA.dll"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CA.Common.dll"), Path.Combine(dir, "CA.Common.dll"));
            File.WriteAllText(Path.Combine(dir, "readme.txt"), "");

            // Only the two DLLs count; readme.txt is skipped.
            List<string> files = Com.GetComponentFiles(dir);
            Assert.Equal(2, files.Count);
            Assert.Equal("stubca", Com.GetCAObjInOneDLL(files.Single(f => f.EndsWith("StubCA.dll"))).Id);
            // CA.Common.dll is found as a component file but holds no CA type, so no object is
            // returned.
            Assert.Null(Com.GetCAObjInOneDLL(files.Single(f => f.EndsWith("CA.Common.dll"))));

            //插件未内嵌的程序集（如中文界面的附属资源程序集）交还运行时去找
            FrmMain main = (FrmMain)FormatterServices.GetUninitializedObject(typeof(FrmMain));
            MethodInfo resolve = typeof(FrmMain).GetMethod("CurrentDomain_AssemblyResolve", BindingFlags.NonPublic | BindingFlags.Instance);
            ResolveEventArgs satellite = new ResolveEventArgs("System.Windows.Forms.resources, Culture=zh-CN");
            // A satellite resource request returns null while Ass is unset.
            Assert.Null(resolve.Invoke(main, new object[] { null, satellite }));
            typeof(FrmMain).GetField("Ass", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, typeof(StubCA.CA).Assembly);
            // It still returns null once Ass holds the stub plugin's assembly.
            Assert.Null(resolve.Invoke(main, new object[] { null, satellite }));
        }

        [Fact]
        public void ChecksumsOfTheSavedFile()
        {
            string path = Path.GetTempFileName();
            // "123456789" is the usual check input; 0xCBF43926 is the well-known CRC-32 check
            // value for it.
            File.WriteAllText(path, "123456789");
            Assert.Equal("25f9e794323b453885f5181f1b624d0b", Common.GetMD5HashFromFile(path));
            Assert.Equal(0xCBF43926u, CRC32.CheckSumFile(path));

            // The three ETag cases are an empty file, exactly one 4 MiB block and one byte past
            // it, to test the block boundary.
            File.WriteAllBytes(path, new byte[0]);
            Assert.Equal("Fto5o-5ea0sNMlW_75VgGJCv2AcJ", QETag.calcETag(path));
            File.WriteAllBytes(path, new byte[4 * 1024 * 1024]);
            Assert.Equal("FivMvS848VwT631aif2dhfWV4jvD", QETag.calcETag(path));
            File.WriteAllBytes(path, new byte[4 * 1024 * 1024 + 1]);
            Assert.Equal("lhCFgki5yzon0rjN9uJusf6qtsF6", QETag.calcETag(path));
        }
    }
}
