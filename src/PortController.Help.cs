/*
 * Decides what a View press means and draws the controller help panel. PortController.Tick passes
 * in the held, newly pressed and newly released button bits each update. A press records its time,
 * and holding past 0.4 seconds opens the panel. A release closes the panel if it is open; if no
 * panel was shown, the press becomes a tap that holds the inventory command for one update.
 * Rebuild redraws an open panel when the icons change, and Reset drops the panel and any pending
 * tap when the controller goes away.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PortGraphics
{
    public static partial class PortController
    {
        // A panel of what the controller does, shown while the View button is
        // held; a tap of View opens the inventory instead.
        private static class Help
        {
            private const float HoldTime = 0.4f;
            private const int Depth = 2100;

            private sealed class Line
            {
                public readonly int Glyph;
                public readonly string Text;
                public Line(int glyph, string text) { Glyph = glyph; Text = text; }
            }

            /// <summary>
            /// When the current View press started, in real seconds; -1 means no press is pending,
            /// or the press can no longer count as a tap.
            /// </summary>
            private static float s_ViewAt = -1f;
            /// <summary>
            /// Set on the update a tap presses the inventory command, so that the next Tick lets it
            /// go.
            /// </summary>
            private static bool s_TapRelease;
            private static GameObject s_Root;

            public static void Reset()
            {
                Close();
                s_ViewAt = -1f;
                s_TapRelease = false;
                // Lets go of the inventory keys in case a tap's release was still pending.
                Hold(Inventory, false);
            }

            // The panel is built from the icons as they stood.
            public static void Rebuild()
            {
                // A closed panel stays closed; only a shown one is redrawn.
                if (s_Root == null) return;
                Close();
                Open();
            }

            public static void Tick(int b, int down, int up)
            {
                // A tap holds the inventory key for one update.
                if (s_TapRelease)
                {
                    Hold(Inventory, false);
                    s_TapRelease = false;
                }

                // Real time, so the hold lasts the same whether the game runs slowed, paused or at
                // normal speed.
                float now = Time.realtimeSinceStartup;
                if ((down & PadView) != 0) s_ViewAt = now;

                // Example: View pressed at 10.0 s opens the panel on the first update at 10.4 s or
                // later while it is still held; the s_Root check keeps it from opening twice.
                if ((b & PadView) != 0 && s_ViewAt >= 0f && s_Root == null
                    && now - s_ViewAt >= HoldTime)
                {
                    Open();
                    // Nowhere to show it: this press is no longer a tap.
                    if (s_Root == null) s_ViewAt = -1f;
                }

                if ((up & PadView) != 0)
                {
                    // A release after the panel was shown only closes it; the inventory is not
                    // opened.
                    if (s_Root != null) Close();
                    else if (s_ViewAt >= 0f)
                    {
                        Hold(Inventory, true);
                        s_TapRelease = true;
                    }
                    s_ViewAt = -1f;
                }
            }

            private static void Close()
            {
                if (s_Root != null) Object.Destroy(s_Root);
                s_Root = null;
            }

            // What the control is called in the game, or its enum name.
            private static string Name(MappedControl c)
            {
                string n = MappedInput.GetControlName(c);
                return string.IsNullOrEmpty(n) ? c.ToString() : n;
            }

            // Two columns: what the port does on the left, the game's
            // commands on the right, sized by the HUD font.
            private static void Open()
            {
                Camera cam;
                var root = Ui.HudRoot(out cam);
                // With no HUD root or camera nothing is built and s_Root stays null, which Tick
                // reads as no panel.
                if (root == null) return;
                var font = Ui.Font(root);
                var shader = Ui.TextureShader();

                var left = new List<Line>
                {
                    new Line(GlyphLeftStick, "Move the cursor"),
                    new Line(GlyphA, "Click"),
                    new Line(GlyphB, "Right-click"),
                    new Line(GlyphLT, "Ability menu"),
                    new Line(GlyphRightStick, "Pan the camera"),
                    new Line(GlyphDpad, "Zoom (up, down)"),
                    new Line(GlyphDpad, "In windows: go to the next control"),
                    new Line(GlyphRightStick, "In windows: scroll"),
                    new Line(GlyphView, "Hold: this help"),
                };

                var right = new List<Line>();
                for (int i = 0; i < ButtonBits.Length; i++)
                    right.Add(new Line(ButtonGlyphs[i], Name(ButtonCommands[i].Control)));
                right.Add(new Line(GlyphView, Name(Inventory.Control)));
                // Lines whose icon did not render are dropped before the rows are counted, so the
                // panel has no empty rows.
                left.RemoveAll(NoGlyph);
                right.RemoveAll(NoGlyph);

                // Every size follows the font size; e.g. a 20-point font gives 25-unit icons,
                // 34-unit rows, 380-unit columns, 26-unit padding and a 40-unit title, so nine
                // rows make a panel of 812 by 398.
                float size = font.size;
                float g = size * 1.25f;
                float rowStep = size * 1.7f;
                float column = size * 19f;
                float pad = size * 1.3f;
                float title = size * 2f;
                int rows = System.Math.Max(left.Count, right.Count);

                float width = 2f * pad + 2f * column;
                float height = 2f * pad + title + rows * rowStep;
                s_Root = NGUITools.AddChild(root.gameObject);
                s_Root.name = "PortController.Help";
                s_Root.AddComponent(typeof(UIPanel));
                Vector3 centre = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0f));
                Vector3 local = root.InverseTransformPoint(centre);
                s_Root.transform.localPosition = new Vector3(local.x, local.y, -12f);
                // The texture is clamped to 64 to 2048 pixels a side, while the widget below is
                // scaled to the unclamped size.
                int w = Mathf.Clamp(Mathf.RoundToInt(width), 64, 2048);
                int h = Mathf.Clamp(Mathf.RoundToInt(height), 64, 2048);
                var back = Ui.AddTexture(s_Root,
                    Ui.Panel(w, h, Mathf.RoundToInt(size * 0.9f)), shader, 1f, Depth);
                back.transform.localScale = new Vector3(width, height, 1f);

                var head = Ui.AddLabel(s_Root, font, "Controller", UIWidget.Pivot.Center, Depth + 2);
                head.color = new Color(0.94f, 0.82f, 0.52f, 1f);
                head.transform.localPosition = new Vector3(0f,
                    height * 0.5f - pad - title * 0.5f, 0f);

                // The centre of the first row, half a row below the title block; each later row
                // sits one rowStep lower.
                float top = height * 0.5f - pad - title - rowStep * 0.5f;
                float leftX = -width * 0.5f + pad;
                for (int i = 0; i < left.Count; i++)
                    Ui.Row(s_Root, font, shader, leftX, top - i * rowStep, g, left[i].Glyph, left[i].Text, Depth + 2);
                for (int i = 0; i < right.Count; i++)
                    Ui.Row(s_Root, font, shader, leftX + column, top - i * rowStep, g, right[i].Glyph, right[i].Text, Depth + 2);
            }

            /// <summary>
            /// Passed to RemoveAll: a line goes when Glyphs has no texture for its icon.
            /// </summary>
            private static bool NoGlyph(Line l)
            {
                return Glyphs.Get(l.Glyph) == null;
            }
        }
    }
}
