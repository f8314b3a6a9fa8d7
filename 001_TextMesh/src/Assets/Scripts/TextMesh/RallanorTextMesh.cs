/*
 * Renders text as a mesh of quads that sample a RallanorFont's distance-field page textures, with
 * one submesh and one material copy per page. Start and RegenerateMesh may switch fonts through
 * fontLookup when the current font lacks characters, and UpdateFont then replaces the renderer's
 * materials. RegenerateMesh lays out glyphs in font pixel units with kerning, tabs, wrapping and
 * optional color and size tags tracked by a RichTextState. It then divides by the font size,
 * anchors and fits the result, and swaps it into the MeshFilter. Update copies the outline,
 * smoothing and glow settings into the materials every frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public partial class RallanorTextMesh : MonoBehaviour 
{
    /// <summary>
    /// The z coordinate of every vertex; the final scaling leaves z alone.
    /// </summary>
    public float zOffset;
    /// <summary>
    /// Starting multiplier for glyph metrics; a size tag replaces it until its closing tag. At 0 or
    /// below, the textMaxWidth fit is not applied to the vertices.
    /// </summary>
    public float fontSize;
    /// <summary>
    /// Wrap width in output units, after dividing by the font's FontSize. Zero or less turns
    /// wrapping off, and a line only breaks at a space once the pen has reached this width.
    /// </summary>
    public float wordWrapWidth;
    /// <summary>
    /// When positive and the finished text is wider, the whole mesh is scaled down evenly to this
    /// width.
    /// </summary>
    public float textMaxWidth;
    public TextAnchor anchor;
    public bool masked;

    /// <summary>
    /// Forces the font lookup on every Start and RegenerateMesh, even when the current font covers
    /// the text.
    /// </summary>
    public bool reevaluateFont;
    public bool richText;

    public RallanorFont font;
    public RallanorFontManager fontLookup;

    public bool outline;
    /// <summary>
    /// Outline start and band width, measured down from 0.5 in distance-field value; Update turns
    /// them into shader thresholds, as it does for the smoothing and glow pairs below.
    /// </summary>
    public float outlineBegin;
    public float outlineDistance;

    public bool smoothing;
    public float smoothBegin;
    public float smoothDistance;

    public bool glowing;
    public float glowBegin;
    public float glowDistance;

    private Mesh generatedMesh;
    private MeshFilter meshFilter;
    /// <summary>
    /// The material copies this component made for the renderer. Only renderer materials found in
    /// this array are destroyed when the font changes or is cleared.
    /// </summary>
    private Material[] textMaterials;
    
    public string text = string.Empty;
    /// <summary>
    /// Tab stop spacing, in quarters of the current scaled font size.
    /// </summary>
    public float tabSize = 4f;
    /// <summary>
    /// Added to the font's LineHeight before the sum is multiplied by the text size.
    /// </summary>
    public float lineHeightModifier = 1f;

    public Color textColor = Color.white;

    public Color outlineColor = Color.black;

    public Vector2 glowOffset = Vector2.zero;
    public Color glowColor = Color.white;

    void Start()
    {
        meshFilter = GetComponent<MeshFilter> ();
        bool modified = false;
        
        if (fontLookup != null)
        {
            // Looks for a font when none is set, when forced, or when the current font lacks a
            // character. modified then forces a rebuild below.
            if (font == null || reevaluateFont || !font.FontSupportText(text, richText))
            {
                RallanorFont suggestedFont = fontLookup.GetFontForText(text, richText);
                if (suggestedFont != null)
                {
                    UpdateFont(suggestedFont);
                    modified = true;
                }
            }
        }

        Material[] materials = null;
        // If the renderer already has materials, each one is copied and the copies in page slots
        // get that page's texture. Only without renderer materials are fresh per-page copies made
        // from font.material.
        if (font != null && GetComponent<Renderer>().sharedMaterials.Length != 0)
        {
            materials = new Material[GetComponent<Renderer>().sharedMaterials.Length];
            for (int itr = 0; itr < GetComponent<Renderer>().sharedMaterials.Length; ++itr)
            {
                if (GetComponent<Renderer>().sharedMaterials[itr] != null)
                {
                    materials[itr] = new Material(GetComponent<Renderer>().sharedMaterials[itr]); 
                    if (itr < font.PageCount)
                    {
                        materials[itr].SetTexture("_DistanceFieldTex", font.pages[itr]);
                    }
                }
            }        
        }
        else if (font != null && font.material != null)
        {
            materials = new Material[font.PageCount];
            for (int itr = 0; itr < font.PageCount; ++itr)
            {
                materials[itr] =  new Material(font.material);
                materials[itr].name = string.Format("{0}(Page_{1})", font.material.name, itr);
                materials[itr].SetTexture("_DistanceFieldTex", font.pages[itr]);
            }
        }

        // Fills null slots with copies of font.material, so every submesh ends up with a material.
        if (materials != null && materials.Length > 0)
        {
            for (int itr = 0; itr < materials.Length; ++itr)
            {
                if (materials[itr] == null)
                {
                    materials[itr] = new Material(font.material);
                    materials[itr].name = string.Format("{0}(Page_{1})", font.material.name, itr);
                    if (itr < font.PageCount)
                    {
                        materials[itr].SetTexture("_DistanceFieldTex", font.pages[itr]);
                    }
                }
            }

            // Remembering the array as textMaterials marks these materials as owned, so UpdateFont
            // and Update may destroy them later.
            GetComponent<Renderer>().sharedMaterials = materials;
            textMaterials = materials;
        }

        if (meshFilter != null)
        {
            // Rebuilds when the font changed or no mesh has been generated yet.
            if (modified || generatedMesh == null)
            {
                meshFilter.sharedMesh = null;
                if (text != null)
                {
                    RegenerateMesh();
                }
            }
        }
    }

    public void RegenerateMesh ()
    {
        // Fetched here as well because RegenerateMesh can be called before Start.
        if (meshFilter == null)
        {
            meshFilter = GetComponent<MeshFilter>();
        }

        if (generatedMesh != null)
        {
            DestroyImmediate(generatedMesh);
        }

        if (fontLookup != null)
        {
            if (font == null || reevaluateFont || !font.FontSupportText(text, richText))
            {
                RallanorFont suggestedFont = fontLookup.GetFontForText(text, richText);
                if (suggestedFont != null)
                {
                    UpdateFont(suggestedFont);
                }
            }
        }

        if (font == null)
        {
            return;
        }
        
        generatedMesh = new Mesh ();
        generatedMesh.name = text;
        // One submesh per font page; each quad's indices go to the list for its letter's page.
        generatedMesh.subMeshCount = font.PageCount;

        List<Vector3> verts = new List<Vector3> (text.Length * 4);
        List<Vector2> uv0s = new List<Vector2> (text.Length * 4);
        List<Color32> colors = new List<Color32>(text.Length * 4);
        List<int>[] idxList = new List<int>[font.PageCount];

        for (int itr = 0; itr < idxList.Length; ++itr)
        {
            idxList[itr] = new List<int>();
        }

        // Layout runs in font pixel units; normalizedScale divides them out at the end. With
        // FontSize 32 and size 1, an advance of 16 moves the pen 0.5 output units.
        int vertexCount = font.FontSize;
        float normalizedScale = 1.0f / vertexCount;

        float textureScaleX = 1.0f / font.TextureWidth;
        float textureScaleY = 1.0f / font.TextureHeight;

        // Set by a line break and cleared by the next character drawn or skipped, so the first
        // glyph of a line gets no kerning against the break character.
        bool needNewLine = false;
        int vertexOffset = 0;
        Vector3 renderPointer = Vector3.zero;
        // The x offset of the first glyph, set only when the text's first character is a glyph.
        // The anchoring step uses it, normalized.
        float minOffsetX = 0f;
        float lineHeight = font.LineHeight + lineHeightModifier;
        float finalHeight = 0f;
        // The tag state starts at fontSize with white vertex color at zero alpha, and it carries
        // across lines for the whole text.
        RichTextState richTextState = new RichTextState(fontSize, new Color32(255, 255, 255, 0));
        // The largest size used on the current line, so the line advance fits its biggest glyph; a
        // line with no glyphs uses the current size.
        float maxSizeInEntireLine = 0f;

        for (int textIndex = 0; textIndex < text.Length; textIndex += 1)
        {
            // Wrapping consumes the space that triggered it as the break, so that space is never
            // drawn.
            bool overflowW = wordWrapWidth > 0f && ( renderPointer.x * normalizedScale >= wordWrapWidth && text[textIndex] == ' ' );
            // Each '\n' and each '\r' breaks a line on its own, so a "\r\n" pair moves down two
            // lines.
            bool newLine = text [textIndex] == '\n' || text [textIndex] == '\r';
            if (newLine || overflowW)
            {
                // For example, LineHeight 40, a modifier of 1 and a largest size of 1.5 move the
                // pen down 61.5 units.
                float baseHeight = maxSizeInEntireLine > 0f ? lineHeight * maxSizeInEntireLine : lineHeight * richTextState.size;
                renderPointer.y -= baseHeight;
                renderPointer.x = 0;
                finalHeight += baseHeight;

                maxSizeInEntireLine = 0;
                
                needNewLine = true;
            }
            else if (text[textIndex] == '\t')
            {
                // The pen jumps to the next multiple of the stop width, strictly to the right.
                // With tabSize 4, FontSize 32 and size 1 the stop is 32, so x 40 becomes 64 and x
                // 64 becomes 96.
                float tabCount = tabSize * (vertexCount * richTextState.size * 0.25f);
                float modX = Mathf.FloorToInt(renderPointer.x / tabCount) + 1;
                renderPointer.x = modX * tabCount;
            }
            else
            {
                // A tag that parses is skipped whole; one that does not leaves '<' to be drawn as
                // an ordinary glyph.
                if (richText && text[textIndex] == '<' && ParseRichText(richTextState, text, ref textIndex))
                {
                    continue;
                }

                RallanorFont.Letter letter = font.GetLetter(text[textIndex]);

                // A missing glyph takes no space, and the next glyph is still kerned against it.
                if (letter == null)
                {
                    needNewLine = false;
                    continue;
                }

                float letterSize = richTextState.size;
                if (letterSize > maxSizeInEntireLine)
                {
                    maxSizeInEntireLine = letterSize; 
                }

                // Kerning looks at the previous character in the string, which after a tag is its
                // closing '>'.
                if (textIndex > 0 && !needNewLine)
                {
                    int prevIdx = (textIndex - 1);
                    char previousLetter = text[prevIdx];
                    float kerningInfo = font.GetKerningInfo(text[textIndex], previousLetter);
                    renderPointer.x += kerningInfo * letterSize;
                }

                if (textIndex == 0)
                {
                    minOffsetX = letter.offsetX * letterSize;
                }

                Rect fontRect = new Rect (letter.positionX, letter.positionY, letter.width, letter.height);
                // The font measures y downward, so the quad runs from pen.y - offsetY*size at the
                // top to pen.y - (offsetY+height)*size at the bottom.
                Rect meshRect = new Rect (renderPointer.x + letter.offsetX * letterSize, renderPointer.y - (letter.height + letter.offsetY) * letterSize, letter.width * letterSize, letter.height * letterSize);
                
                // Empty glyphs and the space character (code 32) emit no quad but still advance
                // the pen below.
                if (meshRect.width > 0f && meshRect.height > 0f && letter.charID != (char)32)
                {
                    // Vertices go in the order bottom-left, top-left, bottom-right, top-right, and
                    // the UVs below follow the same order. Texture y is flipped with 1 - y because
                    // the font's rectangles count from the top.
                    var v00 = new Vector3 (meshRect.xMin, meshRect.yMin, zOffset);
                    var v01 = new Vector3 (meshRect.xMin, meshRect.yMax, zOffset);
                    var v11 = new Vector3 (meshRect.xMax, meshRect.yMin, zOffset);
                    var v10 = new Vector3 (meshRect.xMax, meshRect.yMax, zOffset);
                    
                    var uv00 = new Vector2 (fontRect.xMin * textureScaleX, 1.0f - (fontRect.yMax * textureScaleY));
                    var uv01 = new Vector2 (fontRect.xMin * textureScaleX, 1.0f - (fontRect.yMin * textureScaleY));
                    var uv10 = new Vector2 (fontRect.xMax * textureScaleX, 1.0f - (fontRect.yMax * textureScaleY));
                    var uv11 = new Vector2 (fontRect.xMax * textureScaleX, 1.0f - (fontRect.yMin * textureScaleY));

                    verts.Add (v00);
                    verts.Add (v01);
                    verts.Add (v11);
                    verts.Add (v10);

                    uv0s.Add (uv00);
                    uv0s.Add (uv01);
                    uv0s.Add (uv10);
                    uv0s.Add (uv11);

                    colors.Add(richTextState.color);
                    colors.Add(richTextState.color);
                    colors.Add(richTextState.color);
                    colors.Add(richTextState.color);

                    // Only the four vertex indices are stored here; the index loop at the end
                    // turns each group into two triangles.
                    idxList[letter.page].Add (vertexOffset);
                    idxList[letter.page].Add (vertexOffset + 1);
                    idxList[letter.page].Add (vertexOffset + 2);
                    idxList[letter.page].Add (vertexOffset + 3);    

                    vertexOffset += 4;
                }

                renderPointer.x += letter.advance * letterSize;
                needNewLine = false;
            }
        }

        float lastLineHeight = maxSizeInEntireLine > 0f ? lineHeight * maxSizeInEntireLine : lineHeight * richTextState.size;
        finalHeight += lastLineHeight;

        verts.TrimExcess ();
        uv0s.TrimExcess ();
        colors.TrimExcess();
        
        // With no quads these keep their extreme values. The shift and scale steps then have no
        // vertices to touch, and the width test below fails.
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minY = float.MaxValue;
        float maxY = float.MinValue;

        minOffsetX *= normalizedScale;
        finalHeight *= normalizedScale;

        for (int itr = 0; itr < verts.Count; itr++)
        {
            // Scales x and y into output units, leaving z as zOffset.
            verts[itr] = Vector3.Scale(verts[itr], new Vector3(normalizedScale, normalizedScale, 1f));

            if (verts[itr].x < minX)
            {
                minX = verts[itr].x;
            }
            if (verts[itr].x > maxX)
            {
                maxX = verts[itr].x;
            }

            if (verts[itr].y < minY)
            {
                minY = verts[itr].y;
            }
            if (verts[itr].y > maxY)
            {
                maxY = verts[itr].y;    
            }
        }

        // Despite its name, centerOffset is the width and height of the glyph box, and
        // computedCenter is its midpoint.
        Vector3 centerOffset = new Vector3(maxX - minX, maxY - minY, 0f);        
        Vector3 computedCenter = new Vector3(maxX - centerOffset.x * 0.5f, maxY - centerOffset.y * 0.5f, 0f);
        Bounds textMeshBounds = new Bounds(computedCenter, centerOffset);
        
        Vector3 positionShift = new Vector3(0f, 0f, 0f);

        // Left anchors keep x as laid out, center anchors shift left by half the width plus
        // minOffsetX, and right anchors by the full width plus twice minOffsetX. Upper anchors
        // move the glyph top to y = -minOffsetX and lower anchors move the glyph bottom to y =
        // +minOffsetX. Middle anchors shift up by half the summed line heights, not by the glyph
        // box.
        switch (anchor)
        {
            case TextAnchor.LowerCenter: 
                positionShift.x = - textMeshBounds.extents.x - minOffsetX; 
                positionShift.y = - textMeshBounds.center.y + textMeshBounds.extents.y + minOffsetX;    
                break;

            case TextAnchor.LowerLeft:   
                positionShift.x = 0f; 
                positionShift.y = - textMeshBounds.center.y + textMeshBounds.extents.y + minOffsetX;    
                break;

            case TextAnchor.LowerRight:  
                positionShift.x = - textMeshBounds.size.x - (minOffsetX * 2f); 
                positionShift.y = - textMeshBounds.center.y + textMeshBounds.extents.y + minOffsetX;    
                break;

            case TextAnchor.MiddleCenter:
                positionShift.x = - textMeshBounds.extents.x - minOffsetX;     
                positionShift.y = finalHeight * 0.5f;     
                break;

            case TextAnchor.MiddleLeft:  
                positionShift.x = 0f;                                    
                positionShift.y = finalHeight * 0.5f;                     
                break;

            case TextAnchor.MiddleRight: 
                positionShift.x = - textMeshBounds.size.x - (minOffsetX * 2f); 
                positionShift.y = finalHeight * 0.5f;                     
                break;

            case TextAnchor.UpperCenter: 
                positionShift.x = - textMeshBounds.extents.x - minOffsetX; 
                positionShift.y = - textMeshBounds.center.y - textMeshBounds.extents.y - minOffsetX;    
                break;

            case TextAnchor.UpperLeft:   
                positionShift.x = 0f;                                      
                positionShift.y = - textMeshBounds.center.y - textMeshBounds.extents.y - minOffsetX;     
                break;

            case TextAnchor.UpperRight:  
                positionShift.x = - textMeshBounds.size.x - (minOffsetX * 2f);
                positionShift.y = - textMeshBounds.center.y - textMeshBounds.extents.y - minOffsetX;     
                break;
        }

        float scaleValue = 1f;
        // The comparison uses the glyph box in output units; a width of 5 with textMaxWidth 4
        // gives a scale of 0.8.
        if (textMaxWidth > 0f && centerOffset.x > textMaxWidth)
        {
            float downScale = textMaxWidth / centerOffset.x;
            scaleValue = downScale;
        }

        Vector3 scaleChanger = new Vector3(scaleValue, scaleValue, 1f); 

        for (int itr = 0; itr < verts.Count; itr++)
        {
            if (fontSize > 0f)
            {
                verts[itr] = Vector3.Scale(verts[itr], scaleChanger);
            }

            // The anchor shift is multiplied by the same scale, so the anchor point stays in place
            // after shrinking.
            verts[itr] += positionShift * scaleValue; 
        }

        // Vertices are assigned before SetIndices, which requires every index to refer to an
        // existing vertex.
        generatedMesh.vertices = verts.ToArray ();
        generatedMesh.uv = uv0s.ToArray ();
        generatedMesh.colors32 = colors.ToArray ();

        for (int pageItr = 0; pageItr < font.PageCount; ++pageItr)
        {
            // Each group of four stored indices becomes six triangle indices.
            int letCount = idxList[pageItr].Count / 4;
            int finalIndicesCount = letCount * 6;

            int[] letterIdx = new int[finalIndicesCount];
            
            int startIdx = 0;
            int finalIdx = 0;

            for (int q = 0; q < letCount; ++q)
            {
                // The local names do not match the vertex order: slots 0 to 3 are bottom-left,
                // top-left, bottom-right and top-right. The triangles (top-left, bottom-right,
                // bottom-left) and (bottom-right, top-left, top-right) split the quad along one
                // diagonal, both wound clockwise in the x-y plane, which Unity treats as
                // front-facing.
                int bl = idxList[pageItr][startIdx];
                int tl = idxList[pageItr][startIdx + 1];
                int tr = idxList[pageItr][startIdx + 2];
                int br = idxList[pageItr][startIdx + 3];

                letterIdx[finalIdx]     = tl;
                letterIdx[finalIdx + 1] = tr;
                letterIdx[finalIdx + 2] = bl;
                letterIdx[finalIdx + 3] = tr;
                letterIdx[finalIdx + 4] = tl;
                letterIdx[finalIdx + 5] = br;

                finalIdx += 6;
                startIdx += 4;
            }

            generatedMesh.SetIndices (letterIdx, MeshTopology.Triangles, pageItr);
        }

        // Whatever mesh the filter held is destroyed after the new one is in place. A mesh already
        // destroyed above compares equal to null under Unity's overloaded operators, so it is not
        // destroyed twice.
        Mesh old = null;
        if (meshFilter.sharedMesh != null)
        {
            old = meshFilter.sharedMesh;
        }
        meshFilter.sharedMesh = generatedMesh;

        // Bounds are recomputed after the final vertices are set, so culling matches the shifted
        // and scaled text.
        generatedMesh.RecalculateBounds ();
        generatedMesh.RecalculateNormals ();

        if (old != null)
        {
            DestroyImmediate(old);
        }
    }

    /// <summary>
    /// Accepts "&lt;key=value&gt;" for color and size and "&lt;/key&gt;" to restore the previous
    /// value. On failure it returns false with index unchanged. On success index points at '&gt;',
    /// so the caller's loop step moves past the tag.
    /// </summary>
    private bool ParseRichText(RichTextState richTextState, string text, ref int index)
    {
        if (text[index] != '<')
        {
            return false;
        }

        int start = index + 1;
        int end = text.IndexOf('>', index + 1);

        // Rejects a '<' with no later '>' and an empty "<>".
        if (end == -1 || end == start)
        {
            return false;
        }

        bool pop = (text[start] == '/');
        if (!pop)
        {
            // Looks for '=' only inside the tag; a tag with no '=', or one that starts with '=',
            // is rejected.
            int separator = text.IndexOf('=', start, end - start);
            if (separator == -1 || separator == start)
            {
                return false;
            }

            // Keys are matched exactly: no case folding and no trimming, so "<color = red>" is
            // rejected.
            string key = text.Substring(start, separator - start);
            string value = text.Substring(separator + 1, end - separator - 1);

            if (key == "color")
            {
                Color32 parsedColor;

                if (value == "black")
                {
                    parsedColor = new Color32(0, 0, 0, 255);
                }
                else if (value == "white")
                {
                    parsedColor = new Color32(255, 255, 255, 255);
                }
                else if (value == "red")
                {
                    parsedColor = new Color32(255, 0, 0, 255);
                }
                else if (value == "green")
                {
                    parsedColor = new Color32(0, 255, 0, 255);
                }
                else if (value == "blue")
                {
                    parsedColor = new Color32(0, 0, 255, 255);
                }
                else if (!TryParseColor(value, out parsedColor))
                {
                    return false;
                }

                richTextState.PushColor(parsedColor);

                index = end;
                return true;
            }
            else if (key == "size")
            {
                float parsedSize;
                // The invariant culture makes "1.5" parse the same in every locale. The value
                // replaces the current size rather than multiplying it.
                if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedSize))
                {
                    return false;
                }

                richTextState.PushSize(parsedSize);
                index = end;
                return true;
            }
        }
        else
        {
            // The key is everything after the '/', so "</size>" pops the size but "</size=2>" is
            // rejected.
            string key = text.Substring(start + 1, end - start - 1);
            if (key == "color")
            {
                richTextState.PopColor();
                index = end;
                return true;
            }
            else if (key == "size")
            {
                richTextState.PopSize();
                index = end;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Accepts "#RRGGBB" or "#RRGGBBAA"; on failure the out color stays opaque white.
    /// </summary>
    private static bool TryParseColor(string value, out Color32 color)
    {
        color = new Color32(255, 255, 255, 255);
        uint rgba;
        if (value.Length != 7 && value.Length != 9 || value[0] != '#'
            || !uint.TryParse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba))
        {
            return false;
        }

        if (value.Length == 7)
        {
            // Six hex digits get a full alpha byte appended: "#FF8000" becomes 0xFF8000FF, giving
            // (255, 128, 0, 255).
            rgba = (rgba << 8) | 0xFF;
        }

        color = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
        return true;
    }

    void Update()
    {
        // Takes a snapshot before any cleanup; the snapshot decides below whether materials need
        // creating and which ones receive settings.
        Material[] currentMaterials = textMaterials;
        // With no font, the materials this component created are destroyed and the renderer is
        // left with none.
        if (font == null && GetComponent<Renderer>().sharedMaterials != null && GetComponent<Renderer>().sharedMaterials.Length > 0)
        {
            for (int itr = 0; itr < GetComponent<Renderer>().sharedMaterials.Length; ++itr)
            {
                if (textMaterials != null && Array.IndexOf(textMaterials, GetComponent<Renderer>().sharedMaterials[itr]) >= 0)
                {
                    DestroyImmediate(GetComponent<Renderer>().sharedMaterials[itr]);
                }
            }
            
            GetComponent<Renderer>().sharedMaterials = new Material[0];
            textMaterials = null;
        }

        // Makes the per-page copies if this component has not yet created any materials for the
        // current font.
        if (currentMaterials == null || currentMaterials.Length == 0)
        {
            if (font != null)
            {
                Material[] materials = new Material[font.PageCount];
                for (int itr = 0; itr < font.PageCount; ++itr)
                {
                    materials[itr] = new Material(font.material);
                    materials[itr].name = string.Format("{0}(Page_{1})", font.material.name, itr);
                    materials[itr].SetTexture("_DistanceFieldTex", font.pages[itr]);
                }

                GetComponent<Renderer>().sharedMaterials = materials;
                textMaterials = materials;
            }
        }

        // Settings go only to this component's own materials, and only once a mesh exists.
        if (generatedMesh != null && currentMaterials != null)
        {
            for (int itr = 0; itr < currentMaterials.Length; ++itr)
            {
                Material material = currentMaterials[itr];
                material.SetColor("_MainColor", textColor);
                material.SetFloat("_StencilMask", masked ? 1.0f : 0.0f);
                material.SetFloat("_OutlineEnabled", outline ? 1.0f : 0.0f);

                var outlineSmoothMinMax = new Vector4(0, 0, 0, 0);
                if (outline)
                {
                    // The outline band runs from 0.5 - outlineBegin down by outlineDistance: a
                    // begin of 0.1 and a distance of 0.2 give x = 0.4 and y = 0.2.
                    float maxOutline = (0.5f - outlineBegin);
                    float minOutline = maxOutline - outlineDistance;

                    outlineSmoothMinMax.x = maxOutline;
                    outlineSmoothMinMax.y = minOutline;
                    material.SetColor("_OutlineColor", outlineColor);
                }

                if (smoothing)
                {
                    float maxSmooth = (0.5f - smoothBegin);
                    float minSmooth = maxSmooth - smoothDistance;

                    // Smoothing stores its lower bound in z and its upper bound in w, the reverse
                    // of the outline's x/y order.
                    outlineSmoothMinMax.z = minSmooth;
                    outlineSmoothMinMax.w = maxSmooth;
                }

                material.SetVector("_OutlineSmoothMinMax", outlineSmoothMinMax);

                Color glowingColor = glowColor;
                // The glow color is always sent, with zero alpha when glow is off. _GlowingEdges
                // is only updated while glow is on, so the material keeps its last values
                // otherwise.
                glowingColor.a = glowing ? 1.0f : 0.0f;
                if (glowing)
                {
                    float maxGlow = 0.5f - glowBegin;
                    float minGlow = maxGlow - glowDistance;

                    material.SetVector("_GlowingEdges", new Vector4(glowOffset.x, glowOffset.y, minGlow, maxGlow));
                }
                material.SetColor("_GlowingColor", glowingColor);

                // The shader keywords follow the same flags, so the matching shader variant is
                // selected.
                if (outline)
                {
                    material.EnableKeyword("OUTLINE_ON");
                }
                else
                {
                    material.DisableKeyword("OUTLINE_ON");
                }

                if (smoothing)
                {
                    material.EnableKeyword("SMOOTH_EDGE_ON");
                }
                else
                {
                    material.DisableKeyword("SMOOTH_EDGE_ON");
                }

                if (glowing)
                {
                    material.EnableKeyword("GLOW_ON");
                }
                else
                {
                    material.DisableKeyword("GLOW_ON");
                }
            }
        }
    }

    private void UpdateFont(RallanorFont newFont)
    {
        // Destroys only the renderer materials listed in textMaterials, then empties the renderer
        // in every case. That guarantees the block below builds fresh per-page copies for any
        // non-null font.
        if (GetComponent<Renderer>().sharedMaterials.Length != 0)
        {
            for (int itr = 0; itr < GetComponent<Renderer>().sharedMaterials.Length; ++itr)
            {
                if (textMaterials != null && Array.IndexOf(textMaterials, GetComponent<Renderer>().sharedMaterials[itr]) >= 0)
                {
                    DestroyImmediate(GetComponent<Renderer>().sharedMaterials[itr]);
                }
            }
            
            GetComponent<Renderer>().sharedMaterials = new Material[0];
            textMaterials = null;
        }

        font = newFont;
        
        if (GetComponent<Renderer>().sharedMaterials.Length == 0 && font != null)
        {
            Material[] newMaterials = new Material[font.PageCount];
            for (int itr = 0; itr < font.PageCount; ++itr)
            {
                newMaterials[itr] = new Material(font.material);
                newMaterials[itr].name = string.Format("{0}(Page_{1})", font.material.name, itr);
                newMaterials[itr].SetTexture("_DistanceFieldTex", font.pages[itr]);
            }

            GetComponent<Renderer>().sharedMaterials = newMaterials;
            textMaterials = newMaterials;
        }
    }

    /// <summary>
    /// Nested tag state for one layout pass. Each push saves the current value and each pop
    /// restores it. A pop with nothing saved leaves the value as it is, so unbalanced closing tags
    /// have no effect.
    /// </summary>
    private class RichTextState
    {
        public float size;
        public Color32 color;

        private Stack<float> sizes = new Stack<float>();
        private Stack<Color32> colors = new Stack<Color32>();

        public RichTextState(float size, Color32 color)
        {
            this.size = size;
            this.color = color;
        }

        public void PushSize(float size)
        {
            sizes.Push(this.size);
            this.size = size;
        }

        public void PopSize()
        {
            if (sizes.Count > 0)
            {
                size = sizes.Pop();
            }
        }

        public void PushColor(Color32 color)
        {
            colors.Push(this.color);
            this.color = color;
        }

        public void PopColor()
        {
            if (colors.Count > 0)
            {
                color = colors.Pop();
            }
        }
    }
}
