// Stand-in for UnityEngine.PlayerPrefs, kept in StandIn.PrefsPath as one "key<TAB>value" a line.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        private static SortedDictionary<string, string> data;
        private static string loadedFrom;

        private static SortedDictionary<string, string> Data
        {
            get
            {
                if (data != null && loadedFrom == StandIn.PrefsPath) return data;
                data = new SortedDictionary<string, string>(System.StringComparer.Ordinal);
                loadedFrom = StandIn.PrefsPath;
                if (loadedFrom != null && File.Exists(loadedFrom))
                    foreach (string line in File.ReadAllLines(loadedFrom))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) data[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return data;
            }
        }

        public static string GetString(string key, string defaultValue) => Data.TryGetValue(key, out string v) ? v : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        /// <summary>
        /// Each change is written to the file at once in this stub; Unity keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        public static void SetString(string key, string value) { Data[key] = value ?? ""; Save(); }
        public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }

        public static void Save()
        {
            if (loadedFrom == null) return;
            var sb = new StringBuilder();
            foreach (var kv in Data) sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
            string dir = Path.GetDirectoryName(Path.GetFullPath(loadedFrom));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(loadedFrom, sb.ToString());
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char n = s[++i];
                sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
            }
            return sb.ToString();
        }
    }
}
