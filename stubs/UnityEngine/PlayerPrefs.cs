// Stand-in for UnityEngine.PlayerPrefs: key/value settings kept in playerprefs.txt in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        // key -> (type letter i/s, value)
        static Dictionary<string, KeyValuePair<char, string>> s_values;
        static string s_file;

        static Dictionary<string, KeyValuePair<char, string>> Values()
        {
            string file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
            if (s_values != null && file == s_file)
                return s_values;
            s_file = file;
            s_values = new Dictionary<string, KeyValuePair<char, string>>();
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    string[] parts = line.Split('\t');
                    if (parts.Length == 3 && parts[0].Length == 1)
                        s_values[Unescape(parts[1])] = new KeyValuePair<char, string>(parts[0][0], Unescape(parts[2]));
                }
            return s_values;
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        static void Set(string key, char type, string value)
        {
            Values()[key] = new KeyValuePair<char, string>(type, value);
            // Unity keeps changes in memory and writes them to disk on Save or on quit. This stub
            // rewrites the whole file on every SetInt, SetString and successful DeleteKey.
            Save();
        }

        static string Get(string key, char type)
        {
            KeyValuePair<char, string> v;
            if (key != null && Values().TryGetValue(key, out v) && v.Key == type)
                return v.Value;
            return null;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetString(string key, string value)
        {
            Set(key, 's', value ?? "");
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, 'i');
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            string v = Get(key, 's');
            return v ?? defaultValue;
        }

        public static bool HasKey(string key)
        {
            return key != null && Values().ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (key != null && Values().Remove(key))
                Save();
        }

        public static void Save()
        {
            Dictionary<string, KeyValuePair<char, string>> values = Values();
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, KeyValuePair<char, string>> kv in values)
                sb.Append(kv.Value.Key).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value.Value)).Append('\n');
            File.WriteAllText(s_file, sb.ToString(), new UTF8Encoding(false));
        }
    }
}
