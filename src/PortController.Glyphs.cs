/*
 * Caches the controller's button icons as 64-pixel textures filled by the native library. Tick
 * asks the library for its current generation number. On the first call, or when that number
 * changes, every icon is rendered into one shared pixel buffer and copied into its own texture,
 * and the help panel is rebuilt to show the new icons. Get returns an icon's texture only if its
 * last render succeeded, and null otherwise.
 */
using UnityEngine;

namespace PortGraphics
{
    public static partial class PortController
    {
        // The controller's own buttons as icons, rendered by the native
        // library into textures.
        private static class Glyphs
        {
            private const int Size = 64;
            private static readonly Texture2D[] s_Tex = new Texture2D[GlyphCount];
            private static readonly bool[] s_Has = new bool[GlyphCount];
            /// <summary>
            /// One buffer reused by every icon; each render overwrites it just before it is copied
            /// into that icon's texture.
            /// </summary>
            private static readonly Color32[] s_Pixels = new Color32[Size * Size];
            private static bool s_Loaded;
            private static int s_Gen;

            // Renders the icons again whenever the library reports a new
            // generation of them, and rebuilds the help panel.
            public static void Tick()
            {
                int g = PortPadGlyphs();
                // s_Loaded makes the first call render whatever generation is reported.
                if (s_Loaded && g == s_Gen) return;
                s_Loaded = true;
                s_Gen = g;
                for (int i = 0; i < GlyphCount; i++)
                {
                    s_Has[i] = PortPadGlyph(i, Size, s_Pixels) != 0;
                    if (!s_Has[i]) continue;
                    if (s_Tex[i] == null)
                    {
                        s_Tex[i] = new Texture2D(Size, Size, TextureFormat.ARGB32, false);
                        s_Tex[i].wrapMode = TextureWrapMode.Clamp;
                        s_Tex[i].filterMode = FilterMode.Bilinear;
                    }
                    s_Tex[i].SetPixels32(s_Pixels);
                    s_Tex[i].Apply(false, false);
                }
                Help.Rebuild();
            }

            public static Texture2D Get(int glyph)
            {
                // An icon whose last render failed yields null, even though an older texture for
                // it is still kept.
                return s_Has[glyph] ? s_Tex[glyph] : null;
            }
        }
    }
}
