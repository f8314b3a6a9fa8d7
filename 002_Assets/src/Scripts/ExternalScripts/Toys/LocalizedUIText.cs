/*
 * Shows localized strings on the UI Text component of the same object and offers measurement
 * helpers for that text. The helpers share one TextGenerationSettings instance refreshed from the
 * Text's font, style and line spacing, plus two TextGenerator instances, all created in Awake,
 * which must run before any helper. AutoWrapText uses the width measurement to break lines at
 * whitespace so each fits a maximum width.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Localization/Localized UI Text")]
class LocalizedUIText: LocalizedTextBehaviour
{
    protected Text uiText;
    
    private TextGenerationSettings textMeasurementSettings;
    private TextGenerator lineHeightMeasureGenerator;
    private TextGenerator textExtentsMeasureGenerator;
    protected TextAnchor alignmentBeforeRtl = TextAnchor.LowerLeft;

    char[] NewLineSeparators = new char[] { '\n' };
    static string LineHeightMeasurementString = "Line Height Measurement";

    protected void Awake() {
        uiText = GetComponent<Text>();
        
        textMeasurementSettings = new TextGenerationSettings();
        lineHeightMeasureGenerator = new TextGenerator();
        textExtentsMeasureGenerator = new TextGenerator();
    }

    protected override void LocalizedTextUpdate(string newText) {
        if (uiText != null && uiText.text != newText) {    //Only update with new text if we really need to, to avoid performance issues.
            uiText.text = newText;
        }
    }

    /// <summary>
    /// Mutates and returns the same shared object on every call, so a later call with another font
    /// size changes what earlier callers hold. Overflow on both axes stops the generator from
    /// wrapping or clipping, so extents reflect unwrapped text.
    /// </summary>
    private TextGenerationSettings GetSettingsForMeasurement(int fontSize) {
        textMeasurementSettings.font = uiText.font;
        textMeasurementSettings.fontSize = fontSize;
        textMeasurementSettings.fontStyle = uiText.fontStyle;
        textMeasurementSettings.lineSpacing = uiText.lineSpacing;
        textMeasurementSettings.verticalOverflow = VerticalWrapMode.Overflow;
        textMeasurementSettings.horizontalOverflow = HorizontalWrapMode.Overflow;
        textMeasurementSettings.updateBounds = true;
        return textMeasurementSettings;
    }

    private float GetLineHeight(int fontSize) {
        float result = 0;

        TextGenerationSettings settingsForMeasurement = GetSettingsForMeasurement(fontSize);
        lineHeightMeasureGenerator.Populate(LineHeightMeasurementString, settingsForMeasurement);
        UILineInfo[] linesArray = lineHeightMeasureGenerator.GetLinesArray();
        if (linesArray != null && linesArray.Length > 0) {
            result = linesArray[0].height;
        }
        else {
            // Fallback when the generator yields no lines: font size 20 with line spacing 1.5
            // gives 30.
            result = fontSize * uiText.lineSpacing;
        }
        return result;
    }

    private float MeasureLineWidth(string line, int fontSize, TextGenerationSettings generatorSettings) {
        float result = 0;
        textExtentsMeasureGenerator.Populate(line, generatorSettings);
        result = textExtentsMeasureGenerator.rectExtents.width;
        return result;
    }

    private float GetCharacterWidth(char character, int fontSize) {
        float result = 0;
        CharacterInfo info;
        // Control characters and glyphs the font can't provide count as zero width.
        if (!char.IsControl(character) && uiText.font.GetCharacterInfo(character, out info, fontSize, uiText.fontStyle)) {
            result = info.advance;
        }
        return result;
    }

    private bool IsLineEnding(char character) {
        return character == '\n';
    }

    private string AutoWrapText(string text, int fontSize, float maxWidth) {

        // Puts the glyphs for this text and size into the font texture before any measuring.
        uiText.font.RequestCharactersInTexture(text, fontSize, uiText.fontStyle);

        List<string> lines = new List<string>(text.Split(NewLineSeparators, System.StringSplitOptions.None));
        for (int i = 0; i < lines.Count; i++) {
            var line = lines[i];
            int lineLength = line.Length;
            // Strips a trailing carriage return so CRLF text splits into the same lines as LF
            // text.
            if (lineLength > 0 && line[lineLength - 1] == '\r') {
                lines[i] = line.Remove(lineLength - 1);
            }
        }

        TextGenerationSettings settingsForMeasurement = GetSettingsForMeasurement(fontSize);

        StringBuilder resultSB = new StringBuilder(text.Length);

        for (int i = 0; i < lines.Count; i++) {
            string line = lines[i];
            int indexToMoveTo = 0;
            bool cantCut = false;
            // Cuts the line at its rightmost whitespace until it fits or no whitespace remains
            // after index 0; a single word wider than maxWidth stays whole.
            while (line.Length > 1 && MeasureLineWidth(line, fontSize, settingsForMeasurement) > maxWidth && !cantCut) {
                for (int n = line.Length - 1; n > 0; n--) {
                    if (char.IsWhiteSpace(line[n])) {
                        line = line.Substring(0, n);
                        indexToMoveTo = n;
                        break;
                    }
                    else {
                        if (n == 1) {
                            cantCut = true;
                        }
                    }
                }
            }

            // The fitted head is emitted, and the remainder, starting with the whitespace it was
            // split at, becomes the next line so this loop wraps it in turn. With "aa bb cc" and
            // room for "aa bb", this emits "aa bb" and queues " cc".
            if (indexToMoveTo != 0) {
                var lineBefore = line.Substring(0, indexToMoveTo);
                resultSB.Append(lineBefore);
                resultSB.Append('\n');
                var lineAfter = lines[i].Substring(indexToMoveTo, lines[i].Length - indexToMoveTo);
                lines.Insert(i+1, lineAfter);
            }
            else {
                resultSB.Append(line);
                // Every line, including the last, ends with a newline in the result.
                resultSB.Append('\n');
            }
        }

        return resultSB.ToString();
    }

    /// <summary>
    /// Measures the text as given, with no wrapping, and returns its extents as width and height.
    /// </summary>
    private Vector2 MeasureAutoWrapText(string text, int fontSize) {
        var textGenerationSettings = GetSettingsForMeasurement(fontSize);
        textExtentsMeasureGenerator.Populate(text, textGenerationSettings);
        float width = textExtentsMeasureGenerator.rectExtents.width;
        float height = textExtentsMeasureGenerator.rectExtents.height;
        return new Vector2(width, height);
    }
}
