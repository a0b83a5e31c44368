using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PortGraphics
{
    public static partial class PortController
    {
        // While a window that takes input is focused, the d-pad moves the
        // cursor to the nearest clickable control in the pressed direction;
        // a held direction repeats.
        private static class Snap
        {
            /// <summary>
            /// The first repeat comes 0.35 s after the press, then one every 0.14 s.
            /// </summary>
            private const float RepeatDelay = 0.35f;
            private const float RepeatStep = 0.14f;
            private const float MinStep = 4f;   // pixels: what one step must reach
            /// <summary>
            /// Example: ahead 100 px and across 30 scores 175, so a control straight ahead at 150
            /// px wins.
            /// </summary>
            private const float Across = 2.5f;  // what leaving the line costs

            /// <summary>
            /// Screen directions with y up, in the same order as DirBits.
            /// </summary>
            private static readonly Vector2[] Dirs =
                { new Vector2(0, 1), new Vector2(0, -1), new Vector2(-1, 0), new Vector2(1, 0) };
            private static readonly int[] DirBits = { PadUp, PadDown, PadLeft, PadRight };

            /// <summary>
            /// Looked up once. A missing field throws, and Tick reports it.
            /// </summary>
            private static FieldInfo s_Windows;
            private static readonly List<UIHudWindow> s_Focused = new List<UIHudWindow>();
            private static bool s_On;
            private static int s_Dir = -1;
            private static float s_RepeatAt;

            // Where the last step put the cursor; used for the next step while
            // it is recent, since the mouse position may not have caught up.
            private static Vector2 s_Aim;
            /// <summary>
            /// Starts far in the past so the first step reads the real mouse. A step's aim is
            /// reused for 2 frames because the warp may not show in Input.mousePosition until then.
            /// </summary>
            private static int s_AimFrame = -100;
            private static Collider s_Target;        // what A presses

            public static bool On => s_On;

            public static void Reset()
            {
                // The library is told only when snapping was on, as in Tick's transition.
                if (s_On) PortPadSnap(0);
                s_On = false;
                s_Dir = -1;
                s_Target = null;
                Badge.Hide();
            }

            public static void Tick(int b, int down, bool menuOpen)
            {
                // Off while the radial menu is open, so the d-pad buttons press their commands
                // again.
                bool on = !menuOpen && FindFocused();
                if (on != s_On)
                {
                    s_On = on;
                    // The native side is told only on a change, and a pending repeat is dropped.
                    PortPadSnap(on ? 1 : 0);
                    s_Dir = -1;
                    if (!on) s_Target = null;
                }
                if (!s_On) { Badge.Hide(); return; }

                float now = Time.realtimeSinceStartup;
                int dir = -1;
                // A new press wins over a held one. If several are pressed on one tick, the order
                // is up, down, left, right.
                for (int i = 0; i < DirBits.Length; i++) if ((down & DirBits[i]) != 0) { dir = i; break; }
                if (dir >= 0) { s_Dir = dir; s_RepeatAt = now + RepeatDelay; }
                else if (s_Dir >= 0 && (b & DirBits[s_Dir]) != 0)
                {
                    // Repeats only while the same direction is still held. Letting go ends them.
                    if (now >= s_RepeatAt) { dir = s_Dir; s_RepeatAt = now + RepeatStep; }
                }
                else s_Dir = -1;

                if (dir >= 0) Move(dir);
                Badge.Tick(s_Target);
            }

            // Whether a focused window of the kind that takes input is open;
            // collects those windows.
            private static bool FindFocused()
            {
                s_Focused.Clear();
                var wm = UIWindowManager.Instance;
                if (wm == null) return false;
                if (s_Windows == null)
                {
                    s_Windows = typeof(UIWindowManager).GetField("m_Windows",
                        BindingFlags.Instance | BindingFlags.NonPublic);
                    if (s_Windows == null) throw new System.InvalidOperationException("UIWindowManager has no m_Windows");
                }
                var windows = (List<UIHudWindow>)s_Windows.GetValue(wm);
                if (windows == null) return false;
                foreach (var w in windows)
                {
                    if (w == null || !wm.IsFocused(w)) continue;
                    // Only windows that block play or input count. Merely focused plain windows
                    // leave the d-pad alone.
                    if (w.PausesGame || w.HidesHud || w.DimsBackground || w.EatsKeyInput || w.EatsMouseInput ||
                        w.MessageBox || w is UIConversationManager)
                        s_Focused.Add(w);
                }
                return s_Focused.Count > 0;
            }

            private static void Move(int dir)
            {
                // Where the last step put the cursor, while it is recent; the
                // mouse otherwise.
                Vector2 cur = (Time.frameCount - s_AimFrame <= 2)
                    ? s_Aim : new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                Vector2 d = Dirs[dir];
                float sw = Screen.width, sh = Screen.height;

                // The nearest clickable whose centre is within the screen and
                // ahead of the cursor; across counts as further away than it is.
                float best = float.MaxValue;
                Collider target = null;
                Vector2 hit = Vector2.zero;
                foreach (UIHudWindow w in s_Focused)
                {
                    foreach (Collider c in w.GetComponentsInChildren(typeof(Collider)))
                    {
                        if (!c.enabled || !Clickable(c.gameObject)) continue;
                        Camera cam = NGUITools.FindCameraForLayer(c.gameObject.layer);
                        if (cam == null) continue;
                        Bounds bd = c.bounds;
                        Vector3 lo = cam.WorldToScreenPoint(bd.min), hi = cam.WorldToScreenPoint(bd.max);
                        Vector3 cen = cam.WorldToScreenPoint(bd.center);
                        // Tiny colliders, and ones that cover most of the screen,
                        // are not controls to step to.
                        float w0 = Mathf.Abs(hi.x - lo.x), h0 = Mathf.Abs(hi.y - lo.y);
                        // Example on 1920×1080: a 1000×600 collider is skipped as a backdrop, but
                        // 1000×500 is kept.
                        if (w0 < 2f || h0 < 2f || (w0 > sw * 0.5f && h0 > sh * 0.5f)) continue;
                        // The cursor is warped to the centre, so the centre must be on screen.
                        if (cen.x < 0f || cen.y < 0f || cen.x >= sw || cen.y >= sh) continue;
                        float fx = cen.x - cur.x, fy = cen.y - cur.y, ahead = fx * d.x + fy * d.y;
                        // Must lie at least 4 px along the direction, so the control under the
                        // cursor is not picked again.
                        if (ahead < MinStep) continue;
                        float across = fx * d.y - fy * d.x;
                        float score = ahead + Across * Mathf.Abs(across);
                        // The cheap score test comes first. The raycast runs only for a candidate
                        // that would win.
                        if (score >= best) continue;
                        // A control covered by another is not in reach.
                        if (!Reaches(c, cen)) continue;
                        best = score; target = c; hit = new Vector2(cen.x, cen.y);
                    }
                }
                if (target == null) return;
                s_Target = target;
                // s_Aim stays in Unity's bottom-left screen space. Only the warp flips y: with
                // height 1080, y 1000 becomes 80.
                s_Aim = hit; s_AimFrame = Time.frameCount;
                // The port's (0,0) is the top left of the screen.
                PortPadWarp((int)Mathf.Round(hit.x), Screen.height - (int)Mathf.Round(hit.y),
                            Screen.width, Screen.height);
            }

            // Whether NGUI's own raycast at the point hits the collider or one
            // of its children. UICamera.Raycast changes the current camera, so
            // it is put back.
            private static bool Reaches(Collider c, Vector3 at)
            {
                RaycastHit h = default(RaycastHit);
                var probe = UICamera.currentCamera;
                bool hit = UICamera.Raycast(new Vector3(at.x, at.y, 0f), ref h);
                // Put back so NGUI's own event handling sees the camera it set.
                UICamera.currentCamera = probe;
                return hit && h.collider != null
                    && (h.collider == c || h.collider.transform.IsChildOf(c.transform));
            }

            private static bool Clickable(GameObject go)
            {
                foreach (Component cp in go.GetComponents(typeof(MonoBehaviour)))
                {
                    var mb = cp as MonoBehaviour;
                    if (mb == null || !mb.enabled) continue;
                    var el = mb as UIEventListener;
                    // A listener counts only when one of its delegates is set.
                    if (el != null) { if (el.onClick != null || el.onPress != null || el.onDoubleClick != null) return true; }
                    else
                    {
                        System.Type t = mb.GetType();
                        bool r;
                        if (!s_Handlers.TryGetValue(t, out r))
                        {
                            // Reflection results are cached per type.
                            r = Handles(t, "OnClick") || Handles(t, "OnPress") || Handles(t, "OnDoubleClick");
                            s_Handlers[t] = r;
                        }
                        if (r) return true;
                    }
                }
                return false;
            }

            private static readonly Dictionary<System.Type, bool> s_Handlers = new Dictionary<System.Type, bool>();

            // Whether the type or a base below MonoBehaviour declares a method
            // of that name, which NGUI calls by message.
            private static bool Handles(System.Type t, string name)
            {
                // DeclaredOnly at each level, stopping below MonoBehaviour, so Unity's own members
                // are never counted.
                for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    if (t.GetMember(name, MemberTypes.Method, BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Length != 0)
                        return true;
                return false;
            }
        }
    }
}
