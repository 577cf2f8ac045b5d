// Stand-in for UnityEngine's ColorUtility: parses HTML colour strings ("#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA").
using System;
using System.Globalization;

namespace UnityEngine
{
    public class ColorUtility
    {
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0F, 0F, 0F, 1F);
            // A string without a leading '#' gives false in this stub, unlike Unity, which also
            // parses colour names such as "red" or "cyan".
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#')
                return false;
            string hex = htmlString.Substring(1);
            for (int i = 0; i < hex.Length; i++)
            {
                if (!Uri.IsHexDigit(hex[i]))
                    return false;
            }
            byte r, g, b, a = 255;
            if (hex.Length == 3 || hex.Length == 4)
            {
                r = Short(hex[0]);
                g = Short(hex[1]);
                b = Short(hex[2]);
                if (hex.Length == 4) a = Short(hex[3]);
            }
            else if (hex.Length == 6 || hex.Length == 8)
            {
                r = Pair(hex, 0);
                g = Pair(hex, 2);
                b = Pair(hex, 4);
                if (hex.Length == 8) a = Pair(hex, 6);
            }
            else
            {
                return false;
            }
            color = new Color32(r, g, b, a);
            return true;
        }

        private static byte Short(char c)
        {
            int v = Convert.ToInt32(c.ToString(), 16);
            return (byte)(v * 17);
        }

        private static byte Pair(string hex, int start)
        {
            return byte.Parse(hex.Substring(start, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }
}
