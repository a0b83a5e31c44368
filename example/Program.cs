// Plays the port's native host: builds the stand-in game's UI, then reads one command a line from
// standard input. "wait N" runs N frames of 1/60 s, each calling GraphicsOptions.Tick as the host
// does; after every command the native library's log is printed.
using System;
using System.Globalization;
using PortGraphics;
using StandIn;

internal static class Program
{
    private static void Main()
    {
        StandInGame.Load();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            try
            {
                Run(words);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
            PrintLog(PortgfxHost.PortHostLog());
        }
    }

    private static void Run(string[] w)
    {
        bool close = w.Length > 1 && w[1] == "close";
        switch (w[0])
        {
            case "pad":
                PortgfxHost.PortHostPad(PortgfxHost.Parse(w[1]), Number(w, 2), Number(w, 3), Number(w, 4), Number(w, 5));
                break;
            case "unplug": PortgfxHost.PortHostUnplug(); break;
            case "wait":
                for (int i = int.Parse(w[1]); i > 0; i--) PrintLog(StandInGame.Frame(GraphicsOptions.Tick));
                break;
            case "options":
                if (close) StandInGame.CloseOptions();
                else StandInGame.ShowOptions();
                break;
            case "inventory": StandInGame.ShowInventory(!close); break;
            case "select": StandInGame.Select(int.Parse(w[1])); break;
            case "click": StandInGame.Click(StandInGame.Find(w[1])); break;
            case "hover": StandInGame.Hover(StandInGame.Find(w[1])); break;
            case "slide": StandInGame.Slide(StandInGame.Find(w[1]), int.Parse(w[2])); break;
            case "mouse": PortgfxHost.PortHostMouse(int.Parse(w[1]), int.Parse(w[2])); break;
            // As before the game has loaded its key bindings: a button then fails.
            case "unbind": GameState.Controls = null; break;
            case "dump": StandInGame.Dump(w.Length > 1 ? StandInGame.Find(w[1]) : null); break;
            default: throw new ArgumentException("unknown command " + w[0]);
        }
    }

    private static float Number(string[] w, int i)
    {
        return i < w.Length ? float.Parse(w[i], CultureInfo.InvariantCulture) : 0f;
    }

    private static void PrintLog(string log)
    {
        foreach (var l in log.Split('\n', StringSplitOptions.RemoveEmptyEntries)) Console.WriteLine("portgfx: " + l);
    }
}
