// Stand-in for TextMeshPro (TMPro) and the engine's TextCore glyph types: the sprite assets that
// carry item icons in rich text, and the text field the hover text is shown in. Nothing renders.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.TextCore
{
    public struct GlyphMetrics
    {
        public float width, height, horizontalBearingX, horizontalBearingY, horizontalAdvance;
        public GlyphMetrics(float width, float height, float bearingX, float bearingY, float advance)
        {
            this.width = width; this.height = height;
            horizontalBearingX = bearingX; horizontalBearingY = bearingY; horizontalAdvance = advance;
        }
    }

    public struct GlyphRect
    {
        public int x, y, width, height;
        public GlyphRect(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }
}

namespace TMPro
{
    using UnityEngine.TextCore;

    public class TMP_Asset : ScriptableObject
    {
#pragma warning disable CS0649
        internal string m_Version;
#pragma warning restore CS0649
        public Material material;
    }

    public sealed class TMP_SpriteGlyph
    {
        public TMP_SpriteGlyph(uint index, GlyphMetrics metrics, GlyphRect glyphRect, float scale, int atlasIndex)
        {
            this.index = index; this.metrics = metrics; this.glyphRect = glyphRect; this.scale = scale; this.atlasIndex = atlasIndex;
        }
        public uint index;
        public GlyphMetrics metrics;
        public GlyphRect glyphRect;
        public float scale;
        public int atlasIndex;
        public Sprite sprite;
    }

    public sealed class TMP_SpriteCharacter
    {
        public TMP_SpriteCharacter(uint unicode, TMP_SpriteAsset spriteAsset, TMP_SpriteGlyph glyph)
        {
            this.unicode = unicode; this.spriteAsset = spriteAsset; this.glyph = glyph;
        }
        public uint unicode;
        public TMP_SpriteAsset spriteAsset;
        public TMP_SpriteGlyph glyph;
        public string name;
    }

    public sealed class TMP_SpriteAsset : TMP_Asset
    {
        public Texture spriteSheet;
        public List<TMP_SpriteGlyph> spriteGlyphTable = new List<TMP_SpriteGlyph>();
        public List<TMP_SpriteCharacter> spriteCharacterTable = new List<TMP_SpriteCharacter>();
        // The tables are looked up as text is drawn, and nothing draws here.
        public void UpdateLookupTables() { }
    }

    // The sprite assets that a <sprite="name"> tag can name.
    public static class MaterialReferenceManager
    {
        internal static readonly Dictionary<string, TMP_SpriteAsset> spriteAssets = new Dictionary<string, TMP_SpriteAsset>();

        /// <summary>
        /// A later asset under the same name replaces the earlier one here. TextMeshPro keeps the
        /// first asset registered under a name's hash.
        /// </summary>
        public static void AddSpriteAsset(TMP_SpriteAsset spriteAsset) { spriteAssets[spriteAsset.name] = spriteAsset; }
    }

    public static class TMP_Settings
    {
        public static TMP_SpriteAsset defaultSpriteAsset { get; set; }
    }

    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        public TMP_SpriteAsset spriteAsset { get; set; }
    }
}
