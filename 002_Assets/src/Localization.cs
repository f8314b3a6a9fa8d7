/*
 * Holds the active string table in static state and looks strings up by id. SetDB installs a
 * table, stamps LastLocalizationChange and raises LanguageLoaded; text caches compare that stamp
 * with their own to know when to look up again. LT returns the stored string, optionally turning
 * literal backslash-n pairs into newlines and filling format arguments. With no table, or no
 * non-empty entry, it returns the id wrapped in braces. LocalizationDatabase parses
 * newline-separated id|text lines into the table.
 */
using System;
using System.Collections.Generic;

public class Localization
{
    private static bool localizationInitialized;
    private static LocalizationDatabase localizationDatabase;

    public static char StringDelimiter = '\n';
    public static char LocalizationDelimiter = '|';
    /// <summary>
    /// Doubled braces are literal, so a missing id "menu_title" comes back as "{menu_title}".
    /// </summary>
    private static string MissingLocalizationFormat = "{{{0}}}";

    public static DateTime LastLocalizationChange { get; internal set; }

    public static bool LocalizationInitialized
    {
        get { return localizationInitialized; }
        internal set { localizationInitialized = value; }
    }

    public static event EventHandler<EventArgs> LanguageLoaded;

    public static string CurrentLanguageCode
    {
        get { return localizationDatabase != null ? localizationDatabase.LanguageCode : null; }
    }

    public static string CurrentLanguageName
    {
        get { return localizationDatabase != null ? localizationDatabase.LanguageName : null; }
    }

    public static void SetDB(LocalizationDatabase database)
    {
        localizationDatabase = database;
        // Passing null leaves LocalizationInitialized as it was but still updates the stamp and
        // fires the event, so cached texts refresh to brace-wrapped ids.
        if (localizationDatabase != null)
            LocalizationInitialized = true;

        LastLocalizationChange = DateTime.Now;

        if (LanguageLoaded != null)
            LanguageLoaded(null, EventArgs.Empty);
    }

    public static string LT(string stringID)
    {
        return LT(stringID, false);
    }

    public static string LT(string stringID, bool isMultiLine)
    {
        if (localizationDatabase != null)
        {
            string localized = string.Empty;
            bool found = localizationDatabase.GetLocalized(stringID, out localized);
            // An entry that exists but is empty is treated as missing.
            if (found && localized.Length > 0)
            {
                if (isMultiLine)
                    return localized.Replace("\\n", "\n");
                return localized;
            }
        }
        return string.Format(MissingLocalizationFormat, stringID);
    }

    public static string LT(string stringID, bool isMultiLine, params object[] args)
    {
        if (localizationDatabase != null)
        {
            string localized = string.Empty;
            bool found = localizationDatabase.GetLocalized(stringID, out localized);
            if (found && localized.Length > 0)
            {
                if (isMultiLine)
                    return string.Format(localized.Replace("\\n", "\n"), args);
                // The translation is used as a format pattern here, so any braces in it must be
                // placeholders or doubled.
                return string.Format(localized, args);
            }
        }
        return string.Format(MissingLocalizationFormat, stringID);
    }

    public class LocalizationDatabase
    {
        private string languageID;
        private string languageName;
        private Dictionary<string, string> localizedStrings = new Dictionary<string, string>();

        public string LanguageCode
        {
            get { return languageID; }
            internal set { languageID = value; }
        }

        public string LanguageName
        {
            get { return languageName; }
            internal set { languageName = value; }
        }

        public void ReplaceId(string oldId, string newId)
        {
            if (oldId == newId)
                return;

            // Renames only when the old id exists and the new one is free; otherwise nothing
            // changes.
            if (localizedStrings.ContainsKey(oldId) && !localizedStrings.ContainsKey(newId))
            {
                localizedStrings.Add(newId, localizedStrings[oldId]);
                localizedStrings.Remove(oldId);
            }
        }

        public bool GetLocalized(string id, out string result)
        {
            // A null id reports not found instead of passing a null key to the dictionary, which
            // would throw.
            if (id == null)
            {
                result = string.Empty;
                return false;
            }
            return localizedStrings.TryGetValue(id, out result);
        }

        public void SetLocalized(string id, string localized)
        {
            if (localizedStrings.ContainsKey(id))
                localizedStrings[id] = localized;
            else
                localizedStrings.Add(id, localized);
        }

        public void LoadLocalizationDefinition(string definition)
        {
            // Each line is split on the pipe. For example, "en|English\nhello|Hello there " sets
            // code "en" and name "English", and adds en→English and hello→"Hello there".
            string[] lines = definition.Split(new char[] { StringDelimiter });
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] parts = line.Split(new char[] { LocalizationDelimiter });
                // Lines without a pipe are skipped, and text after a second pipe is dropped.
                if (parts.Length > 1)
                {
                    // The first line is both the header and an ordinary entry, which lets ToString
                    // and DebugLogContent look up the language name by its code.
                    if (i == 0)
                    {
                        LanguageCode = parts[0];
                        LanguageName = parts[1];
                    }

                    if (!localizedStrings.ContainsKey(parts[0]))
                        localizedStrings.Add(parts[0], parts[1].Trim());
                    else
                        UnityEngine.Debug.LogWarning(string.Format("[{0}]: Duplicate localization entry: '{1}' ... Ignoring.", languageID, parts[0]));
                }
            }
        }

        public void DebugLogContent()
        {
            string localized = string.Empty;
            string name = LanguageCode;
            if (GetLocalized(languageID, out localized))
                name = localized;

            UnityEngine.Debug.Log(string.Format("{0} contains {1} localized strings.", name, localizedStrings.Values.Count));
            foreach (KeyValuePair<string, string> entry in localizedStrings)
                UnityEngine.Debug.Log(string.Format("{0}::{1}", entry.Key, entry.Value));
        }

        public override string ToString()
        {
            string name = "unknown language";
            // Looks the code up as a key, which the header line maps to the language name; if it
            // is absent, the code itself is returned.
            if (!GetLocalized(LanguageCode, out name))
                name = LanguageCode;
            return name;
        }
    }
}
