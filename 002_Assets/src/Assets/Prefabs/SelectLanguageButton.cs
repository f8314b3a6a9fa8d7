/*
 * Button handler: non-empty event data selects that language, and empty data sets the localization
 * database to null.
 */
using UnityEngine;

public class SelectLanguageButton : MonoBehaviour {

    void SelectLanguage(Button.Event ev)
    {
        if (ev.data.Length > 0)
        {
            LocalizationHelper.SetLanguage(ev.data);
        }
        else
        {
            Localization.SetDB(null);
        }
    }
}
