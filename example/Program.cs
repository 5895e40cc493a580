// The host's part: boots the game in the stand-in engine and plays the commands read from standard
// input, one a line, printing what the screen shows.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;

static class Program
{
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        HostDriver.Boot(typeof(ChiikawaAdventure.ChiikawaPlayer).Assembly);
        HostDriver.Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // The line is split into at most two parts, the command word and the rest, so labels
            // with spaces stay whole. "click Start Game" gives "click" and "Start Game".
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            string rest = words.Length > 1 ? words[1].Trim() : "";
            string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Only argument, format and index errors are caught. They are printed as a bad command
            // and the loop goes on, while any other exception escapes.
            try
            {
                switch (words[0])
                {
                    case "wait": HostDriver.Wait(Number(rest)); break;
                    case "press": HostDriver.Press(Enum.Parse<Key>(rest, true)); break;
                    // Keys are joined by '+', so "hold W+Space 1.5" holds W and Space for 1.5
                    // seconds. A missing argument throws IndexOutOfRangeException.
                    case "hold": HostDriver.Hold(Array.ConvertAll(args[0].Split('+'), key => Enum.Parse<Key>(key, true)), Number(args[1])); break;
                    case "click": if (!HostDriver.ClickLabel(rest)) Console.WriteLine("no visible text reads " + rest); break;
                    // The optional third argument is the button index, and it defaults to 0.
                    case "clickat": HostDriver.ClickAt(new Vector2(Number(args[0]), Number(args[1])), args.Length > 2 ? int.Parse(args[2]) : 0); break;
                    case "clickobject": if (!HostDriver.ClickObject(rest)) Console.WriteLine("no visible object is named " + rest); break;
                    case "drag": HostDriver.Drag(new Vector2(Number(args[0]), Number(args[1])), new Vector2(Number(args[2]), Number(args[3])), args.Length > 4 ? int.Parse(args[4]) : 0); break;
                    case "scroll": HostDriver.Scroll(Number(rest)); break;
                    case "screen": PrintScreen(); break;
                    case "quit": HostDriver.Shutdown(); return;
                    default: Console.WriteLine("commands: wait <s>, press <Key>, hold <Key>[+<Key>...] <s>, click <label>, clickat <x> <y> [button], clickobject <name>, drag <x1> <y1> <x2> <y2> [button], scroll <notches>, screen, quit"); break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException) { Console.WriteLine("bad command: " + line + " (" + e.Message + ")"); }
        }
        // This is reached when standard input ends, so the host is shut down whether or not "quit"
        // was sent.
        HostDriver.Shutdown();
    }

    static void PrintScreen()
    {
        string canvas = null;
        foreach (var (name, text, _) in HostDriver.ScreenTexts())
        {
            // A bracketed header is printed whenever the canvas name differs from the previous
            // text's. The same canvas appearing again later gets a second header.
            if (name != canvas) Console.WriteLine("[" + (canvas = name) + "]");
            // Newlines become " / " so each text stays on one output line.
            Console.WriteLine("  " + text.Replace("\n", " / "));
        }
        Console.WriteLine("---");
    }
}
