using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace PortGraphics
{
    /// <summary>
    /// Adds the settings of the port to the Graphics page of the game's options window: a checkbox row for
    /// each setting in <see cref="Rows"/> and a sharpening slider.
    ///
    /// Every Tick checks whether an options manager is open and its Graphics page is shown. Once the page
    /// has been active for two ticks, the rows and the slider are built, once for each manager.
    ///
    /// The checkbox rows copy the Graphics page's own checkbox rows, and the slider copies the Graphics
    /// Gamma slider. The values are read and saved through PortGfxGet and PortGfxSet immediately.
    /// </summary>
    public static class GraphicsOptions
    {
        [DllImport("portgfx", CallingConvention = CallingConvention.StdCall)]
        private static extern int PortGfxGet(int id);
        [DllImport("portgfx", CallingConvention = CallingConvention.StdCall)]
        private static extern int PortGfxSet(int id, int value);
        [DllImport("portgfx", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern void PortGfxFail(string message);

        /// <summary>A checkbox row added at run time: the label and tooltip it shows, and the setting it stands for.</summary>
        private sealed class CheckRow
        {
            public int Id;                   // the setting
            public string Label;
            public string Tooltip;
            public UICheckbox Box;           // the checkbox of the copied row

            public CheckRow(int id, string label, string tooltip)
            {
                Id = id;
                Label = label;
                Tooltip = tooltip;
            }
        }

        /// <summary>
        /// The checkbox rows added at run time, in page order. Each row copies the first checkbox row of the
        /// Graphics page's grid. A label ending in "(Restart)" marks a setting that is applied the next time
        /// the game starts.
        /// </summary>
        private static readonly CheckRow[] Rows =
        {
            new CheckRow(Upscaling, "MetalFX Upscaling",
                "Upscales the game image to the resolution of the screen with Apple MetalFX. When this is " +
                "off, the image is stretched with bilinear filtering."),
            new CheckRow(Hdr, "HDR Output",
                "Shows the game with HDR and GT7 tone mapping on a screen that has HDR. When this is off, " +
                "the game is shown in standard dynamic range."),
            new CheckRow(Anisotropic, "16x Anisotropic Filtering",
                "Uses 16x anisotropic filtering for the textures of the game, so that surfaces seen at an " +
                "angle stay sharp."),
            new CheckRow(Shadows, "Supersampled Shadows (Restart)",
                "Draws the dynamic shadows of characters at 4 times the resolution in each direction. A " +
                "change takes effect when you start the game again."),
            new CheckRow(FloatTargets, "32-bit Render Targets (Restart)",
                "Keeps the intermediate images of the game in 32-bit float, for more precise blending. A " +
                "change takes effect when you start the game again."),
        };

        private const int Upscaling = 0;
        private const int Sharpness = 1;
        private const int Hdr = 2;
        private const int Anisotropic = 3;
        private const int Shadows = 4;
        private const int FloatTargets = 5;

        /// <summary>RCAS runs at 0 to 8, and 8 is the sharpest.</summary>
        private const int SharpnessMax = 8;

        /// <summary>
        /// The largest cell height the checkbox grid keeps, so that the added rows take as little of the
        /// page as they can.
        /// </summary>
        private const float RowStep = 30f;

        private const string SharpnessLabel = "RCAS Sharpening";
        private const string SharpnessTooltip =
            "Sharpens the final image with AMD FidelityFX RCAS. 0 turns sharpening off; 1 to 8 set the " +
            "strength, and 8 is the sharpest.";

        private const string RowPrefix = "PortGraphics.";

        private static UIOptionsManager s_Manager;
        private static UIOptionsSliderGroup s_SharpnessGroup;
        private static bool s_Updating;
        private static int s_ActiveTicks;

        public static void Tick()
        {
            // UiScale.Tick catches its own failures, so they do not stop this Tick.
            UiScale.Tick();
            PortController.Tick();

            try
            {
                var manager = UIOptionsManager.Instance;
                if (manager == null)
                {
                    // A closed manager is forgotten, so the next one gets its own rows.
                    s_Manager = null;
                    return;
                }
                // This manager already has the rows.
                if (manager == s_Manager)
                    return;
                var page = GraphicsPage(manager);
                if (!page.activeInHierarchy)
                {
                    // Hiding the page starts the count again.
                    s_ActiveTicks = 0;
                    return;
                }
                // The page must be active on two ticks in a row. The first active tick only
                // counts.
                if (++s_ActiveTicks < 2)
                    return;
                // A Build that throws is undone, so the next tick tries it again on the page as the
                // game made it.
                var undo = Undo(page.transform);
                try
                {
                    Build(manager, page);
                }
                catch
                {
                    undo();
                    throw;
                }
                // Set only after Build returns, so a Build that throws is tried again on the next
                // tick. The next manager counts its own two active ticks.
                s_Manager = manager;
                s_ActiveTicks = 0;
            }
            catch (Exception ex)
            {
                Fail("Tick", ex);
            }
        }

        /// <summary>Sends the failure to the log of the port.</summary>
        private static void Fail(string where, Exception ex)
        {
            // For example, "PortGraphics.Tick: " followed by the exception with its stack trace.
            PortGfxFail(RowPrefix + where + ": " + ex);
        }

        /// <summary>The page of the options manager that the Graphics Quality slider is on.</summary>
        private static GameObject GraphicsPage(UIOptionsManager mgr)
        {
            if (mgr.QualitySlider == null)
                throw new InvalidOperationException("UIOptionsManager has no QualitySlider");
            // The first page in Pages holding the slider wins. Null pages are skipped.
            foreach (var page in mgr.Pages)
                if (page != null && mgr.QualitySlider.transform.IsChildOf(page.transform))
                    return page;
            throw new InvalidOperationException("no page of UIOptionsManager holds the Graphics Quality slider");
        }

        /// <summary>
        /// What puts the page back as it is now: the copies made since go, and every transform and grid
        /// of the page gets its position and cell height back.
        /// </summary>
        private static Action Undo(Transform page)
        {
            var positions = new Dictionary<Transform, Vector3>();
            foreach (var t in page.GetComponentsInChildren<Transform>(true))
                positions[t] = t.localPosition;
            var grids = page.GetComponentsInChildren<UIGrid>(true);
            var cellHeights = Array.ConvertAll(grids, g => g.cellHeight);
            return () =>
            {
                foreach (var t in page.GetComponentsInChildren<Transform>(true))
                    if (!positions.ContainsKey(t) && t.name.StartsWith(RowPrefix, StringComparison.Ordinal))
                        UnityEngine.Object.DestroyImmediate(t.gameObject);
                foreach (var p in positions)
                    p.Key.localPosition = p.Value;
                for (int i = 0; i < grids.Length; i++)
                    grids[i].cellHeight = cellHeights[i];
            };
        }

        /// <summary>Where a transform is, in the page's own space, so positions do not depend on how the window is laid out.</summary>
        private static Vector3 PagePos(Transform page, Transform t)
        {
            return page.InverseTransformPoint(t.position);
        }

        /// <summary>Puts a transform at a position given in the page's own space.</summary>
        private static void SetPagePos(Transform page, Transform t, Vector3 p)
        {
            t.position = page.TransformPoint(p);
        }

        /// <summary>The widget bounds of a transform, in the page's own space.</summary>
        private static Bounds PageBounds(Transform page, Transform t)
        {
            return NGUIMath.CalculateRelativeWidgetBounds(page, t);
        }

        /// <summary>
        /// The grid of the page that holds the most checkbox rows, so the rows added here go where the
        /// page's own rows go. The first checkbox row of that grid is the template.
        /// </summary>
        private static UIGrid CheckGrid(Transform page, out UIOptionsTag template)
        {
            UIGrid best = null;
            int bestRows = 0;
            template = null;
            foreach (var grid in page.GetComponentsInChildren<UIGrid>(true))
            {
                int rows = 0;
                UIOptionsTag first = null;
                // Only direct children of the grid count as rows.
                foreach (Transform cell in grid.transform)
                {
                    var row = cell.GetComponent<UIOptionsTag>();
                    if (row == null || row.Checkbox == null || row.Label == null)
                        continue;
                    if (first == null)
                        first = row;
                    rows++;
                }
                // Only a strictly larger count wins, so of grids with equal rows the first one
                // found is kept.
                if (rows > bestRows)
                {
                    best = grid;
                    bestRows = rows;
                    template = first;
                }
            }
            // One checkbox row is not taken as the grid.
            if (bestRows < 2)
                throw new InvalidOperationException("the Graphics page has no grid of checkbox rows");
            return best;
        }

        /// <summary>The bounds of the options window's tooltip divider, in the page's own space.</summary>
        private static Bounds TooltipLine(UIOptionsManager mgr, Transform page)
        {
            // The first transform named TooltipDivider in the window is used, inactive ones
            // included.
            foreach (var t in mgr.Window.GetComponentsInChildren<Transform>(true))
            {
                if (t.name != "TooltipDivider")
                    continue;
                return PageBounds(page, t);
            }
            throw new InvalidOperationException("the options window has no TooltipDivider");
        }

        private static void Build(UIOptionsManager mgr, GameObject pageGo)
        {
            var page = pageGo.transform;

            // A Build on a page that already has copies named with RowPrefix stops here, so no row
            // is added twice.
            foreach (var t in page.GetComponentsInChildren<Transform>(true))
                if (t.name.StartsWith(RowPrefix, StringComparison.Ordinal))
                    throw new InvalidOperationException("the Graphics page already has the rows of the port");

            UIOptionsTag template;
            var grid = CheckGrid(page, out template);
            var tooltipLine = TooltipLine(mgr, page);

            // Taken before any row is added. This is the grid's lowest y, and the page below the
            // grid starts there.
            float oldGridBottom = PageBounds(page, grid.transform).min.y;
            for (int i = 0; i < Rows.Length; i++)
                AddCheckRow(grid.transform, template, Rows[i], i);

            // The grid's cells are kept at most RowStep tall, and the grid places its rows again.
            if (grid.cellHeight > RowStep)
                grid.cellHeight = RowStep;
            grid.Reposition();

            // The rest of the page below the grid moves down by as much as the grid has grown,
            // and must still end above the tooltip line.
            float gridBottom = PageBounds(page, grid.transform).min.y;
            // How far the grid has grown downward. For example, a bottom of -200 that becomes -350
            // after five 30-unit rows gives 150. When the grid ends higher than before, nothing is
            // moved.
            float grown = oldGridBottom - gridBottom;
            float lowest = float.MaxValue;
            foreach (Transform child in page)
            {
                if (child == grid.transform)
                    continue;   // Reposition has placed the grid's own rows
                var b = PageBounds(page, child);
                if (b.size == Vector3.zero)
                    continue;   // a child with no size shows nothing
                if (b.max.y >= oldGridBottom)
                    continue;   // what reaches above the grid's old bottom stays where it is
                if (grown > 0f)
                    SetPagePos(page, child, PagePos(page, child) - new Vector3(0f, grown, 0f));
                lowest = Mathf.Min(lowest, b.min.y - grown);
            }
            // Page y grows upward, so everything moved must end strictly above the top of the
            // tooltip line. With nothing below the grid, lowest stays at float.MaxValue and
            // passes.
            if (lowest <= tooltipLine.max.y)
                throw new InvalidOperationException(
                    "the Graphics page with the rows of the port goes below the tooltip line (" + lowest +
                    " <= " + tooltipLine.max.y + ")");

            // Graphics Quality moves to the left end of the tooltip line. The sharpening slider, a copy of
            // Graphics Gamma, goes to its right at the same height, as far from it as Graphics Framerate Max
            // is from Graphics Gamma, and must end within the tooltip line.
            var qualityUnit = SliderUnit(page, mgr.QualitySlider.transform);
            var gammaUnit = SliderUnit(page, mgr.GammaSlider.transform);
            var fpsUnit = SliderUnit(page, mgr.FrameRateMaxSlider.transform);
            var qualityB = PageBounds(page, qualityUnit);
            var gammaB = PageBounds(page, gammaUnit);
            var fpsB = PageBounds(page, fpsUnit);

            // Moves Quality so that its left edge meets the left edge of the tooltip line.
            float dx = tooltipLine.min.x - qualityB.min.x;
            SetPagePos(page, qualityUnit,
                PagePos(page, qualityUnit) + new Vector3(dx, 0f, 0f));

            var gammaPos = PagePos(page, gammaUnit);
            float fpsGap = fpsB.min.x - gammaB.max.x;
            // Puts the copy's pivot where its left edge lands one Framerate Max gap to the right
            // of the moved Quality unit. For example, Quality's new right edge 100, gap 20, and
            // Gamma's left edge 10 left of its pivot give a pivot of 130 and a left edge of 120.
            float sharpnessX = qualityB.max.x + dx + fpsGap - (gammaB.min.x - gammaPos.x);
            // The right edge of the copy, at the same offset from the pivot as Gamma's.
            float sharpnessRight = sharpnessX + (gammaB.max.x - gammaPos.x);
            if (sharpnessRight > tooltipLine.max.x)
                throw new InvalidOperationException(
                    "the sharpening slider does not fit to the right of Graphics Quality (Graphics Quality " +
                    (qualityB.min.x + dx) + " to " + (qualityB.max.x + dx) + ", slider " +
                    (sharpnessX + gammaB.min.x - gammaPos.x) + " to " + sharpnessRight +
                    ", tooltip line " + tooltipLine.min.x + " to " + tooltipLine.max.x + ")");
            AddSharpness(page, gammaUnit,
                new Vector3(sharpnessX, PagePos(page, qualityUnit).y, gammaPos.z));

            // Every row's Box and the sharpening group must exist by now, or Refresh fails. Each
            // Build points the shared rows at the latest manager's controls.
            Refresh();
            Debug.Log("PortGraphics: " + Rows.Length +
                " checkbox rows and the sharpening slider are on the Graphics page; the sliders moved down " +
                grown + " units");
        }

        /// <summary>
        /// The highest ancestor under the page that holds only this slider, so that its title, slider and
        /// tooltip trigger all move together.
        /// </summary>
        private static Transform SliderUnit(Transform page, Transform group)
        {
            var t = group;
            // Climbs while the parent holds exactly one slider group, counting inactive ones, and
            // never reaches the page itself.
            while (t.parent != null && t.parent != page && t.parent.GetComponentsInChildren<UIOptionsSliderGroup>(true).Length == 1)
                t = t.parent;
            return t;
        }

        /// <summary>Takes the game's option tags, slider tags, string labels and tooltip triggers off a copy.</summary>
        private static void Detach(GameObject go)
        {
            foreach (var tag in go.GetComponentsInChildren<UIOptionsTag>(true))
                UnityEngine.Object.DestroyImmediate(tag);
            foreach (var tag in go.GetComponentsInChildren<UIOptionsSliderTag>(true))
                UnityEngine.Object.DestroyImmediate(tag);
            foreach (var label in go.GetComponentsInChildren<GUIStringLabel>(true))
                UnityEngine.Object.DestroyImmediate(label);
            foreach (var trig in go.GetComponentsInChildren<UIOptionsTooltipTrigger>(true))
                UnityEngine.Object.DestroyImmediate(trig);
        }

        private static GameObject Copy(GameObject src, Transform parent, string name)
        {
            var go = (GameObject)UnityEngine.Object.Instantiate(src);
            // The RowPrefix name is what Build looks for to find rows that were already added.
            go.name = RowPrefix + name;
            go.transform.parent = parent;
            // Parented beside the source with its local transform, so the copy starts exactly on
            // it. The grid or SetPagePos places it afterwards.
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            return go;
        }

        private static void AddTooltip(GameObject go, string text)
        {
            // Every collider of the copy shows the tooltip, so hovering anywhere on it shows the text.
            foreach (var collider in go.GetComponentsInChildren<Collider>(true))
                UIEventListener.Get(collider.gameObject).onHover +=
                    (g, over) => { if (over) UIOptionsTooltip.Show(text); };
        }

        private static void AddCheckRow(Transform grid, UIOptionsTag template, CheckRow row, int index)
        {
            // The index gives names such as "PortGraphics.0".
            var go = Copy(template.gameObject, grid, index.ToString());
            var tag = go.GetComponent<UIOptionsTag>();
            if (tag == null || tag.Checkbox == null || tag.Label == null)
                throw new InvalidOperationException("the copy of a checkbox row has no UIOptionsTag, checkbox or label");
            var box = tag.Checkbox;
            var labelWidget = tag.Label;
            // Instantiate remaps only references inside the copy. A checkbox or label outside it
            // would still be the template's, and the edits below would change the game's own row.
            if (!box.transform.IsChildOf(go.transform) || !labelWidget.transform.IsChildOf(go.transform))
                throw new InvalidOperationException("the checkbox or label of a checkbox row is not part of the row");

            // Detach destroys the UIOptionsTag, so the checkbox and label are read from it first.
            Detach(go);
            labelWidget.text = row.Label;
            // The copied checkbox reports only to the port.
            box.eventReceiver = null;
            box.functionName = null;
            // Assigned rather than added, so OnCheck is the only state handler.
            box.onStateChange = (sender, state) => OnCheck(row, state);
            row.Box = box;

            AddTooltip(go, row.Tooltip);
            var multibutton = go.GetComponent<UIMultiSpriteImageButton>();
            if (multibutton == null)
                throw new InvalidOperationException("the copy of a checkbox row has no UIMultiSpriteImageButton");
        }

        private static void AddSharpness(Transform page, Transform gammaUnit, Vector3 pos)
        {
            // The Gamma slider brings its title, trough, handle and value label.
            var go = Copy(gammaUnit.gameObject, gammaUnit.parent, "sharpness");
            // Searches only active children, unlike the other lookups here.
            var group = go.GetComponentInChildren<UIOptionsSliderGroup>();
            if (group == null || group.Slider == null)
                throw new InvalidOperationException("the copy of the Gamma slider has no slider group");
            UILabel title = null;
            // The title is the last UILabel that is not the number label.
            foreach (var label in go.GetComponentsInChildren<UILabel>(true))
                if (label != group.NumberLabel)
                    title = label;
            if (title == null)
                throw new InvalidOperationException("the copy of the Gamma slider has no title");

            Detach(go);
            SetPagePos(page, go.transform, pos);
            title.text = SharpnessLabel;
            // The copy gets the range, number format and handlers of the sharpening setting.
            group.OnChanged = null;
            group.Slider.OnChanged = null;
            // SharpnessMax + 1 is 9, for the values 0 to 8.
            group.Slider.Range = SharpnessMax + 1;
            group.Slider.SpotTooltipStrings = null;
            // With a multiplier of 1 and an add of 0, the number shown equals the setting.
            group.NumberMultiplier = 1f;
            group.NumberAdd = 0f;
            group.FormatString = new GUIDatabaseString();
            group.FormatString.StringID = -1;
            group.Slider.OnChanged = (sender, setting) => OnSharpness(setting);
            s_SharpnessGroup = group;

            AddTooltip(go, SharpnessTooltip);
        }

        /// <summary>Shows the saved settings in the rows.</summary>
        private static void Refresh()
        {
            // Setting isChecked and Setting fires the change handlers. The flag keeps them from
            // saving the values that were just read back.
            s_Updating = true;
            try
            {
                foreach (var row in Rows)
                    row.Box.isChecked = PortGfxGet(row.Id) != 0;
                s_SharpnessGroup.Slider.Setting = PortGfxGet(Sharpness);
            }
            finally
            {
                // Cleared even when a read throws, so the handlers do not stay muted.
                s_Updating = false;
            }
        }

        private static void OnCheck(CheckRow row, bool state)
        {
            try
            {
                if (s_Updating)
                    return;
                Save(row.Id, state ? 1 : 0);
            }
            catch (Exception ex)
            {
                Fail("OnCheck", ex);
            }
        }

        private static void OnSharpness(int setting)
        {
            try
            {
                if (s_Updating)
                    return;
                Save(Sharpness, setting);
            }
            catch (Exception ex)
            {
                Fail("OnSharpness", ex);
            }
        }

        private static void Save(int id, int value)
        {
            // Only a result of 0 counts as a failure.
            if (PortGfxSet(id, value) != 0)
                return;
            // Puts the controls back to the saved values. The muted handlers keep this from
            // calling Save again.
            Refresh();
            UIWindowManager.ShowMessageBox(UIMessageBox.ButtonStyle.OK, "Graphics",
                "The graphics setting could not be saved, so it was not changed. The log of the port has " +
                "the cause.");
        }

        /// <summary>
        /// Limits the height of every NGUI root to the height of the screen divided by the pixel scale of
        /// the port, within the heights the game gave the root.
        /// </summary>
        private static class UiScale
        {
            [DllImport("portgfx", CallingConvention = CallingConvention.StdCall)]
            private static extern int PortGfxPixelScale();

            /// <summary>An NGUI root, the heights the game gave it, and what the port has set them to.</summary>
            private sealed class Root
            {
                public UIRoot Ui;
                public int Min;
                public int Max;
                public int SetMin;
                public int SetMax;
            }

            private static readonly List<Root> s_Roots = new List<Root>();
            private static int s_Scale;

            public static void Tick()
            {
                try
                {
                    // Read once. A scale of 0 is asked for again on every tick, and a scale of 1
                    // or less leaves every root alone.
                    if (s_Scale == 0)
                        s_Scale = PortGfxPixelScale();
                    if (s_Scale <= 1)
                        return;
                    var roots = UIRoot.list;
                    if (roots == null)
                        return;
                    // Drops roots that have been destroyed since the last tick.
                    s_Roots.RemoveAll(Gone);
                    // For example, a 2160 screen at scale 2 gives 1080. It is never less than 2.
                    int height = Mathf.Max(2, Screen.height / s_Scale);
                    foreach (var ui in roots)
                    {
                        if (ui == null)
                            continue;
                        var root = Find(ui);
                        if (root == null)
                        {
                            root = new Root();
                            root.Ui = ui;
                            root.Min = ui.minimumHeight;
                            root.Max = ui.maximumHeight;
                            root.SetMin = int.MinValue;
                            root.SetMax = int.MinValue;
                            s_Roots.Add(root);
                        }
                        else
                        {
                            // A height the port did not set is the game's own.
                            if (ui.maximumHeight != root.SetMax)
                                root.Max = ui.maximumHeight;
                            if (ui.minimumHeight != root.SetMin)
                                root.Min = ui.minimumHeight;
                        }
                        // Never above the game's maximum, and never under its minimum unless the root has a
                        // fixed size.
                        int rootHeight = height;
                        // A maximum of 0 or less leaves the screen height unbounded from above.
                        if (root.Max > 0)
                            rootHeight = Mathf.Min(rootHeight, root.Max);
                        // A fixed-size root is not raised to the game's minimum.
                        if (ui.scalingStyle != UIRoot.Scaling.FixedSize)
                            rootHeight = Mathf.Max(rootHeight, root.Min);
                        // Keeps the minimum at or under the maximum, even for a fixed-size root
                        // whose minimum is above the screen height.
                        int minimum = Mathf.Min(root.Min, rootHeight);
                        // Writes and reapplies the scalers only on a change, not on every tick.
                        if (ui.maximumHeight != rootHeight || ui.minimumHeight != minimum)
                        {
                            ui.maximumHeight = rootHeight;
                            ui.minimumHeight = minimum;
                            root.SetMax = rootHeight;
                            root.SetMin = minimum;
                            foreach (UIResolutionScaler scaler in ui.GetComponentsInChildren(typeof(UIResolutionScaler), true))
                                scaler.Apply();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Fail("UiScale", ex);
                }
            }

            private static Root Find(UIRoot u)
            {
                foreach (var root in s_Roots)
                    if (root.Ui == u)
                        return root;
                return null;
            }

            private static bool Gone(Root r)
            {
                return r.Ui == null;
            }
        }
    }
}
