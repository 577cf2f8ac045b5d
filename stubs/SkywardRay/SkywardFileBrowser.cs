// Stand-in for SkywardRay's SkywardFileBrowser: lists real folders and files, and hands back the path the start or a test picks.
using System;
using System.Collections.Generic;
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

        public string CurrentFolder
        {
            get { return m_Folder; }
        }

        public bool IsOpen
        {
            get { return m_Open; }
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

        // The sub-folders of the current folder, then its files that have one of the extensions.
        public string[] ListFolder()
        {
            List<string> list = new List<string>();
            if (m_Folder == null || !Directory.Exists(m_Folder))
                return list.ToArray();
            string[] dirs = Directory.GetDirectories(m_Folder);
            Array.Sort(dirs, StringComparer.Ordinal);
            list.AddRange(dirs);
            string[] files = Directory.GetFiles(m_Folder);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string f in files)
                if (Fits(f))
                    list.Add(f);
            return list.ToArray();
        }

        // Moves into a folder (absolute, or relative to the current one).
        public bool OpenFolder(string folder)
        {
            string full = Path.GetFullPath(Path.Combine(m_Folder ?? Directory.GetCurrentDirectory(), folder));
            if (!Directory.Exists(full))
                return false;
            m_Folder = full;
            return true;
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
