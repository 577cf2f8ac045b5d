// Stand-in for SkywardRay's SkywardFileBrowser: hands back the real file or folder the start or a test picks.
using System;
using System.IO;
using UnityEngine;

namespace SkywardRay.FileBrowser
{
    public class SkywardFileBrowser : MonoBehaviour
    {
        public class BrowserSettings
        {
            public bool RestrictOutputToOneFile { get; set; }
            public bool AllowFolderAsOutput { get; set; }
        }

        // The browser whose window was shown last.
        public static SkywardFileBrowser Current { get; private set; }

        BrowserSettings m_Settings = new BrowserSettings();
        string m_Folder;
        string[] m_Extensions = new string[0];
        Action<string[]> m_OnOutput;
        Action m_OnClosed;
        bool m_Open;

        public BrowserSettings Settings
        {
            get { return m_Settings; }
        }

        // Extensions are given without the dot ("png"); none means every file.
        public void OpenFile(string startFolder, Action<string[]> onOutput, Action onClosed, params string[] extensions)
        {
            m_Folder = Directory.Exists(startFolder) ? Path.GetFullPath(startFolder) : Directory.GetCurrentDirectory();
            m_OnOutput = onOutput;
            m_OnClosed = onClosed;
            m_Extensions = extensions ?? new string[0];
        }

        public void ShowWindow()
        {
            gameObject.SetActive(true);
            m_Open = true;
            Current = this;
        }

        bool Fits(string file)
        {
            if (m_Extensions.Length == 0)
                return true;
            string ext = Path.GetExtension(file).TrimStart('.');
            foreach (string e in m_Extensions)
                if (e != null && string.Equals(e.TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        // Picks a path (absolute, or relative to the current folder) in the open browser, as the
        // user would: an existing file of a listed extension, or a folder if the settings allow.
        // The browser hands it to its output, then closes. False if nothing was picked.
        public static bool Pick(string path)
        {
            SkywardFileBrowser b = Current;
            if (b == null || !b.m_Open || path == null)
                return false;
            string full = Path.GetFullPath(Path.Combine(b.m_Folder ?? Directory.GetCurrentDirectory(), path));
            bool isFolder = Directory.Exists(full);
            if (isFolder ? !b.m_Settings.AllowFolderAsOutput : !(File.Exists(full) && b.Fits(full)))
                return false;
            Action<string[]> output = b.m_OnOutput;
            if (output != null)
                output(new string[] { full });
            if (b != null)
                b.CloseWindow();
            return true;
        }

        // Closes the window without output, as its close button does.
        public void CloseWindow()
        {
            if (!m_Open)
                return;
            m_Open = false;
            gameObject.SetActive(false);
            Action closed = m_OnClosed;
            if (closed != null)
                closed();
        }
    }
}
