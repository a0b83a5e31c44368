/*
 * Shows the ability bar's buttons as a ring at the centre of the bar's camera and drives them from
 * the controller. Tick opens the ring on a left trigger press. While it is open, Tick closes it if
 * the bar goes or the selected character changes, turns the left stick's angle into a slot, and
 * handles A and B. Using a button that opens a sub-row pushes that sub-row's level onto
 * s_OpenedLevels and rebuilds the ring from its buttons. Back pops and hides one level, and Close
 * hides all of them, newest first. Each Build destroys the previous ring; Open calls
 * PortPadCapture with 1 and Close with 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PortGraphics
{
    // The ability bar as a radial menu on the left trigger.
    //
    // The buttons are the game's own, in the order their sets sit across the
    // bar. The stick picks a slot, A uses it, B goes back a level and the left
    // trigger closes. A button that opens a sub-row shows that sub-row's
    // buttons as the next ring. The menu closes when the bar goes away or the
    // character it was opened for is no longer selected.
    public static partial class PortController
    {
        private static class Menu
        {
            private const float RingMin = 2.4f;    // radius, in icon sizes
            /// <summary>
            /// Distance between slot centres along the ring, in icon sizes; with many buttons this,
            /// not RingMin, sets the radius.
            /// </summary>
            private const float SlotSpacing = 1.35f;
            private const float SelectedScale = 1.3f;
            private const int Depth = 2000;

            private static GameObject s_Root;      // the open menu; null when closed
            private static GameObject s_Owner;     // the character it is for
            private static readonly List<UIAbilityBarButton> s_Buttons = new List<UIAbilityBarButton>();
            private static readonly List<UITexture> s_Icons = new List<UITexture>();
            /// <summary>
            /// Sub-levels this menu opened, oldest first; the last one is the ring now shown.
            /// </summary>
            private static readonly List<int> s_OpenedLevels = new List<int>();
            private static UITexture s_Back;
            private static UILabel s_Name;
            /// <summary>
            /// Index into s_Buttons and s_Icons, which Build keeps parallel; -1 until the stick
            /// picks a slot.
            /// </summary>
            private static int s_Selected = -1;
            private static Texture2D s_DiscTexture;
            private static float s_IconSize;   // an icon's size, in the menu root's units

            public static bool IsOpen => s_Root != null;

            public static void Tick(int down, float lx, float ly)
            {
                // While closed, only a left trigger press matters. It tries to open the menu, and
                // the rest of the update is skipped either way, so the same press cannot also
                // close it.
                if (s_Root == null) { if ((down & PadLT) != 0) Open(); return; }

                var bar = UIAbilityBar.Instance;
                if (bar == null || !bar.gameObject.activeInHierarchy
                    || UIAbilityBar.GetSelectedForBars() != s_Owner) { Close(); return; }

                if ((down & PadLT) != 0) { Close(); return; }

                // The stick must be pushed at least MenuSelect from centre to change the pick;
                // below that the last pick stays.
                if (lx * lx + ly * ly >= MenuSelect * MenuSelect && s_Buttons.Count > 0)
                {
                    // 0 is up on the stick.
                    float a = Mathf.Atan2(lx, ly);
                    // Atan2(x, y) runs clockwise from up, as Build lays slots out. E.g. with 4
                    // buttons, right gives π/2, which is one slot width, so slot 1. The % n folds
                    // angles just short of a full turn back to slot 0.
                    if (a < 0f) a += 2f * Mathf.PI;
                    int n = s_Buttons.Count;
                    Select(Mathf.RoundToInt(a / (2f * Mathf.PI / n)) % n);
                }

                // B returns before A is read, so pressing both in one update only goes back.
                if ((down & PadB) != 0) { Back(); return; }
                if ((down & PadA) != 0 && s_Selected >= 0) Use(s_Buttons[s_Selected]);
            }

            private static void Open()
            {
                var bar = UIAbilityBar.Instance;
                // Any failed check here returns with no state changed, leaving the menu closed.
                if (bar == null || !bar.gameObject.activeInHierarchy) return;    // not in the game
                var owner = UIAbilityBar.GetSelectedForBars();
                if (owner == null) return;
                var buttons = TopButtons(bar);
                if (buttons.Count == 0) return;
                s_Owner = owner;
                s_OpenedLevels.Clear();
                Build(bar, buttons);
                PortController.PortPadCapture(1);
            }

            public static void Close()
            {
                var bar = UIAbilityBar.Instance;
                // Sub-rows are hidden deepest first, the reverse of the order Use opened them.
                if (bar != null) for (int i = s_OpenedLevels.Count - 1; i >= 0; i--) bar.HideSubrow(s_OpenedLevels[i]);
                s_OpenedLevels.Clear();
                Clear();
                s_Owner = null;
                PortController.PortPadCapture(0);
            }

            private static void Back()
            {
                var bar = UIAbilityBar.Instance;
                // With no sub-row open, B closes the menu.
                if (s_OpenedLevels.Count == 0) { Close(); return; }
                int level = s_OpenedLevels[s_OpenedLevels.Count - 1];
                s_OpenedLevels.RemoveAt(s_OpenedLevels.Count - 1);
                bar.HideSubrow(level);
                // Back to where the sub-row was opened: the top row, or its
                // parent's sub-row.
                List<UIAbilityBarButton> buttons = s_OpenedLevels.Count == 0
                    ? TopButtons(bar)
                    : LevelButtons(bar, s_OpenedLevels[s_OpenedLevels.Count - 1]);
                // If the level to return to has no usable buttons left, the menu closes rather
                // than show an empty ring.
                if (buttons.Count == 0) { Close(); return; }
                Build(bar, buttons);
            }

            private static void Use(UIAbilityBarButton button)
            {
                var bar = UIAbilityBar.Instance;
                // A does nothing on a disabled button; the ring stays as it is.
                if (button == null || button.Disabled) return;
                if (button.ActionIsSubrowWithContent())
                {
                    // Trigger comes first, so the sub-row's sets read as active when they are
                    // collected below.
                    button.Trigger();
                    // The sub-row the game just showed: the active sets the
                    // button opens.
                    var subsets = button.SubrowSets;
                    var level = new List<UIAbilityBarButton>();
                    int shown = -1;
                    if (subsets != null)
                        foreach (var s in subsets)
                            if (s != null && s.Active) { shown = s.SubLevel; AddButtons(s, level); }
                    // If nothing usable opened, a sub-row that did show is hidden again and the
                    // ring stays on its current level.
                    if (shown < 0 || level.Count == 0)
                    {
                        if (shown >= 0) bar.HideSubrow(shown);
                        return;
                    }
                    s_OpenedLevels.Add(shown);
                    Build(bar, level);
                }
                else { button.Trigger(); Close(); }
            }

            // What sits in the top row of the bar, left to right.
            private static List<UIAbilityBarButton> TopButtons(UIAbilityBar bar)
            {
                return LevelButtons(bar, 0);
            }

            // One sub-level's buttons, left to right.
            private static List<UIAbilityBarButton> LevelButtons(UIAbilityBar bar, int level)
            {
                // Every button set under the bar, of every level; only the active sets of the
                // wanted level are kept.
                var sets = bar.GetComponentsInChildren(typeof(UIAbilityBarButtonSet));
                var column = new List<UIAbilityBarButtonSet>();
                foreach (UIAbilityBarButtonSet s in sets)
                    if (s.Active && s.SubLevel == level) column.Add(s);
                // Sorted by where the sets sit on the screen.
                for (int i = 1; i < column.Count; i++)
                {
                    // An insertion sort on world x; it moves only sets strictly further right, so
                    // sets at equal x keep their child order.
                    var s = column[i]; int j = i - 1;
                    while (j >= 0 && column[j].transform.position.x > s.transform.position.x) { column[j + 1] = column[j]; j--; }
                    column[j + 1] = s;
                }
                var buttons = new List<UIAbilityBarButton>();
                foreach (var s in column) AddButtons(s, buttons);
                return buttons;
            }

            // One set's buttons that are shown and have an icon, in its order.
            private static void AddButtons(UIAbilityBarButtonSet set, List<UIAbilityBarButton> to)
            {
                for (int c = set.ButtonCount, i = 0; i < c; i++)
                {
                    var b = set.GetButtonByIndex(i);
                    // Hidden buttons and buttons with no icon texture are skipped, so every ring
                    // slot can copy its button's icon.
                    if (b == null || !b.gameObject.activeInHierarchy || b.Icon == null
                        || b.Icon.mainTexture == null) continue;
                    to.Add(b);
                }
            }

            /// <summary>
            /// The targeted ability's name, else the item's, else the button's label when it has
            /// text, else its owner's label; "" when none apply.
            /// </summary>
            private static string NameOf(UIAbilityBarButton b)
            {
                if (b.TargetAbility != null) return b.TargetAbility.Name();
                if (b.TargetAnyItem != null) return b.TargetAnyItem.Name;
                if (b.Label != null && !string.IsNullOrEmpty(b.Label.text)) return b.Label.text;
                if (b.Owner != null && b.Owner.Label != null) return b.Owner.Label.text;
                return "";
            }

            private static void Clear()
            {
                // Destroying the root takes the disc, icons and labels with it, so the lists only
                // need clearing.
                if (s_Root != null) UnityEngine.Object.Destroy(s_Root);
                s_Root = null; s_Back = null; s_Name = null;
                s_Icons.Clear(); s_Buttons.Clear(); s_Selected = -1;
            }

            // A dark disc for the ring to lie on, fading out at its edge.
            private static Texture2D Disc()
            {
                // Built once and reused for every ring.
                if (s_DiscTexture != null) return s_DiscTexture;
                const int d = 128;
                var tex = new Texture2D(d, d, TextureFormat.ARGB32, false);
                var px = new Color32[d * d];
                float c = (d - 1) / 2f;
                for (int y = 0; y < d; y++)
                    for (int x = 0; x < d; x++)
                    {
                        // k is 0.78 over most of the disc and falls to 0 in the outer twelfth of
                        // its radius; e.g. with c = 63.5, r = 60 gives (1 − 60/63.5) × 12 ≈ 0.66,
                        // so alpha ≈ 132.
                        float r = Mathf.Sqrt(((x - c) * (x - c) + (y - c) * (y - c)));
                        float k = r >= c ? 0f : 0.78f * Mathf.Clamp01((1f - r / c) * 12f);
                        px[y * d + x] = new Color32(12, 10, 8, (byte)Mathf.RoundToInt(k * 255f));
                    }
                tex.SetPixels32(px);
                tex.wrapMode = TextureWrapMode.Clamp;
                // The second true drops the CPU copy of the pixels once they are uploaded.
                tex.Apply(false, true);
                s_DiscTexture = tex;
                return tex;
            }

            // The ring of icons at the centre of the bar's camera, scaled to the
            // bar's icons, with the selected button's name and the prompts.
            private static void Build(UIAbilityBar bar, List<UIAbilityBarButton> buttons)
            {
                // Build always starts from an empty menu, and buttons[0] assumes callers never
                // pass an empty list.
                Clear();
                var sample = buttons[0];

                var ui = bar.transform.root;
                var cam = NGUITools.FindCameraForLayer(bar.gameObject.layer);
                // These throws end the update in PortController.Tick's catch, which reports them
                // through PortGfxFail.
                if (cam == null) throw new InvalidOperationException("the ability bar has no UI camera");
                s_Root = NGUITools.AddChild(ui.gameObject);
                s_Root.name = "PortController.RadialMenu";
                s_Root.AddComponent(typeof(UIPanel));
                Vector3 centre = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0f));
                Vector3 local = ui.InverseTransformPoint(centre);
                s_Root.transform.localPosition = new Vector3(local.x, local.y, -10f);

                float rootScale = s_Root.transform.lossyScale.x;
                if (rootScale <= 0f) throw new InvalidOperationException("the UI root has no scale");
                // The bar icon's world scale over the root's, giving its size in root-local units,
                // so the ring matches the bar at any UI scale.
                s_IconSize = sample.Icon.transform.lossyScale.x / rootScale;
                if (s_IconSize <= 0f)
                    throw new InvalidOperationException("an ability bar icon has no size");

                int n = buttons.Count;
                // The larger of 2.4 icons and a circumference of n × 1.35 icons over 2π; e.g. 8
                // buttons give 1.72, so 2.4 holds, and 14 give about 3.0. From 12 buttons on, the
                // spacing term wins.
                float radius = Mathf.Max(RingMin * s_IconSize, n * SlotSpacing * s_IconSize / (2f * Mathf.PI));
                var shader = sample.Icon.shader;

                // The disc reaches 1.1 icon sizes past the radius, so the icons on the ring lie
                // within it.
                s_Back = Ui.AddTexture(s_Root, Disc(), shader,
                    2f * (radius + s_IconSize * 1.1f), Depth);
                for (int i = 0; i < n; i++)
                {
                    var b = buttons[i];
                    float a = i * 2f * Mathf.PI / n;
                    var icon = Ui.AddTexture(s_Root, b.Icon.mainTexture, shader,
                        s_IconSize, Depth + 2);
                    // The ring shows the same part of the texture as the bar's icon does.
                    icon.uvRect = b.Icon.uvRect;
                    icon.transform.localPosition = new Vector3(Mathf.Sin(a) * radius, Mathf.Cos(a) * radius, 0f);
                    // Disabled buttons are greyed; these are the colours Style gives an unselected
                    // slot.
                    icon.color = b.Disabled ? new Color(0.45f, 0.45f, 0.45f, 0.6f)
                                            : new Color(1f, 1f, 1f, 0.85f);
                    s_Icons.Add(icon);
                    s_Buttons.Add(b);
                }

                // The font comes from the first button's own label, or else from its owner's
                // label.
                var fontLabel = (sample.Label != null && sample.Label.font != null) ? sample.Label
                    : (sample.Owner != null && sample.Owner.Label != null) ? sample.Owner.Label : null;
                if (fontLabel == null || fontLabel.font == null) throw new InvalidOperationException("the ability bar has no label font");

                s_Name = (UILabel)NGUITools.AddChild(s_Root).AddComponent(typeof(UILabel));
                s_Name.font = fontLabel.font;
                s_Name.pivot = UIWidget.Pivot.Center;
                s_Name.depth = Depth + 4;
                s_Name.multiLine = true;
                s_Name.lineWidth = Mathf.RoundToInt(radius * 1.4f);
                s_Name.effectStyle = UILabel.Effect.Shadow;
                s_Name.text = "";
                s_Name.MakePixelPerfect();

                // The prompts under the ring.
                float y = -(radius + s_IconSize * 1.75f);
                // The prompts use half-size icons and sit 1.75 icon sizes below the ring, in three
                // columns 2.4 icon sizes apart.
                float g = s_IconSize * 0.5f;
                float step = s_IconSize * RingMin;
                Ui.Row(s_Root, fontLabel.font, shader, -step - g, y, g, GlyphA, "Use", Depth + 4);
                Ui.Row(s_Root, fontLabel.font, shader, -g, y, g, GlyphB, "Back", Depth + 4);
                Ui.Row(s_Root, fontLabel.font, shader, +step - g, y, g, GlyphLT, "Close", Depth + 4);

                // Nothing is highlighted, and the name stays empty, until the stick picks a slot.
                s_Selected = -1;
            }

            private static void Select(int i)
            {
                // Picking the same slot on each update does no work.
                if (i == s_Selected) return;
                if (s_Selected >= 0) Style(s_Selected, false);
                s_Selected = i;
                Style(i, true);
                s_Name.text = NameOf(s_Buttons[i]);
                s_Name.MakePixelPerfect();
            }

            private static void Style(int i, bool selected)
            {
                var icon = s_Icons[i];
                bool disabled = s_Buttons[i].Disabled;
                float size = s_IconSize * (selected ? SelectedScale : 1f);
                icon.transform.localScale = new Vector3(size, size, 1f);
                icon.color = disabled ? new Color(0.45f, 0.45f, 0.45f, selected ? 0.8f : 0.6f)
                                      : new Color(1f, 1f, 1f, selected ? 1f : 0.85f);
                // The selected icon draws one depth above the others, so its larger size overlaps
                // its neighbours.
                icon.depth = Depth + (selected ? 3 : 2);
            }
        }
    }
}
