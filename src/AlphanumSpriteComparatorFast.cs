using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Orders sprites by name in natural order: runs of digits compare by their number, so "img2"
/// comes before "img10"; other runs compare by character code.
/// </summary>
public class AlphanumSpriteComparatorFast : IComparer
{
    public int Compare(object x, object y)
    {
        Sprite sx = x as Sprite;
        Sprite sy = y as Sprite;
        if (sx == null || sy == null)
        {
            return (sx == null ? 0 : 1) - (sy == null ? 0 : 1);
        }
        return CompareNames(sx.name, sy.name);
    }

    private static int CompareNames(string a, string b)
    {
        int ia = 0;
        int ib = 0;
        while (ia < a.Length && ib < b.Length)
        {
            string chunkA = NextChunk(a, ref ia);
            string chunkB = NextChunk(b, ref ib);
            int result;
            if (char.IsDigit(chunkA[0]) && char.IsDigit(chunkB[0]))
            {
                result = CompareNumbers(chunkA, chunkB);
            }
            else
            {
                result = string.CompareOrdinal(chunkA, chunkB);
            }
            if (result != 0)
            {
                return result;
            }
        }
        return (a.Length - ia) - (b.Length - ib);
    }

    // The run of digits, or of non-digits, starting at index.
    private static string NextChunk(string s, ref int index)
    {
        int start = index;
        bool digits = char.IsDigit(s[index]);
        while (index < s.Length && char.IsDigit(s[index]) == digits)
        {
            index++;
        }
        return s.Substring(start, index - start);
    }

    // Compares digit strings of any length by value.
    private static int CompareNumbers(string a, string b)
    {
        string ta = a.TrimStart('0');
        string tb = b.TrimStart('0');
        if (ta.Length != tb.Length)
        {
            return ta.Length - tb.Length;
        }
        int result = string.CompareOrdinal(ta, tb);
        if (result != 0)
        {
            return result;
        }
        return a.Length - b.Length;
    }
}
