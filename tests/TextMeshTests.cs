/*
 * Checks how the text mesh component turns a string into quads: one four-vertex, six-index quad
 * per letter, placed by advance and kerning and scaled by the label's font size against the
 * font's. It also checks rich-text colour and size tags, word wrapping, shader keywords on the
 * material, and picking a font from a font manager. Each test builds a scene from two small fonts
 * that share one texture and material, loads it, and reads back the label's mesh, material or
 * chosen font.
 */
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TextMeshTests
    {
        /// <summary>
        /// Character 65 sits at texture x 0 and 66 at x 5; both are 5 by 10 with advance 6, and 66
        /// carries a kerning of -1 against 65. Character 32 has only an advance.
        /// </summary>
        const string Letters = """
            [ { "charID": 65, "width": 5, "height": 10, "advance": 6 },
              { "charID": 66, "positionX": 5, "width": 5, "height": 10, "advance": 6, "kerning": [ { "charID": 65, "amount": -1 } ] },
              { "charID": 32, "advance": 4 } ]
            """;

        /// <summary>
        /// The pieces are pasted into the JSON as raw text, so callers supply their own commas:
        /// lookup and renderer need a trailing one, objects a leading one, and fields comes last in
        /// the label's field list.
        /// </summary>
        static string Scene(string text, string fields, string lookup = "", string renderer = "", string objects = "")
        {
            return $$"""
            {
              "frameRate": 10, "seconds": 1,
              "assets": [
                { "type": "Texture2D", "name": "page0" },
                { "type": "Material", "name": "sdf" },
                { "type": "RallanorFont", "name": "latin", "fields": { "letters": {{Letters}}, "sourceTextureWidth": 100, "sourceTextureHeight": 100,
                  "fontSize": 10, "lineHeight": 10, "pageCount": 1, "material": { "asset": "sdf" }, "pages": [ { "asset": "page0" } ] } },
                { "type": "RallanorFont", "name": "digits", "fields": { "letters": [ { "charID": 49, "width": 5, "height": 10, "advance": 6 } ],
                  "sourceTextureWidth": 100, "sourceTextureHeight": 100, "fontSize": 10, "lineHeight": 10, "pageCount": 1,
                  "material": { "asset": "sdf" }, "pages": [ { "asset": "page0" } ] } },
                { "type": "RallanorFontManager", "name": "fonts", "fields": { "availableFonts": [ { "asset": "latin" }, { "asset": "digits" } ] } }
              ],
              "scenes": [ { "name": "Text", "objects": [
                { "name": "Label", "components": [ {{renderer}} { "type": "RallanorTextMesh", "fields": { "text": "{{text}}", "fontSize": 1, "richText": true,
                  "anchor": "UpperLeft", {{lookup}} {{fields}} } } ] } {{objects}} ] } ]
            }
            """;
        }

        /// <summary>
        /// Defaults to the latin font, loads the scene and returns the mesh the label's MeshFilter
        /// holds afterwards.
        /// </summary>
        static Mesh MeshOf(string text, string fields = "\"font\": { \"asset\": \"latin\" }", string lookup = "")
        {
            Game.Load(Scene(text, fields, lookup), 0.2f);
            return Build.FindInScenes("Label").GetComponent<MeshFilter>().sharedMesh;
        }

        [Fact]
        public void BuildsOneQuadPerLetterWithKerningAndShaderSettings()
        {
            Game.Load(Scene("AB", "\"font\": { \"asset\": \"latin\" }, \"outline\": true, \"glowing\": true"), 0.2f);
            GameObject label = Build.FindInScenes("Label");
            Mesh mesh = label.GetComponent<MeshFilter>().sharedMesh;

            // Label size 1 over font size 10 scales pixels by 0.1. Two letters give 8 vertices and
            // 12 indices, B starts at 0.6 advance minus 0.1 kerning = 0.5, and the 10-pixel height
            // with an upper-left anchor reaches down to -1.
            Assert.Equal(8, mesh.vertices.Length);
            Assert.Equal(12, mesh.GetIndices(0).Length);
            Assert.Equal(0.5f, mesh.vertices.Skip(4).Min(v => v.x), 3);
            Assert.Equal(-1f, mesh.vertices.Min(v => v.y), 3);
            Material material = label.GetComponent<Renderer>().sharedMaterials.Single();
            Assert.True(material.IsKeywordEnabled("OUTLINE_ON"));
            Assert.True(material.IsKeywordEnabled("GLOW_ON"));
            // Only outline and glow were set; the material is the sdf one, named for texture page
            // 0.
            Assert.False(material.IsKeywordEnabled("SMOOTH_EDGE_ON"));
            Assert.Equal("sdf(Page_0)", material.name);
        }

        [Fact]
        public void RichTextTagsSetColourAndSize()
        {
            Mesh mesh = MeshOf("<color=#FF000080>A</color><size=2>B</size><color=#XYZ>A");

            // #FF000080 is read as RGBA, giving red at alpha 128; letters outside a colour tag get
            // white with alpha 0.
            Assert.Equal(new Color32(255, 0, 0, 128), mesh.colors32[0]);
            Assert.Equal(new Color32(255, 255, 255, 0), mesh.colors32[4]);
            // Inside size=2, B's 5-pixel width becomes 5 × 0.1 × 2 = 1 unit.
            Assert.Equal(1f, mesh.vertices.Skip(4).Take(4).Max(v => v.x) - mesh.vertices.Skip(4).Take(4).Min(v => v.x), 3);
            // The unparsable colour tag is expected to leave the last A in the default colour.
            Assert.Equal(new Color32(255, 255, 255, 0), mesh.colors32[8]);
        }

        [Fact]
        public void WrapsWordsPastTheWrapWidth()
        {
            // A at 0 and B at 0.5 with width 0.5 make each AB 1 unit wide, so the second word
            // cannot follow the space within width 1 and moves to a new line.
            Mesh mesh = MeshOf("AB AB", "\"font\": { \"asset\": \"latin\" }, \"wordWrapWidth\": 1");

            // Groups vertices four per quad and takes each quad's lowest y, rounded, to tell the
            // lines apart; the second line is expected 1.1 below the first.
            var lineBottoms = mesh.vertices.Select((v, i) => new { v, quad = i / 4 }).GroupBy(x => x.quad).Select(q => System.Math.Round(q.Min(x => x.v.y), 2));
            Assert.Equal(new[] { -1.0, -2.1 }, lineBottoms.Distinct().ToArray());
        }

        [Fact]
        public void FontLookupPicksTheFontThatCoversTheText()
        {
            // The latin font has no character 49 and digits does, so with no font set the lookup
            // is expected to pick digits and build both quads.
            Mesh mesh = MeshOf("11", "", "\"fontLookup\": { \"asset\": \"fonts\" },");

            Assert.Equal(8, mesh.vertices.Length);
            Assert.Equal("digits", Build.FindInScenes("Label").GetComponent<RallanorTextMesh>().font.name);
        }

        [Fact]
        public void FontLookupKeepsTheProjectMaterialTheLabelsRendererSharesWithOthers()
        {
            // Both the label and Sign start with the project's sdf material; after the lookup
            // changes the label's font, Sign's material must still exist and keep its name.
            const string Sdf = """{ "type": "MeshRenderer", "fields": { "sharedMaterial": { "asset": "sdf" } } }""";
            Game.Load(Scene("11", "", "\"fontLookup\": { \"asset\": \"fonts\" },", Sdf + ",",
                $$""", { "name": "Sign", "components": [ {{Sdf}} ] }"""), 0.2f);

            Material shared = Build.FindInScenes("Sign").GetComponent<Renderer>().sharedMaterial;
            Assert.True(shared != null, "the sign's material was destroyed");
            Assert.Equal("sdf", shared.name);
            Assert.Equal("digits", Build.FindInScenes("Label").GetComponent<RallanorTextMesh>().font.name);
        }
    }
}
