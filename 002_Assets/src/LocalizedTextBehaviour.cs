/*
 * Base component that translates sourceText and hands the result to a subclass through
 * LocalizedTextUpdate. This happens on Start, whenever SourceText is set, and in any frame where
 * Localization has changed since its last lookup.
 */
using System;
using UnityEngine;

public abstract class LocalizedTextBehaviour : MonoBehaviour
{
    [SerializeField]
    private string sourceText;

    public bool IsMultiLine;

    private DateTime lastTextUpdate = DateTime.MinValue;

    protected abstract void LocalizedTextUpdate(string newText);

    public string SourceText
    {
        get { return sourceText; }
        set
        {
            sourceText = value;
            UpdateLocalizedText();
        }
    }

    public string LocalizedText { get; private set; }

    protected void Start()
    {
        // Skips the lookup if setting SourceText before Start has already done one.
        if (lastTextUpdate == DateTime.MinValue)
            UpdateLocalizedText();
    }

    protected void Update()
    {
        if (DateTime.Compare(Localization.LastLocalizationChange, lastTextUpdate) > 0)
            UpdateLocalizedText();
    }

    private void UpdateLocalizedText()
    {
        string text = Localization.LT(sourceText, IsMultiLine);
        LocalizedText = text;
        // Until a table is loaded the stamp stays at its minimum, so Update keeps retranslating
        // once the change stamp moves.
        if (Localization.LocalizationInitialized)
            lastTextUpdate = DateTime.Now;
        LocalizedTextUpdate(LocalizedText);
    }
}
