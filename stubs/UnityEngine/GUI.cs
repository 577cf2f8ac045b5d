// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUIContent, GUISkin, GUIStyle, GUIUtility, TextEditor, FontStyle, TextAnchor): nothing is drawn; buttons answer to the mouse, sizes come from text length, the clipboard is a string.
using System;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public class GUIContent
    {
        public string text = "";

        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public sealed class GUIStyle
    {
        // The default font's cell, used to measure text.
        private const float CharWidth = 7f;
        private const float LineHeight = 16f;

        public string name = "";
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public Vector2 contentOffset;
        public RectOffset border = new RectOffset();
        public RectOffset margin = new RectOffset();
        public RectOffset padding = new RectOffset();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            contentOffset = other.contentOffset;
            border = Copy(other.border);
            margin = Copy(other.margin);
            padding = Copy(other.padding);
        }

        private static RectOffset Copy(RectOffset r)
        {
            return new RectOffset(r.left, r.right, r.top, r.bottom);
        }

        // Size of the content's text in this style: the longest line times the character width, lines times the line height, plus padding.
        public Vector2 CalcSize(GUIContent content)
        {
            string text = content == null || content.text == null ? "" : content.text;
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            return new Vector2(longest * CharWidth + padding.horizontal, lines.Length * LineHeight + padding.vertical);
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle button = new GUIStyle { name = "button" };
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle[] customStyles = new GUIStyle[0];

        public GUIStyle GetStyle(string styleName)
        {
            // Only box, button, label and the custom styles are searched here, so a built-in name
            // such as "textfield" is not found, unlike Unity's skin, which has that style.
            foreach (GUIStyle s in new GUIStyle[] { box, button, label })
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
                    return s;
            if (customStyles != null)
                foreach (GUIStyle s in customStyles)
                    if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
                        return s;
            Debug.LogError("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle();
        }
    }

    public static class GUI
    {
        private static GUISkin s_Skin;

        public static Color color = Color.white;
        public static Color contentColor = Color.white;

        public static GUISkin skin
        {
            get
            {
                if (s_Skin == null)
                    s_Skin = ScriptableObject.CreateInstance<GUISkin>();
                return s_Skin;
            }
            set { s_Skin = value; }
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the text when called from OnGUI.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        // True when the left mouse button is released over the button this frame (GUI rects count y from the top).
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            // Unity also needs the press to have begun on the same button, but this stub takes any
            // left-button release over the rect, wherever the press started.
            if (!Input.GetMouseButtonUp(0))
                return false;
            Vector3 mouse = Input.mousePosition;
            return position.Contains(new Vector2(mouse.x, Screen.height - mouse.y));
        }
    }

    public static class GUIUtility
    {
        private static string s_CopyBuffer = "";

        public static string systemCopyBuffer
        {
            get { return s_CopyBuffer; }
            set { s_CopyBuffer = value ?? ""; }
        }
    }

    public class TextEditor
    {
        public GUIContent content = new GUIContent();
        private int m_Cursor;
        private int m_Select;

        private string Text { get { return content.text ?? ""; } }

        private void Clamp()
        {
            m_Cursor = Math.Min(m_Cursor, Text.Length);
            m_Select = Math.Min(m_Select, Text.Length);
        }

        public void SelectAll()
        {
            m_Select = 0;
            m_Cursor = Text.Length;
        }

        // Copies the selected text to the clipboard; does nothing without a selection.
        public void Copy()
        {
            Clamp();
            if (m_Cursor == m_Select)
                return;
            int start = Math.Min(m_Cursor, m_Select);
            GUIUtility.systemCopyBuffer = Text.Substring(start, Math.Abs(m_Cursor - m_Select));
        }

        // Replaces the selection with the clipboard's text.
        public bool Paste()
        {
            string paste = GUIUtility.systemCopyBuffer;
            if (paste == "")
                return false;
            Clamp();
            int start = Math.Min(m_Cursor, m_Select);
            int end = Math.Max(m_Cursor, m_Select);
            content.text = Text.Substring(0, start) + paste + Text.Substring(end);
            m_Cursor = m_Select = start + paste.Length;
            return true;
        }
    }
}
