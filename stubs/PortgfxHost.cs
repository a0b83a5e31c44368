// Declares the host's own calls into the stand-in of the native library portgfx (portgfx/portgfx.c):
// the controller plugged in, moved or unplugged, the mouse, the cursor, and the library's log.
using System;
using System.Runtime.InteropServices;

namespace StandIn
{
    public static class PortgfxHost
    {
        // The controller's buttons in the order of the bits PortPadRead returns.
        public static readonly string[] Buttons = {
            "A", "B", "X", "Y", "LB", "RB", "LT", "RT", "Up", "Down", "Left", "Right", "Menu", "View", "L3", "R3",
        };

        [DllImport("portgfx")]
        public static extern void PortHostPad(int buttons, float lx, float ly, float rx, float ry);

        [DllImport("portgfx")]
        public static extern void PortHostUnplug();

        // x and y from the top left of the screen.
        [DllImport("portgfx")]
        public static extern void PortHostMouse(int x, int y);

        [DllImport("portgfx")]
        public static extern void PortHostCursor(out int x, out int y);

        [DllImport("portgfx")]
        public static extern string PortHostLog();

        // Names joined by + (A+LT), or - for none.
        public static int Parse(string names)
        {
            if (names == "-") return 0;
            int bits = 0;
            foreach (var name in names.Split('+'))
            {
                int i = Array.IndexOf(Buttons, name);
                if (i < 0) throw new ArgumentException("no button named " + name);
                bits |= 1 << i;
            }
            return bits;
        }
    }
}
