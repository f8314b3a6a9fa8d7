/*
 * Caches the translation of one id and looks it up again on read whenever Localization has changed
 * since the last lookup.
 */
using System;

public class LocalizedText
{
    private DateTime lastTextUpdate = DateTime.MinValue;
    private string localizedCache = string.Empty;

    public LocalizedText(string sourceText)
    {
        SourceText = sourceText;
        localizedCache = Localization.LT(SourceText);
    }

    public string SourceText { get; set; }

    public string Text
    {
        get
        {
            string text = localizedCache;
            if (DateTime.Compare(Localization.LastLocalizationChange, lastTextUpdate) > 0)
            {
                text = localizedCache = Localization.LT(SourceText);
                // The stamp only advances once a table has been loaded, so until then every read
                // looks the id up again.
                if (Localization.LocalizationInitialized)
                    lastTextUpdate = DateTime.Now;
            }
            return text;
        }
    }

    public void ForceRefetchCache()
    {
        localizedCache = Localization.LT(SourceText);
        lastTextUpdate = DateTime.Now;
    }
}
