// The start: plays Unity's part. Builds the scene, then takes a player's commands from standard
// input and prints the screen after each.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program {
    public static void Main(string[] _args) {
        // With "--prefs PATH" as the first two arguments the prefs file is PATH; otherwise it is
        // prefs.json resolved against the current directory.
        string prefs = _args.Length > 1 && _args[0] == "--prefs" ? _args[1] : Path.GetFullPath("prefs.json");
        Scene.Build(prefs);
        Console.Write(Scene.Screen());
        string line;
        // The quit request is checked first, so after a quit command no further line is read.
        while (!Application.isQuitRequested && (line = Console.ReadLine()) != null) {
            // Splits into at most three words, so the text of a type command keeps its spaces:
            // "type name hello world" gives w[2] = "hello world".
            string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped with no echo and no screen.
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            Console.WriteLine("> " + line.Trim());
            string arg = w.Length > 1 ? w[1] : string.Empty;
            switch (w[0]) {
            case "click":
                if (!Scene.Click(arg)) Console.WriteLine("no button " + arg);
                break;
            case "type":
                UIInput input = Scene.Find<UIInput>(arg);
                if (input == null) Console.WriteLine("no input " + arg);
                else input.value = w.Length > 2 ? w[2] : string.Empty;
                // Frames run even when no input was found, so the screen printed next reflects any
                // change the value made.
                Scene.Run(0f);
                break;
            case "slide":
                UISlider slider = Scene.Find<UISlider>(arg);
                if (slider == null) Console.WriteLine("no slider " + arg);
                else slider.value = float.Parse(w[2], CultureInfo.InvariantCulture);
                Scene.Run(0f);
                break;
            case "key":
                // Enter is sent as typed text; any other key word sends Escape.
                if (arg == "enter") Scene.Run(0f, null, "\n");
                else Scene.Run(0f, new[] { KeyCode.Escape });
                break;
            case "wait":
                Scene.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                break;
            case "pause":
            case "resume":
                PlayerLoop.Pause(w[0] == "pause");
                Scene.Run(0f);
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("commands: click NAME, type NAME TEXT, slide NAME VALUE, key escape|enter, wait SECONDS, pause, resume, quit");
                // Unknown commands print the usage and skip the screen print.
                continue;
            }
            if (!Application.isQuitRequested) Console.Write(Scene.Screen());
        }
        PlayerLoop.Quit();
        Console.WriteLine("quit");
    }
}
