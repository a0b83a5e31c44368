using System;
using System.IO;
using System.Text;
using PortGraphics;
using StandIn;
using UnityEngine;
using Xunit;

// The add-on, the stand-ins and the native library keep static state, so one test runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PortGraphics.Tests
{
    // A fresh stand-in game driven as the example drives it: frames of GraphicsOptions.Tick, the
    // controller through the native stand-in's host calls, and what the library logged and the
    // game printed.
    public abstract class World : IDisposable
    {
        protected const string Settings = "portgfx.settings";
        private readonly TextWriter m_Stdout = Console.Out;
        protected readonly StringWriter Printed = new StringWriter();
        protected readonly StringBuilder Log = new StringBuilder();

        protected World()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            if (Directory.Exists(Settings)) Directory.Delete(Settings);
            File.Delete(Settings);
            // An earlier test's controller goes, and with it its keys, menu and panel.
            PortgfxHost.PortHostUnplug();
            PortgfxHost.PortHostMouse(0, 0);
            StandInGame.Load();
            Frames(1);
            Log.Clear();
            Console.SetOut(Printed);
        }

        public void Dispose()
        {
            Console.SetOut(m_Stdout);
            if (Directory.Exists(Settings)) Directory.Delete(Settings);
        }

        protected void Frames(int n)
        {
            for (int i = 0; i < n; i++) Log.Append(StandInGame.Frame(GraphicsOptions.Tick));
        }

        // The controller's state from now on, then one frame.
        protected void Pad(string buttons, float lx = 0f, float ly = 0f, float rx = 0f, float ry = 0f)
        {
            PortgfxHost.PortHostPad(PortgfxHost.Parse(buttons), lx, ly, rx, ry);
            Frames(1);
        }

        // The log since the last call.
        protected string TakeLog()
        {
            var s = Log.ToString();
            Log.Clear();
            return s;
        }

        protected static GameObject Find(string name) { return StandInGame.Find(name); }

        protected static bool Has(string name)
        {
            try { Find(name); return true; }
            catch (ArgumentException) { return false; }
        }

        protected static T Get<T>(string name) where T : Component
        {
            return Find(name).GetComponentsInChildren<T>(true)[0];
        }

        protected static Bounds PageBounds(string name)
        {
            return NGUIMath.CalculateRelativeWidgetBounds(Find("GraphicsPage").transform, Find(name).transform);
        }

        protected static string MenuName()
        {
            return Get<UILabel>("PortController.RadialMenu").text;
        }

        protected static int Count(string text, string part)
        {
            int n = 0;
            for (int i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + 1, StringComparison.Ordinal)) n++;
            return n;
        }
    }
}
