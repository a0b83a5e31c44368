/*
 * Keeps one small A icon over the control the last d-pad step went to, for as long as the mouse
 * sits on that control's screen rectangle. Snap calls Tick each update with that control. Tick
 * checks that the control is live and that the cursor lies within its projected bounds. It then
 * builds the icon under the control's UI root if none exists or the root changed, and moves it to
 * the top right corner. Any failed check calls Hide, which destroys the icon and forgets the root,
 * so the next passing Tick builds it fresh.
 */
using UnityEngine;

namespace PortGraphics
{
    public static partial class PortController
    {
        // While the cursor rests on the control a d-pad step went to, the A
        // icon at its top right corner says that A presses it.
        private static class Badge
        {
            /// <summary>
            /// The icon's edge in screen pixels; Ui.UnitsPerPixel turns it into root units when the
            /// icon is built, so it spans 22 pixels at any root scale.
            /// </summary>
            private const float SizePx = 22f;
            private const int Depth = 2050;

            private static GameObject s_Root;
            private static Transform s_UiRoot;
            private static UITexture s_Icon;

            public static void Hide()
            {
                if (s_Root != null) Object.Destroy(s_Root);
                s_Root = null; s_UiRoot = null; s_Icon = null;
            }

            // Shown only while the mouse is on the target: move it off and the
            // badge goes.
            public static void Tick(Collider target)
            {
                Texture2D tex = Glyphs.Get(GlyphA);
                if (target == null || tex == null || !target.enabled || !target.gameObject.activeInHierarchy)
                { Hide(); return; }
                Camera cam = NGUITools.FindCameraForLayer(target.gameObject.layer);
                if (cam == null) { Hide(); return; }
                Bounds b = target.bounds;
                Vector3 lo = cam.WorldToScreenPoint(b.min), hi = cam.WorldToScreenPoint(b.max);
                Vector3 m = UnityEngine.Input.mousePosition;
                float x0 = Mathf.Min(lo.x, hi.x), x1 = Mathf.Max(lo.x, hi.x);
                float y0 = Mathf.Min(lo.y, hi.y), y1 = Mathf.Max(lo.y, hi.y);
                // A 2-pixel slack keeps the badge up on the rectangle's edge; e.g. bounds from x
                // 100 to 200 keep it for mouse x 98 through 202.
                if (m.x < x0 - 2f || m.x > x1 + 2f || m.y < y0 - 2f || m.y > y1 + 2f)
                { Hide(); return; }

                Transform ui = target.transform.root;
                // The icon is a child of the target's root, so a target under another root needs a
                // new one.
                if (s_Root == null || s_UiRoot != ui)
                {
                    Hide();
                    s_UiRoot = ui;
                    s_Root = NGUITools.AddChild(ui.gameObject);
                    s_Root.name = "PortController.Badge";
                    s_Root.AddComponent(typeof(UIPanel));
                    s_Icon = Ui.AddTexture(s_Root, tex, Ui.TextureShader(),
                        SizePx * Ui.UnitsPerPixel(ui, cam), Depth);
                }
                s_Icon.mainTexture = tex;
                // 5.5 pixels in from the top right corner in screen space, then taken into the
                // root's local space.
                Vector3 tip = cam.ScreenToWorldPoint(new Vector3(x1 - 5.5f, y1 - 5.5f, 0f));
                Vector3 local = ui.InverseTransformPoint(tip);
                s_Root.transform.localPosition = new Vector3(local.x, local.y, -10f);
            }
        }
    }
}
