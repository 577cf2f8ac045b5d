// Stand-in for UnityEngine.Resources and TextAsset: prefabs come from builders registered by name, data from files under Resources.Root.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public byte[] bytes
        {
            get { return (byte[])m_bytes.Clone(); }
        }

        public string text
        {
            get
            {
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public sealed class Resources
    {
        static readonly string[] s_textExtensions = { ".txt", ".bytes", ".xml", ".json", ".csv", ".html", ".htm", ".yaml" };
        static Dictionary<string, Func<GameObject>> s_prefabs = new Dictionary<string, Func<GameObject>>();
        static Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static void RegisterPrefab(string name, Func<GameObject> build)
        {
            s_prefabs[name] = build;
            s_cache.Remove(name);
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
                return null;
            Object asset;
            if (!s_cache.TryGetValue(path, out asset) || asset == null)
            {
                asset = LoadAsset(path);
                if (asset == null)
                    return null;
                s_cache[path] = asset;
            }
            if (systemTypeInstance.IsInstanceOfType(asset))
                return asset;
            GameObject go = asset as GameObject;
            if ((object)go != null && typeof(Component).IsAssignableFrom(systemTypeInstance))
                return go.GetComponent(systemTypeInstance);
            return null;
        }

        static Object LoadAsset(string path)
        {
            Func<GameObject> build;
            if (s_prefabs.TryGetValue(path, out build))
            {
                // A prefab: built once, held outside the scene (never active, gets no messages).
                GameObject prefab = null;
                Builder.Run(delegate
                {
                    prefab = build();
                    if ((object)prefab != null)
                        prefab.m_asset = true;
                });
                return prefab;
            }
            // Unity loads from Resources folders packed into the build; this reads loose files
            // from disk and only tries these text extensions.
            foreach (string ext in s_textExtensions)
            {
                string file = Path.Combine(Root, path + ext);
                if (File.Exists(file))
                {
                    TextAsset t = new TextAsset(File.ReadAllBytes(file));
                    t.name = Path.GetFileName(path);
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Frees nothing, keeps the cache and is done at once, whereas Unity's call unloads
        /// unreferenced assets over the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.m_progress = 1f;
            op.m_isDone = true;
            return op;
        }

        internal static void ClearCache()
        {
            s_cache.Clear();
        }
    }
}
