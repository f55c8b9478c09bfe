/*
 * Keeps a per-operation log context: a random 32-hex-digit Id and an ordered list of key/value
 * notes. SetValue keeps duplicate keys in insertion order. ToString prints the Id line and then
 * one line per note. LogService.Error creates its fixed folder when it is missing and appends one
 * timestamped line per call.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CA.Common
{
    public class ContextRuntime : IDisposable
    {
        private List<KeyValuePair<string, string>> Values = new List<KeyValuePair<string, string>>();

        public string Id { get; private set; }

        public ContextRuntime()
        {
            Id = Guid.NewGuid().ToString("N");
        }

        public void SetValue(string key, string value)
        {
            Values.Add(new KeyValuePair<string, string>(key, value));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("LogId：" + Id);
            foreach (var v in Values)
            {
                sb.AppendLine().AppendFormat("{0}：{1}", v.Key, v.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only the notes are cleared; the Id remains, so ToString afterwards prints just the Id
        /// line.
        /// </summary>
        public void Dispose()
        {
            Values.Clear();
        }
    }

    public class LogService
    {
        private static string logPath = @"c:\dalvedex\log";

        public static void Error(string text)
        {
            if (!System.IO.Directory.Exists(logPath))
            {
                System.IO.Directory.CreateDirectory(logPath);
            }
            System.IO.File.AppendAllText(string.Format("{0}\\error.log", logPath)
                , string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}\r\n", DateTime.Now, text));
        }
    }
}
