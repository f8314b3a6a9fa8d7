/*
 * Picks the first font, in list order, that can draw a text. If none covers every character it
 * logs a warning and falls back to the first font, returning null only when the list is empty.
 */
using UnityEngine;

public class RallanorFontManager : ScriptableObject
{
    public RallanorFont GetFontForText(string text, bool richText)
    {
        // Line feeds are removed and the ends trimmed, so only interior spaces, tabs and carriage
        // returns reach FontSupportText, which exempts the latter two.
        string copyString = new string(text.ToCharArray());
        copyString = copyString.Replace("\n", string.Empty);
        copyString = copyString.Trim('\n', '\t', '\r', ' ');
        
        if (availableFonts.Length == 0)
        {
            return null;
        }

        for (int itr = 0; itr < availableFonts.Length; ++itr)
        {
            if (availableFonts[itr].FontSupportText(copyString, richText))
            {
                return availableFonts[itr];
            }
        }

        Debug.LogWarning("Unable to find font with all characters in text [" + text + "]");

        if (availableFonts.Length > 0)
        {
            return availableFonts[0];
        }

        return null;
    }

    [SerializeField] 
    public RallanorFont[] availableFonts;
}
