using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PortGraphics
{
    // Reads a game controller through the port's native library and turns it
    // into the game's own key bindings. The left trigger opens a radial menu of
    // the ability bar, holding View shows a help panel and tapping it opens the
    // inventory, and while a window is focused the d-pad moves the cursor from
    // control to control.
    public static partial class PortController
    {
        // The bits of the controller snapshot PortPadRead returns.
        private const int PadA = 1 << 0; private const int PadB = 1 << 1;
        private const int PadX = 1 << 2; private const int PadY = 1 << 3;
        private const int PadLB = 1 << 4; private const int PadRB = 1 << 5;
        private const int PadLT = 1 << 6; private const int PadRT = 1 << 7;
        private const int PadUp = 1 << 8; private const int PadDown = 1 << 9;
        private const int PadLeft = 1 << 10; private const int PadRight = 1 << 11;
        private const int PadMenu = 1 << 12; private const int PadView = 1 << 13;
        private const int PadL3 = 1 << 14; private const int PadR3 = 1 << 15;

        // The controller icons the native library renders.
        private const int GlyphA = 0; private const int GlyphB = 1;
        private const int GlyphX = 2; private const int GlyphY = 3;
        private const int GlyphLB = 4; private const int GlyphRB = 5;
        private const int GlyphLT = 6; private const int GlyphRT = 7;
        private const int GlyphLeft = 10; private const int GlyphRight = 11;
        private const int GlyphMenu = 12; private const int GlyphView = 13;
        private const int GlyphL3 = 14; private const int GlyphR3 = 15;
        private const int GlyphLeftStick = 16; private const int GlyphRightStick = 17;
        private const int GlyphDpad = 18; private const int GlyphCount = 19;

        // A pan needs this much push to start a key and lets up at this much:
        // a stick that hovers at its dead edge must not chatter.
        private const float PanPress = 0.35f;
        private const float PanRelease = 0.25f;
        private const float MenuSelect = 0.5f;

        /// <summary>
        /// Button bits from the last snapshot. Edges are measured against it, so Disconnect zeroes
        /// it and a button still held on reconnect reads as a fresh press.
        /// </summary>
        private static int s_Prev;
        /// <summary>
        /// Disconnect runs only on the change from connected to not, not on every empty read.
        /// </summary>
        private static bool s_Connected;

        [DllImport("portgfx", CallingConvention = CallingConvention.StdCall)]
        private static extern int PortPadRead(float[] axes);

        [DllImport("portgfx", CallingConvention = CallingConvention.StdCall)]
        private static extern void PortPadCapture(int on);

        [DllImport("portgfx", CallingConvention = CallingConvention.StdCall)]
        private static extern int PortPadKey(int unityKeyCode, int down);

        [DllImport("portgfx", CallingConvention = CallingConvention.StdCall)]
        private static extern void PortPadSnap(int on);

        [DllImport("portgfx", CallingConvention = CallingConvention.StdCall)]
        private static extern void PortPadWarp(int x, int y, int width, int height);

        [DllImport("portgfx", CallingConvention = CallingConvention.StdCall)]
        private static extern int PortPadGlyphs();

        [DllImport("portgfx", CallingConvention = CallingConvention.StdCall)]
        private static extern int PortPadGlyph(int glyph, int size, [Out] Color32[] pixels);

        [DllImport("portgfx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern void PortGfxFail(string message);

        public static void Tick()
        {
            try
            {
                // A return of -1 means no controller. Axes 0 and 1 (left stick) drive the menu,
                // and 2 and 3 (right stick) pan.
                int b = PortPadRead(s_Axes);
                if (b == -1)
                {
                    if (s_Connected) Disconnect();
                    return;
                }
                if (!s_Connected)
                {
                    s_Connected = true;
                    Debug.Log("PortController: a controller is in use");
                }
                // Example: previous 0b0101 and now 0b0110 give down 0b0010 and up 0b0001.
                int down = b & ~s_Prev;
                int up = s_Prev & ~b;
                s_Prev = b;

                // Order matters. Glyphs goes first so Help builds with current icons. Snap goes
                // before the button loop because Snap.On decides whether d-pad left and right
                // reach Hold on this tick. Snap also sees the menu as it stood before this tick's
                // Menu.Tick.
                Glyphs.Tick();
                Help.Tick(b, down, up);
                Snap.Tick(b, down, Menu.IsOpen);

                // In a window the d-pad's left and right move the cursor instead.
                int buttons = Snap.On ? b & ~(PadLeft | PadRight) : b;
                // Hold is called for every button on every tick. It does nothing when the state is
                // unchanged.
                for (int i = 0; i < ButtonBits.Length; i++)
                    Hold(ButtonCommands[i], (buttons & ButtonBits[i]) != 0);

                // In a window the right stick scrolls instead of panning the camera.
                float rx = Snap.On ? 0f : s_Axes[2], ry = Snap.On ? 0f : s_Axes[3];
                // Each pair gets opposite signs, so at most one of left/right and one of
                // forward/back can pass the press threshold.
                Pan(0, -rx); Pan(1, rx); Pan(2, ry); Pan(3, -ry);

                // Menu goes last, so a trigger press that opens it only affects Snap from the next
                // tick on.
                Menu.Tick(down, s_Axes[0], s_Axes[1]);
            }
            catch (Exception e)
            {
                PortGfxFail("PortController.Tick: " + e);
            }
        }

        /// <summary>
        /// Lets go of every key the pad pressed, so none stays down in the game with no pad to
        /// release it. The inventory key is released through Help.Reset.
        /// </summary>
        private static void Disconnect()
        {
            s_Connected = false;
            s_Prev = 0;
            foreach (var command in ButtonCommands) Hold(command, false);
            foreach (var command in PanCommands) Hold(command, false);
            Help.Reset();
            Snap.Reset();
            Menu.Close();
            Debug.Log("PortController: no controller is in use");
        }

        /// <summary>
        /// Hysteresis. A key goes down above 0.35 and comes up at 0.25 or below. At 0.3 it keeps
        /// whatever state it had.
        /// </summary>
        private static void Pan(int i, float v)
        {
            var command = PanCommands[i];
            if (command.Held.Count == 0 ? v > PanPress : v > PanRelease) Hold(command, true);
            else Hold(command, false);
        }

        // Press or release the first key the game binds to a command, with
        // its modifiers. The game's binding is read at the moment. A key the
        // runtime cannot press lets go of the ones already pressed.
        private static void Hold(Command command, bool on)
        {
            var held = command.Held;
            // A non-empty Held means pressed, so a repeated request for the same state is a no-op.
            if (on == (held.Count != 0)) return;
            if (!on)
            {
                // Released in reverse, so the main key comes up before its modifiers.
                for (int i = held.Count - 1; i >= 0; i--) Key(held[i], false);
                held.Clear();
                return;
            }
            var controls = GameState.Controls;
            // Throws are caught in Tick and reported through PortGfxFail.
            if (controls == null || controls.Controls == null || (int)command.Control >= controls.Controls.Length)
                throw new InvalidOperationException("the game has no key bindings for " + command.Control);
            var keys = controls.Controls[(int)command.Control];
            if (keys != null)
                foreach (var k in keys)
                {
                    // Only the first binding with a real key is used. Its modifiers are listed
                    // ahead of it, so they go down first.
                    if (k.KeyCode == KeyCode.None) continue;
                    if (k.CtrlKey) held.Add((int)KeyCode.LeftControl);
                    if (k.ShiftKey) held.Add((int)KeyCode.LeftShift);
                    if (k.AltKey) held.Add((int)KeyCode.LeftAlt);
                    held.Add((int)k.KeyCode);
                    break;
                }
            // The message is logged once per command, not every tick the button is held.
            if (held.Count == 0)
            {
                if (!command.Logged) Debug.Log("PortController: " + command.Control + " has no key binding; its controller button does nothing");
                command.Logged = true;
                return;
            }
            foreach (var code in held)
            if (PortPadKey(code, 1) == 0)
            {
                // Releases only the keys already pressed before the one that failed, then clears,
                // so the command reads as released.
                for (int j = held.IndexOf(code) - 1; j >= 0; j--) Key(held[j], false);
                if (!command.Logged) Debug.Log("PortController: the key " + (KeyCode)code + " of " + command.Control + " has no Mac key; its controller button does nothing");
                command.Logged = true;
                held.Clear();
                return;
            }
        }

        private static void Key(int code, bool down)
        {
            // Throws rather than returning, so a failed release reaches PortGfxFail through Tick.
            if (PortPadKey(code, down ? 1 : 0) == 0)
                throw new InvalidOperationException("the runtime has no key for " + (KeyCode)code);
        }

        // The buttons that press a command of the game, the icon the help
        // panel shows for each, and the command.
        private static readonly int[] ButtonBits = {
            PadX, PadY, PadLB, PadRB, PadRT, PadLeft, PadRight, PadMenu, PadL3, PadR3,
        };
        /// <summary>
        /// Index-parallel with ButtonBits and ButtonCommands. Tick and the help panel walk all
        /// three with one index, so they must keep the same length and order.
        /// </summary>
        private static readonly int[] ButtonGlyphs = {
            GlyphX, GlyphY, GlyphLB, GlyphRB, GlyphRT, GlyphLeft, GlyphRight, GlyphMenu, GlyphL3, GlyphR3,
        };
        private static readonly Command[] ButtonCommands = {
            new Command(MappedControl.Pause), new Command(MappedControl.SelectAll),
            new Command(MappedControl.PreviousCharacter), new Command(MappedControl.NextCharacter),
            new Command(MappedControl.QuickSave), new Command(MappedControl.PreviousTarget),
            new Command(MappedControl.NextTarget), new Command(MappedControl.GameMenu),
            new Command(MappedControl.Stop), new Command(MappedControl.Highlight),
        };
        // Pressed for a tap of View.
        private static readonly Command Inventory = new Command(MappedControl.Inventory);
        private static readonly Command[] PanCommands = {
            new Command(MappedControl.UIPanLeft), new Command(MappedControl.UIPanRight),
            new Command(MappedControl.UIPanForward), new Command(MappedControl.UIPanBack),
        };
        /// <summary>
        /// One buffer, filled by PortPadRead on every tick.
        /// </summary>
        private static readonly float[] s_Axes = new float[6];

        // A command of the game and the keys held for it.
        private sealed class Command
        {
            public readonly MappedControl Control;
            /// <summary>
            /// Set after the first "does nothing" message so it is not repeated.
            /// </summary>
            public bool Logged;
            /// <summary>
            /// The keys pressed for the command, in press order. Empty means released.
            /// </summary>
            public readonly List<int> Held = new List<int>();

            public Command(MappedControl control)
            {
                Control = control;
            }
        }
    }
}
