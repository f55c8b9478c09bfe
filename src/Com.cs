/*
 * Finds DLL files in a folder, loads the first type in an assembly that implements ICAInterface,
 * and looks up version data and display names. GetComponentFiles returns full DLL paths that suit
 * GetCAObjInOneDLL, which handles one assembly per call. Both remote methods read the same JSON
 * document: one returns its "version" field, the other returns every field. CompareVersion orders
 * version strings, and GetCaNameByType reads a fixed static table.
 */
using ICA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using CA.Common;

namespace DALVEDEX
{
    public class Com
    {

        public static Dictionary<string, string> VersionDict = new Dictionary<string, string>();

        /// <summary>
        /// Keys are lowercase, and lookups in GetCaNameByType are case-sensitive.
        /// </summary>
        private static Dictionary<string, string> CaNameDict = new Dictionary<string,string>{
            {"szca", "深圳CA签章软件"}
            ,{"fjca", "福建CA签章软件"}
            ,{"hnca", "湖南CA签章软件"}
            ,{"hbca", "河北CA签章软件"}
            ,{"ktca", "凯特CA签章软件"}
            ,{"lnca", "辽宁CA签章软件"}
            ,{"rsca", "瑞术CA签章软件"}
            ,{"sdca", "山东CA签章软件"}
            ,{"xmca", "厦门CA签章软件"}
            ,{"gdca", "广东CA签章软件"}
            ,{"xbca", "西北CA签章软件"}
            ,{"nmca", "内蒙CA签章软件"}
        };

        public static List<string> GetComponentFiles(string folderName)
        {
            // A missing folder is created, so the result is an empty list instead of an exception.
            if (!System.IO.Directory.Exists(folderName)) 
            { 
                System.IO.Directory.CreateDirectory(folderName); 
            }
            System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(folderName);
            System.IO.FileInfo[] files = folder.GetFiles();
            List<string> pnames = new List<string>();
            foreach (FileInfo file in files)
            {
                // Only top-level files are checked, and uppercasing makes the test
                // case-insensitive.
                if (file.Extension.ToUpper().EndsWith("DLL"))
                {
                    pnames.Add(file.FullName);
                }
            }
            return pnames;
        }

        public static ICAInterface GetCAObjInOneDLL(string assemblyFileName)
        {
            Assembly objAssembly = Assembly.LoadFrom(assemblyFileName);
            Module[] ms = objAssembly.GetModules();
            Type[] tys;
            object obj = null;
            foreach (Module m in ms)
            {
                try
                {
                    tys = m.GetTypes();
                    foreach (Type ty in tys)
                    {
                        // The break leaves only the inner loop, so a match in a later module
                        // replaces an earlier one.
                        if (typeof(ICAInterface).IsAssignableFrom(ty))
                        {
                            obj = objAssembly.CreateInstance(ty.FullName);
                            break;
                        }
                    }
                }
                catch (Exception) {
                    // If reading types or creating the instance throws, any old backup is removed
                    // first so the rename to ".old" cannot collide with it.
                    File.Delete(assemblyFileName + ".old");
                    File.Move(assemblyFileName, assemblyFileName + ".old");
                }
            }
            if (obj != null)
            { 
                return obj as ICAInterface;
            }
            return null;
        }

        public static string GetLastVersionFromRemote()
        {
            try
            {
                string result = HttpHelper.HttpGet("http://ca.vendor.example/LastVersion.json", "");
                JObject jo = (JObject)JsonConvert.DeserializeObject(result);
                // A failed download, bad JSON or a missing "version" key returns null.
                return jo["version"].ToString();
            }
            catch 
            {
                return null;
            }
        }

        public static Dictionary<string, string> GetLastVersionDictFromRemote()
        {
            try
            {
                string result = HttpHelper.HttpGet("http://ca.vendor.example/LastVersion.json", "");
                Dictionary<string, string> verDict = new Dictionary<string, string>();
                JObject jo = (JObject)JsonConvert.DeserializeObject(result);
                foreach (var j in jo)
                {
                    // Keys are lowercased, so two keys that differ only in case make Add throw,
                    // and the method then returns null.
                    verDict.Add(j.Key.ToLower(), j.Value.ToString());
                }
                return verDict;
            }
            catch
            {
                return null;
            }
        }

        public static int CompareVersion(string a, string b)
        {
            Version va, vb;
            // If both strings parse as Version, "1.10" vs "1.9" compares as greater. Otherwise a
            // culture-sensitive string compare runs, which puts "1.10" before "1.9".
            if (Version.TryParse(a, out va) && Version.TryParse(b, out vb))
            {
                return va.CompareTo(vb);
            }
            return string.Compare(a, b);
        }

        public static string GetCaNameByType(string caType)
        {
            // An unknown key returns an empty string, not null.
            string result = "";
            if (CaNameDict.ContainsKey(caType))
            {
                result = CaNameDict[caType];
            }
            return result;
        }

    }
}
