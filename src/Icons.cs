/*
 * Turns an item's first icon sprite into a TextMeshPro rich-text sprite tag. For each new sprite
 * it builds a one-glyph sprite asset over the sprite's texture, with its own copy of a found base
 * material, and registers it with MaterialReferenceManager so the tag can resolve. Tags, including
 * empty ones for failures, are cached per sprite. A changed IconSize destroys every made asset and
 * clears the cache. The base material is found once through a chain of fallbacks; if all fail,
 * icons stay off.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Requisite
{
    // Item icons as TextMeshPro sprite tags in rich text.
    internal static class Icons
    {
        /// <summary>
        /// An empty tag records a failed or unusable sprite so it is not retried.
        /// </summary>
        private static readonly Dictionary<Sprite, string> tags = new Dictionary<Sprite, string>();

        // The asset version field, set by reflection.
        private static readonly FieldInfo version = typeof(TMPro.TMP_Asset).GetField("m_Version",
            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        private static readonly List<TMPro.TMP_SpriteAsset> made = new List<TMPro.TMP_SpriteAsset>();
        private static Material baseMaterial;
        /// <summary>
        /// Latched after the fallback chain finds nothing, so the search never reruns.
        /// </summary>
        private static bool noMaterial;
        /// <summary>
        /// Gives each asset a unique name, so a tag never points to an asset destroyed by a reset.
        /// </summary>
        private static int serial;

        // The asset is made once and cached - the same item icon can appear in several lines.
        private static float madeScale;

        /// <summary>
        /// Returns an empty string when icons are off, the item is not live, or it has no first
        /// icon.
        /// </summary>
        internal static string Tag(ItemDrop item)
        {
            if (!Plugin.ShowIcons.Value || !Rules.Live(item)) return "";
            var icons = item.m_itemData?.m_shared?.m_icons;
            if (icons == null || icons.Length == 0 || icons[0] == null) return "";
            float scale = Plugin.IconSize.Value;
            // The 0.001 tolerance ignores float noise; changing from 1.0 to 1.5 remakes
            // everything.
            if (Mathf.Abs(scale - madeScale) > 0.001f) Reset(scale);
            var sprite = icons[0];
            if (tags.TryGetValue(sprite, out string tag)) return tag;
            try { tag = Make(sprite, scale); }
            catch (Exception e)
            {
                tag = "";
                // Once per item per failure - the tag is cached.
                Plugin.Warn("icon of " + item.m_itemData.m_shared.m_name + " not made: " + e.Message);
            }
            tags[sprite] = tag;
            return tag;
        }

        // A changed size remakes the assets: the scale is on the glyph.
        private static void Reset(float scale)
        {
            // Destroys each made asset's own material and the asset itself.
            tags.Clear();
            foreach (var asset in made)
                if (asset != null)
                {
                    if (asset.material != null) UnityEngine.Object.Destroy(asset.material);
                    UnityEngine.Object.Destroy(asset);
                }
            made.Clear();
            madeScale = scale;
        }

        private static string Make(Sprite sprite, float scale)
        {
            var texture = sprite.texture;
            var material = Material();
            if (texture == null || material == null) return "";

            // The sprite's own rect: on a packed atlas the glyph rect is its, not the texture's.
            var rect = Area(sprite, texture);
            // A rect under one pixel in either direction yields no tag.
            if (rect.width < 1f || rect.height < 1f) return "";

            var asset = ScriptableObject.CreateInstance<TMPro.TMP_SpriteAsset>();
            asset.name = "requisite_icon_" + (++serial);
            asset.hideFlags = HideFlags.HideAndDontSave;
            version?.SetValue(asset, "1.1.0");

            asset.spriteSheet = texture;
            // The bearing sets the glyph on its text line.
            var metrics = new UnityEngine.TextCore.GlyphMetrics(rect.width, rect.height, 0f, rect.height * 0.8f,
                                                               rect.width);
            // Glyph index 0 carries the scale, which matches index=0 in the returned tag.
            var glyph = new TMPro.TMP_SpriteGlyph(0, metrics,
                new UnityEngine.TextCore.GlyphRect((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height),
                scale, 0) { sprite = sprite };
            asset.spriteGlyphTable.Add(glyph);
            asset.spriteCharacterTable.Add(new TMPro.TMP_SpriteCharacter(0xFFFE, asset, glyph) { name = "icon" });

            // A copy per asset, because each sets its own _MainTex; the base material stays
            // unchanged.
            var own = new Material(material) { name = asset.name, hideFlags = HideFlags.HideAndDontSave };
            own.SetTexture("_MainTex", texture);
            asset.material = own;

            asset.UpdateLookupTables();
            TMPro.MaterialReferenceManager.AddSpriteAsset(asset);
            made.Add(asset);
            // The trailing space separates the icon from the text after it.
            return $"<sprite=\"{asset.name}\" index=0> ";
        }

        // Falls back to the bounds of the sprite's uv when its texture rect is not available.
        private static Rect Area(Sprite sprite, Texture texture)
        {
            // When textureRect throws, the rect is rebuilt from uv bounds: uv from (0.25,0.5) to
            // (0.5,0.75) on a 256x256 texture gives Rect(64,128,64,64).
            try { return sprite.textureRect; }
            catch
            {
                var uv = sprite.uv;
                // Without uv the sprite's own rect is used.
                if (uv == null || uv.Length == 0) return sprite.rect;
                var from = uv[0];
                var to = uv[0];
                foreach (var v in uv) { from = Vector2.Min(from, v); to = Vector2.Max(to, v); }
                return new Rect(from.x * texture.width, from.y * texture.height,
                                (to.x - from.x) * texture.width, (to.y - from.y) * texture.height);
            }
        }

        // A sprite material to copy: the default sprite asset's, the hover text's, any loaded one, or a new one.
        private static Material Material()
        {
            // Returns the cached material, or null once noMaterial is set.
            if (baseMaterial != null || noMaterial) return baseMaterial;
            try { baseMaterial = TMPro.TMP_Settings.defaultSpriteAsset != null ? TMPro.TMP_Settings.defaultSpriteAsset.material : null; }
            catch { baseMaterial = null; }
            if (baseMaterial == null && Hud.instance != null && Hud.instance.m_hoverName != null &&
                Hud.instance.m_hoverName.spriteAsset != null)
                baseMaterial = Hud.instance.m_hoverName.spriteAsset.material;
            if (baseMaterial == null)
                foreach (var asset in Resources.FindObjectsOfTypeAll<TMPro.TMP_SpriteAsset>())
                    if (asset != null && asset.material != null && !made.Contains(asset))
                    {
                        baseMaterial = asset.material;
                        break;
                    }
            if (baseMaterial == null)
            {
                // Last resort: a new material from the sprite shader.
                var shader = Shader.Find("TextMeshPro/Sprite");
                if (shader != null) baseMaterial = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
            }
            if (baseMaterial == null) { noMaterial = true; Plugin.Warn("no TextMeshPro sprite material: item icons are off"); }
            else Plugin.Debug("icon material: " + baseMaterial.name + " (" + baseMaterial.shader?.name + ")");
            return baseMaterial;
        }
    }
}
