using System;
using UnityEngine;

namespace PortGraphics
{
    public static partial class PortController
    {
        // The NGUI pieces the help panel, the ability-bar menu and the badge
        // are built from.
        private static class Ui
        {
            private static Transform s_FontRoot;
            private static UIFont s_Font;
            private static Shader s_Shader;

            // A square texture widget of the given size, centred on its position.
            public static UITexture AddTexture(GameObject parent, Texture tex,
                                               Shader shader, float size, int depth)
            {
                var go = NGUITools.AddChild(parent);
                var t = (UITexture)go.AddComponent(typeof(UITexture));
                t.shader = shader;
                t.mainTexture = tex;
                t.pivot = UIWidget.Pivot.Center;
                t.depth = depth;
                // The widget's size is its transform scale, in the parent's units.
                go.transform.localScale = new Vector3(size, size, 1f);
                return t;
            }

            public static UILabel AddLabel(GameObject parent, UIFont font, string text,
                                           UIWidget.Pivot pivot, int depth)
            {
                var go = NGUITools.AddChild(parent);
                var lab = (UILabel)go.AddComponent(typeof(UILabel));
                lab.font = font;
                lab.pivot = pivot;
                lab.depth = depth;
                lab.effectStyle = UILabel.Effect.Shadow;
                lab.text = text;
                lab.MakePixelPerfect();
                return lab;
            }

            // One line: a button's icon and what it does. Nothing is drawn
            // when the icon is missing.
            public static void Row(GameObject parent, UIFont font, Shader shader, float x, float y,
                                   float g, int glyph, string text, int depth)
            {
                Texture2D tex = Glyphs.Get(glyph);
                if (tex == null) return;
                var icon = AddTexture(parent, tex, shader, g, depth);
                // x is the row's left edge. The icon is centred half a glyph in, and the text
                // starts 0.35 glyph past the icon's right edge.
                icon.transform.localPosition = new Vector3(x + g * 0.5f, y, 0f);
                var label = AddLabel(parent, font, text, UIWidget.Pivot.Left, depth);
                label.transform.localPosition = new Vector3(x + g * 1.35f, y, 0f);
            }

            public static Shader TextureShader()
            {
                if (s_Shader != null) return s_Shader;
                // Looked up once and kept. A missing shader throws on every call.
                s_Shader = Shader.Find("Unlit/Transparent Colored");
                if (s_Shader == null) throw new InvalidOperationException("the game has no shader Unlit/Transparent Colored");
                return s_Shader;
            }

            // The UI root of the window manager and the camera that draws it;
            // null when there is none.
            public static Transform HudRoot(out Camera cam)
            {
                cam = null;
                var wm = UIWindowManager.Instance;
                if (wm == null || !wm.gameObject.activeInHierarchy) return null;
                cam = NGUITools.FindCameraForLayer(wm.gameObject.layer);
                // Null unless the manager is active and a camera draws its layer. cam is null
                // whenever the root is.
                return cam == null ? null : wm.transform.root;
            }

            // The game's font, borrowed from the first label under the root
            // that has one. Looked up again only when the root changes.
            public static UIFont Font(Transform root)
            {
                // Cached per root. The search includes inactive labels.
                if (s_Font != null && s_FontRoot == root) return s_Font;
                s_Font = null;
                s_FontRoot = root;
                var labels = root.GetComponentsInChildren(typeof(UILabel), true);
                foreach (UILabel l in labels)
                    if (l.font != null) { s_Font = l.font; break; }
                if (s_Font == null) throw new InvalidOperationException("the HUD has no label font");
                return s_Font;
            }

            // The distance in the root's local space that one screen pixel
            // spans, so a quad of `s * UnitsPerPixel(...)` spans `s` pixels.
            public static float UnitsPerPixel(Transform root, Camera cam)
            {
                float scale = root.lossyScale.x;
                if (scale <= 0f) throw new InvalidOperationException("the UI root has no scale");
                // Measured over 100 pixels to smooth rounding. Example: 100 px spanning 0.2 world
                // units under a root scale of 0.002 gives 1 unit per pixel.
                Vector3 o = cam.ScreenToWorldPoint(new Vector3(0f, 0f, 0f));
                Vector3 p = cam.ScreenToWorldPoint(new Vector3(100f, 0f, 0f));
                return (p - o).magnitude / 100f / scale;
            }

            // A dark panel with rounded corners and a gold rule at its edge.
            public static Texture2D Panel(int w, int h, int radius)
            {
                // Each call makes a new texture.
                var tex = new Texture2D(w, h, TextureFormat.ARGB32, false);
                var px = new Color32[w * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        // Distance to the nearest corner's arc (0 when straight).
                        float dx = Mathf.Max(0f, Mathf.Max(radius - x - 0.5f, x + 0.5f - (w - radius)));
                        // dx and dy measure how far into a corner square the pixel lies. Away from
                        // corners they are 0 on one axis, so d is the distance in from the
                        // outline, capped at radius.
                        float dy = Mathf.Max(0f, Mathf.Max(radius - y - 0.5f, y + 0.5f - (h - radius)));
                        float d = radius - Mathf.Sqrt(dx * dx + dy * dy);
                        // d between 0 and 1 gives partial alpha along the rim. d at or below 0
                        // lies outside.
                        float cover = Mathf.Clamp01(d);   // anti-aliased rim
                        if (cover <= 0f) { px[y * w + x] = new Color32(0, 0, 0, 0); continue; }

                        // The gold rule peaks at d = 1.5 (t = 0.55, red ≈ 107) and vanishes at d ≤
                        // 0 or d ≥ 3. The interior is colour 12,10,8 at 86% alpha.
                        float t = Mathf.Clamp01(1.5f - Mathf.Abs(d - 1.5f)) * 0.55f;
                        byte r = (byte)Mathf.RoundToInt(Mathf.Lerp(12f, 184f, t));
                        byte g = (byte)Mathf.RoundToInt(Mathf.Lerp(10f, 145f, t));
                        byte b = (byte)Mathf.RoundToInt(Mathf.Lerp(8f, 58f, t));
                        byte a = (byte)Mathf.RoundToInt(cover * Mathf.Lerp(0.86f, 1f, t) * 255f);
                        px[y * w + x] = new Color32(r, g, b, a);
                    }
                tex.SetPixels32(px);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.Apply(false, true);
                return tex;
            }
        }
    }
}
