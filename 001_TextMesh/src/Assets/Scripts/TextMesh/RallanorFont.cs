/*
 * Holds a bitmap font's glyph metrics, per-glyph kerning, page textures and material as a Unity
 * asset, and answers character lookups for text layout. The letter data and metrics are
 * serialized, but the two lookup dictionaries are not, so InitializeDictionary rebuilds them from
 * the letters array; OnEnable and CopyFrom call it. Initialize only stores new data, so
 * InitializeDictionary must run after it before GetLetter, GetKerningInfo or FontSupportText can
 * see the new letters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class RallanorFont : ScriptableObject
{
    /// <summary>
    /// One kerning entry: the character code of the glyph that comes before the owning letter, and
    /// the pen shift to add, scaled by the text size, before the owning letter is placed.
    /// </summary>
    [Serializable]
    public class KerningPair
    {
        public int charID;
        public float amount;
    }

    /// <summary>
    /// One glyph: its rectangle in texture pixels (positionX/Y, width, height), its draw offset
    /// from the pen, its pen advance, and the page whose texture and submesh it uses. Layout
    /// multiplies all of these except the texture rectangle by the current text size.
    /// </summary>
    [Serializable]
    public class Letter
    {
        public int charID;
        public float positionX;
        public float positionY;
        public float offsetX;
        public float offsetY;
        public float width;
        public float height;
        public float advance;
        public int page;

        public KerningPair[] kerning;
    }

    public int TextureWidth
    {
        get { return sourceTextureWidth; }
    }

    public int TextureHeight
    {
        get { return sourceTextureHeight; }
    }

    public int FontSize
    {
        get { return fontSize; }
    }

    public float LineHeight
    {
        get { return lineHeight; }
    }

    public int PageCount
    {
        get { return pageCount; }
    }

    /// <summary>
    /// Unity does not serialize the dictionaries, so they are rebuilt each time the asset is loaded
    /// or enabled.
    /// </summary>
    private void OnEnable()
    {
        InitializeDictionary();
    }

    public void CopyFrom(RallanorFont font)
    {
        fontName = font.fontName;
        // Clone copies only the array, so the Letter objects and their kerning arrays stay shared
        // with the source font.
        letters = (Letter[]) font.letters.Clone();
        material = font.material;
        sourceTextureHeight = font.sourceTextureHeight;
        sourceTextureWidth = font.sourceTextureWidth;
        fontSize = font.fontSize;
        lineHeight = font.lineHeight;
        pageCount = font.pageCount;
        InitializeDictionary();
    }

    public void Initialize(Letter[] letters, int texSizeX, int texSizeY, int fontSize, float lineHeight, int pageCount)
    {
        this.letters = letters;
        sourceTextureWidth = texSizeX;
        sourceTextureHeight = texSizeY;
        this.fontSize = fontSize;
        this.lineHeight = lineHeight;
        this.pageCount = pageCount;
    }

    public void InitializeDictionary()
    {
        if (letters != null)
        {
            // Maps each character to its index in letters. The int-to-char cast keeps the low 16
            // bits, and when two letters share a character the first one wins.
            letterLookup = new Dictionary<char, int>(letters.Length);
            for (int itr = 0; itr < letters.Length; ++itr)
            {
                if (!letterLookup.ContainsKey((char) letters[itr].charID))
                {
                    letterLookup.Add((char) letters[itr].charID, itr);
                }
            }

            // Keyed by the glyph being placed, then by the character before it. Every letter gets
            // an inner dictionary even if it has no kerning, and a repeated pair keeps its first
            // amount.
            kerningInfo = new Dictionary<char, Dictionary<char, float>>();
            for (int itr = 0; itr < letters.Length; ++itr)
            {
                char character = (char) letters[itr].charID;
                if (!kerningInfo.ContainsKey(character))
                {
                    kerningInfo.Add(character, new Dictionary<char, float>());
                }
                
                if (letters[itr].kerning != null)
                {
                    for (int kerningItr = 0; kerningItr < letters[itr].kerning.Length; ++kerningItr)
                    {
                        if (!kerningInfo[character].ContainsKey((char)letters[itr].kerning[kerningItr].charID))
                        {
                            kerningInfo[character].Add((char) letters[itr].kerning[kerningItr].charID, letters[itr].kerning[kerningItr].amount);
                        }
                    }
                }   
            }
        }
    }

    public Letter GetLetter(char character)
    {
        // Returns null for a character the font lacks; layout then skips it without moving the
        // pen.
        if (letterLookup.ContainsKey(character))
        {
            return letters[letterLookup[character]];
        }

        return null;
    }

    /// <summary>
    /// Argument order matters: letter is the glyph being placed and previousLetter is the one
    /// before it. A missing pair yields 0.
    /// </summary>
    public float GetKerningInfo(char letter, char previousLetter)
    {
        float ret = 0f;
        if (kerningInfo.ContainsKey(letter) && kerningInfo[letter].ContainsKey(previousLetter))
        {
            ret = kerningInfo[letter][previousLetter];
        }

        return ret;
    }

    /// <summary>
    /// With richText set, a '&lt;' that has a later '&gt;' skips the whole tag unchecked, but a
    /// '&lt;' with none must exist as a glyph. Tabs, line feeds and carriage returns are exempt,
    /// but spaces must be in the font. Empty text returns true.
    /// </summary>
    public bool FontSupportText(string text, bool richText)
    {
        for (int itr = 0; itr < text.Length; ++itr)
        {
            if (richText && text[itr] == '<')
            {
                int end = text.IndexOf('>', itr + 1);
                if (end != -1)
                {
                    itr = end;
                    continue;
                }
            }
            
            if (text[itr] == '\t' || text[itr] == '\n' || text[itr] == '\r')
            {
                continue;
            }

            if (!letterLookup.ContainsKey(text[itr]))
            {
                return false;
            }
        }

        return true;
    }

    [SerializeField]
    private Letter[] letters;
    [SerializeField]
    private int sourceTextureWidth;
    [SerializeField]
    private int sourceTextureHeight;
    [SerializeField]
    private int fontSize;
    [SerializeField]
    private float lineHeight;

    [SerializeField]
    public string fontName = string.Empty;
    [SerializeField]
    public Material material;
    [SerializeField]
    public Texture2D[] pages;
    [SerializeField]
    private int pageCount;

    /// <summary>
    /// Stays empty until InitializeDictionary runs, so lookups on a freshly created instance find
    /// nothing.
    /// </summary>
    private Dictionary<char, int> letterLookup = new Dictionary<char, int>();
    private Dictionary<char, Dictionary<char, float>> kerningInfo = new Dictionary<char, Dictionary<char, float>>();
}
