// Stands in for the game's scenes: its UI built in code for the example and the tests (a HUD root
// with camera and font, the window manager with an inventory window, the ability bar of a party of
// two, the key bindings, the options window), and the host's side of a frame: time, screen and
// mouse, the add-on's tick, the behaviours' updates, and the mouse pointing as NGUI would tell it.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace StandIn
{
    public static class StandInGame
    {
        public const int UiLayer = 5;

        public static UIRoot Root;
        public static UIWindowManager Windows;
        public static UIHudWindow Inventory;
        public static UIHudWindow Options;     // null while closed
        public static UIAbilityBar Bar;
        public static GameObject[] Party;

        private static GameObject[] s_Rows;    // each member's row of the bar
        private static UIFont s_Font;
        private static Texture2D s_Blank;      // the placeholder of the game's art
        private static GameObject s_Hovered;

        public static void Load()
        {
            UnityEngine.Object.DestroyAll();
            Screen.width = 2880;
            Screen.height = 1800;
            s_Font = new UIFont { size = 20 };
            s_Blank = new Texture2D(8, 8, TextureFormat.ARGB32, false);
            s_Hovered = null;

            var root = new GameObject("HUD") { layer = UiLayer };
            Root = root.AddComponent<UIRoot>();
            Root.minimumHeight = 720;
            Root.maximumHeight = 1200;
            root.AddComponent<UIResolutionScaler>();
            var cam = Child(root, "Camera", 0f, 0f).AddComponent<Camera>();
            cam.cullingMask = 1 << UiLayer;
            cam.gameObject.AddComponent<UICamera>();

            Windows = Child(root, "Windows", 0f, 0f).AddComponent<UIWindowManager>();
            var inventory = Child(Windows.gameObject, "Inventory", 0f, 0f);
            Inventory = inventory.AddComponent<UIHudWindow>();
            Inventory.EatsKeyInput = Inventory.EatsMouseInput = true;
            Texture(inventory, "InventoryBack", 0f, 0f, 700f, 500f, UIWidget.Pivot.Center);
            // Behind the window, a click anywhere else lands on the backdrop.
            var backdrop = Child(inventory, "Backdrop", 0f, 0f);
            backdrop.transform.localPosition = new Vector3(0f, 0f, 5f);
            Collide(backdrop, new Vector3(2000f, 1200f, 1f), Vector3.zero);
            UIEventListener.Get(backdrop).onClick = Clicked;
            for (int i = 0; i < 6; i++)
            {
                var slot = Texture(inventory, "Slot" + (i + 1), -200f + 200f * (i % 3), 100f - 200f * (i / 3), 120f, 120f, UIWidget.Pivot.Center);
                Collide(slot.gameObject, Vector3.one, Vector3.zero);
                UIEventListener.Get(slot.gameObject).onClick = Clicked;
            }
            inventory.SetActive(false);

            Bar = Child(root, "AbilityBar", 0f, -380f).AddComponent<UIAbilityBar>();
            Party = new[] { new GameObject("Aldric"), new GameObject("Mira") };
            s_Rows = new[] {
                BarRow("Aldric", new[] { "Fireball", "Heal" }, new[] { "Frost Bolt", "Shock" }, "Potion"),
                BarRow("Mira", new[] { "Arrow Rain", "Stealth" }, new[] { "Snare", "Smoke" }, "Bandage"),
            };
            Select(0);

            var keys = new List<KeyControl>[Enum.GetValues(typeof(MappedControl)).Length];
            Bind(keys, MappedControl.Pause, Key(KeyCode.Space), Key(KeyCode.P));
            Bind(keys, MappedControl.SelectAll, new KeyControl { KeyCode = KeyCode.A, CtrlKey = true });
            Bind(keys, MappedControl.PreviousCharacter, Key(KeyCode.Q));
            Bind(keys, MappedControl.NextCharacter, Key(KeyCode.E));
            Bind(keys, MappedControl.QuickSave, Key(KeyCode.F5));
            Bind(keys, MappedControl.PreviousTarget, new KeyControl { KeyCode = KeyCode.Tab, ShiftKey = true });
            Bind(keys, MappedControl.NextTarget, Key(KeyCode.Tab));
            Bind(keys, MappedControl.GameMenu, Key(KeyCode.Escape));
            // Stop has no key, and Highlight is on the middle mouse button.
            Bind(keys, MappedControl.Stop, Key(KeyCode.None));
            Bind(keys, MappedControl.Highlight, new KeyControl { KeyCode = KeyCode.Mouse2, AltKey = true });
            Bind(keys, MappedControl.Inventory, Key(KeyCode.I));
            Bind(keys, MappedControl.UIPanLeft, Key(KeyCode.LeftArrow));
            Bind(keys, MappedControl.UIPanRight, Key(KeyCode.RightArrow));
            Bind(keys, MappedControl.UIPanForward, Key(KeyCode.UpArrow));
            Bind(keys, MappedControl.UIPanBack, Key(KeyCode.DownArrow));
            GameState.Controls = new ControlMapping { Controls = keys };

            Options = null;
            // The first update scales the root to the screen.
            UnityEngine.Object.EndFrame();
        }

        // One frame of 1/60 s: the cursor becomes the mouse (bottom-left origin), the host ticks the
        // add-on, and the frame ends. Returns what the native library logged.
        public static string Frame(Action tick)
        {
            Time.frameCount++;
            // Unity's realtimeSinceStartup follows the wall clock, while here it advances by
            // exactly 1/60 s a frame, however long the frame really takes.
            Time.realtimeSinceStartup += 1f / 60f;
            int x, y;
            PortgfxHost.PortHostCursor(out x, out y);
            Input.mousePosition = new Vector3(x, Screen.height - y, 0f);
            tick();
            UnityEngine.Object.EndFrame();
            return PortgfxHost.PortHostLog();
        }

        public static void Select(int member)
        {
            UIAbilityBar.s_Selected = Party[member];
            for (int i = 0; i < s_Rows.Length; i++) s_Rows[i].SetActive(i == member);
        }

        public static void ShowInventory(bool open)
        {
            if (open) Windows.ShowWindow(Inventory);
            else Windows.HideWindow(Inventory);
        }

        // The options window on its Graphics page: a grid of the game's checkbox rows, Gamma and
        // Framerate Max side by side under it, Graphics Quality alone below them, and the tooltip
        // line at the bottom of the window.
        public static void ShowOptions()
        {
            if (Options != null) return;
            var window = Child(Windows.gameObject, "OptionsWindow", 0f, 0f);
            Options = window.AddComponent<UIHudWindow>();
            Options.PausesGame = Options.EatsKeyInput = true;
            var manager = window.AddComponent<UIOptionsManager>();
            manager.Window = window;
            Texture(window, "OptionsBack", 0f, 0f, 900f, 700f, UIWidget.Pivot.Center).transform.localPosition = new Vector3(0f, 0f, 5f);
            Texture(window, "TooltipDivider", 0f, -200f, 800f, 2f, UIWidget.Pivot.Center);

            var page = Child(window, "GraphicsPage", 0f, 0f);
            Label(page, "GraphicsTitle", "Graphics", 0f, 300f).pivot = UIWidget.Pivot.Center;
            var grid = Child(page, "Checks", -400f, 240f).AddComponent<UIGrid>();
            grid.cellHeight = 40f;
            CheckRow(grid, "VSync", "Vertical Sync", "Waits for the screen before each frame.");
            CheckRow(grid, "Occlusion", "Ambient Occlusion", "Darkens the corners where surfaces meet.");
            grid.Reposition();
            manager.GammaSlider = SliderUnit(page, "Gamma", "Graphics Gamma", -400f, 140f, 11, 0.1f, 0.5f, 0);
            manager.FrameRateMaxSlider = SliderUnit(page, "FrameRateMax", "Graphics Framerate Max", -100f, 140f, 10, 10f, 30f, 1);
            manager.QualitySlider = SliderUnit(page, "Quality", "Graphics Quality", -120f, 70f, 6, 1f, 0f, -1);

            var other = Child(window, "InterfacePage", 0f, 0f);
            Label(other, "InterfaceTitle", "Interface", 0f, 300f);
            other.SetActive(false);
            manager.Pages = new[] { page, other };
            Windows.ShowWindow(Options);
        }

        // The game destroys the options window when it closes, manager and all.
        public static void CloseOptions()
        {
            if (Options == null) return;
            Windows.HideWindow(Options);
            UnityEngine.Object.Destroy(Options.gameObject);
            Options = null;
        }

        public static GameObject Find(string name)
        {
            var go = GameObject.s_All.Find(g => g.name == name);
            if (go == null) throw new ArgumentException("no object named " + name);
            return go;
        }

        public static void Click(GameObject go)
        {
            // NGUI's UICamera sends OnPress true, then OnPress false, then OnClick, and sends
            // OnClick only when the press and the release land on the same object. A click here
            // sends OnClick alone to whatever the raycast finds under the pointer.
            UICamera.Notify(Point(go), "OnClick", null);
        }

        public static void Hover(GameObject go)
        {
            var hit = Point(go);
            if (s_Hovered != null && s_Hovered != hit) UICamera.Notify(s_Hovered, "OnHover", false);
            // NGUI sends OnHover only when the hovered object changes. Here, hovering the same
            // object again sends OnHover true once more, with no OnHover false in between.
            UICamera.Notify(hit, "OnHover", true);
            s_Hovered = hit;
        }

        public static void Slide(GameObject go, int setting)
        {
            var slider = go.GetComponentInChildren<UIOptionsSlider>();
            if (slider == null) throw new ArgumentException(go.name + " has no slider");
            slider.Setting = setting;
        }

        // The mouse moves onto the middle of the object's first collider, and NGUI's raycast there
        // says which object it is on.
        private static GameObject Point(GameObject go)
        {
            var colliders = go.GetComponentsInChildren<Collider>(false);
            if (colliders.Length == 0) throw new ArgumentException(go.name + " has no collider to point at");
            Vector3 at = NGUITools.FindCameraForLayer(go.layer).WorldToScreenPoint(colliders[0].bounds.center);
            PortgfxHost.PortHostMouse((int)Math.Round(at.x), Screen.height - (int)Math.Round(at.y));
            Input.mousePosition = new Vector3((float)Math.Round(at.x), (float)Math.Round(at.y), 0f);
            RaycastHit hit = default(RaycastHit);
            if (!UICamera.Raycast(Input.mousePosition, ref hit)) throw new ArgumentException(go.name + " is not under the mouse");
            return hit.collider.gameObject;
        }

        // One line an object: name, active or not, position and size in its root's units, a root's
        // heights, label text, checkbox state, slider setting.
        public static void Dump(GameObject go)
        {
            if (go != null) Dump(go, 0);
            else foreach (var g in GameObject.s_All.ToArray()) if (g.transform.parent == null) Dump(g, 0);
        }

        private static void Dump(GameObject go, int depth)
        {
            Transform t = go.transform, root = t.root;
            Vector3 p = root.InverseTransformPoint(t.position);
            var line = new StringBuilder().Append(' ', 2 * depth).Append(go.name);
            if (!go.activeSelf) line.Append(" (inactive)");
            line.AppendFormat(" at {0:0},{1:0}", p.x, p.y);
            if (go.GetComponent<UIWidget>() != null)
                line.AppendFormat(" size {0:0}x{1:0}", t.lossyScale.x / root.lossyScale.x, t.lossyScale.y / root.lossyScale.y);
            var ui = go.GetComponent<UIRoot>();
            if (ui != null) line.AppendFormat(" heights {0}-{1}", ui.minimumHeight, ui.maximumHeight);
            var label = go.GetComponent<UILabel>();
            if (label != null) line.Append(" \"").Append(label.text).Append('"');
            var box = go.GetComponent<UICheckbox>();
            if (box != null) line.Append(box.isChecked ? " [x]" : " [ ]");
            var slider = go.GetComponent<UIOptionsSlider>();
            if (slider != null) line.AppendFormat(" setting {0} of 0-{1}", slider.Setting, slider.Range - 1);
            Console.WriteLine(line);
            foreach (Transform child in t) Dump(child.gameObject, depth + 1);
        }

        private static void Clicked(GameObject go)
        {
            Debug.Log("Game: " + go.name + " clicked");
        }

        private static GameObject Child(GameObject parent, string name, float x, float y)
        {
            var go = NGUITools.AddChild(parent);
            go.name = name;
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go;
        }

        private static void Collide(GameObject go, Vector3 size, Vector3 center)
        {
            var collider = go.AddComponent<Collider>();
            collider.size = size;
            collider.center = center;
        }

        private static UITexture Texture(GameObject parent, string name, float x, float y, float w, float h, UIWidget.Pivot pivot)
        {
            var tex = Child(parent, name, x, y).AddComponent<UITexture>();
            tex.transform.localScale = new Vector3(w, h, 1f);
            tex.mainTexture = s_Blank;
            tex.shader = Shader.Find("Unlit/Transparent Colored");
            tex.pivot = pivot;
            return tex;
        }

        private static UILabel Label(GameObject parent, string name, string text, float x, float y)
        {
            var label = Child(parent, name, x, y).AddComponent<UILabel>();
            label.font = s_Font;
            label.text = text;
            label.pivot = UIWidget.Pivot.Left;
            label.MakePixelPerfect();
            return label;
        }

        private static void CheckRow(UIGrid grid, string name, string text, string tooltip)
        {
            var row = Child(grid.gameObject, name, 0f, 0f);
            var tag = row.AddComponent<UIOptionsTag>();
            tag.Checkbox = row.AddComponent<UICheckbox>();
            row.AddComponent<UIMultiSpriteImageButton>();
            row.AddComponent<UIOptionsTooltipTrigger>().Text = tooltip;
            Collide(row, new Vector3(300f, 24f, 1f), new Vector3(150f, 0f, 0f));
            Texture(row, "Box", 0f, 0f, 20f, 20f, UIWidget.Pivot.Left);
            tag.Label = Label(row, "Label", text, 30f, 0f);
            tag.Label.gameObject.AddComponent<GUIStringLabel>().Text = text;
        }

        // A title, a slider and its number, with the slider group on the unit's own object.
        private static UIOptionsSliderGroup SliderUnit(GameObject page, string name, string title, float x, float y,
                                                      int range, float multiplier, float add, int format)
        {
            var unit = Child(page, name, x, y);
            unit.AddComponent<UIOptionsSliderTag>();
            var group = unit.AddComponent<UIOptionsSliderGroup>();
            Label(unit, "Title", title, 0f, 15f).gameObject.AddComponent<GUIStringLabel>().Text = title;
            var slider = Texture(unit, "Slider", 0f, -10f, 200f, 10f, UIWidget.Pivot.Left).gameObject;
            Collide(slider, Vector3.one, new Vector3(0.5f, 0f, 0f));
            slider.AddComponent<UIOptionsTooltipTrigger>().Text = "Sets the " + title + ".";
            group.Slider = slider.AddComponent<UIOptionsSlider>();
            group.Slider.Range = range;
            group.NumberLabel = Label(unit, "Value", "000", 210f, -10f);
            group.NumberMultiplier = multiplier;
            group.NumberAdd = add;
            group.FormatString = new GUIDatabaseString { StringID = format };
            return group;
        }

        // A member's row: a set of abilities with a sub-row of spells, and a set of an item and a
        // disabled ability.
        private static GameObject BarRow(string member, string[] abilities, string[] spells, string item)
        {
            var row = Child(Bar.gameObject, member + "Bar", 0f, 0f);
            var top = ButtonSet(row, "Abilities", 0, -250f, 0f);
            var sub = ButtonSet(row, "Spells", 1, -250f, 70f);
            var items = ButtonSet(row, "Items", 0, 100f, 0f);
            foreach (var name in abilities) Button(top, name).TargetAbility = new GenericAbility(name);
            foreach (var name in spells) Button(sub, name).TargetAbility = new GenericAbility(name);
            var opener = Button(top, "Spells");
            opener.SubrowSets = new[] { sub };
            opener.Label = Label(opener.gameObject, "Label", "Spells", -20f, -30f);
            Button(items, item).TargetAnyItem = new Item { Name = item };
            var rest = Button(items, "Rest");
            rest.TargetAbility = new GenericAbility("Rest");
            rest.Disabled = true;
            sub.gameObject.SetActive(false);
            return row;
        }

        private static UIAbilityBarButtonSet ButtonSet(GameObject row, string name, int level, float x, float y)
        {
            var set = Child(row, name, x, y).AddComponent<UIAbilityBarButtonSet>();
            set.SubLevel = level;
            set.Label = Label(set.gameObject, "Label", name, -20f, 35f);
            return set;
        }

        private static UIAbilityBarButton Button(UIAbilityBarButtonSet set, string name)
        {
            var button = Child(set.gameObject, name, 50f * set.ButtonCount, 0f).AddComponent<UIAbilityBarButton>();
            button.Owner = set;
            button.Icon = Texture(button.gameObject, "Icon", 0f, 0f, 40f, 40f, UIWidget.Pivot.Center);
            return button;
        }

        private static KeyControl Key(KeyCode code)
        {
            return new KeyControl { KeyCode = code };
        }

        private static void Bind(List<KeyControl>[] keys, MappedControl control, params KeyControl[] bound)
        {
            keys[(int)control] = new List<KeyControl>(bound);
        }
    }
}
