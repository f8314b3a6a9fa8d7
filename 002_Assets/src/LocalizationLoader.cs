/*
 * On the first Awake of any instance in the run, loads the saved or system language, falling back
 * to "en"; later instances do nothing.
 */
using UnityEngine;

public class LocalizationLoader : MonoBehaviour
{
    public bool dontLoadLanguageDB;
    public TextAsset[] languageFiles;

    private static bool alreadyLoaded = false;

    private void Awake()
    {
        if (alreadyLoaded)
            return;

        // Set before the opt-out check, so a first loader with dontLoadLanguageDB stops every
        // later one from loading.
        alreadyLoaded = true;

        if (dontLoadLanguageDB)
            return;

        string languageCode = LocalizationHelper.GetDefaultLanguage();
        if (!LocalizationHelper.SetLanguage(languageCode))
            LocalizationHelper.SetLanguage("en");
    }
}
