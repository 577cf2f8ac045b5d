using UnityEngine.UI;

/// <summary>
/// Reads and selects a Dropdown's option by its text.
/// </summary>
public static class DropdownHelper
{
    public static string GetCurrentString(Dropdown d)
    {
        return d.options[d.value].text;
    }

    /// <summary>
    /// Selects the first option whose text is text and returns true; returns false and leaves the
    /// value alone when there is none.
    /// </summary>
    public static bool SetDropdown(Dropdown d, string text)
    {
        for (int i = 0; i < d.options.Count; i++)
        {
            if (d.options[i].text == text)
            {
                d.value = i;
                return true;
            }
        }
        return false;
    }
}
