/*
 * Chooses and loads the language table. The saved choice, or else the system language, picks a
 * code. SetLanguage then loads the matching text resource into a new database, installs it in
 * Localization and saves the code in PlayerPrefs for the next run. A failed load clears the
 * installed table.
 */
using UnityEngine;

public static class LocalizationHelper
{
    private const string LanguagePrefKey = "SetLang";
    public const string DefaultLanguageCode = "en";

    private static string currentLanguageCode = "en";

    public static string CurrentLanguage
    {
        get { return currentLanguageCode; }
    }

    public static string GetDefaultLanguage()
    {
        if (PlayerPrefs.HasKey(LanguagePrefKey))
            return PlayerPrefs.GetString(LanguagePrefKey).ToLower();

        string languageCode = LocationHelper.GetLanguageCode(Application.systemLanguage);
        if (languageCode == null)
            languageCode = DefaultLanguageCode;
        return languageCode;
    }

    public static bool SetLanguage(string languageCode)
    {
        if (languageCode == null || languageCode.Length == 0)
            languageCode = DefaultLanguageCode;

        languageCode = languageCode.ToLower();

        // Codes are lowercased first, so "DE" loads "Localization/localization-de".
        TextAsset asset = Resources.Load(string.Format("Localization/localization-{0}", languageCode)) as TextAsset;
        if (asset != null)
        {
            Localization.LocalizationDatabase database = new Localization.LocalizationDatabase();
            database.LoadLocalizationDefinition(asset.text);
            Localization.SetDB(database);
            // The text is already parsed into the database, so the asset can be unloaded.
            Resources.UnloadAsset(asset);
            currentLanguageCode = languageCode;
            PlayerPrefs.SetString(LanguagePrefKey, languageCode);
            return true;
        }

        // On failure currentLanguageCode keeps its old value while the table is cleared, so LT
        // returns brace-wrapped ids until a later load succeeds.
        Localization.SetDB(null);
        Debug.LogWarning(string.Format("Unable to set localization to language code [{0}]: localization file not found!", languageCode));
        return false;
    }

    public static bool MakeSureLanguageIsLoaded()
    {
        if (Localization.CurrentLanguageCode == null)
            return SetLanguage(null);
        return true;
    }
}
