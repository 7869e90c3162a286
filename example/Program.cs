/*
 * Runs the harness. It reads the command line, places the config and prefs files under the root
 * folder, loads the plug-in assemblies through Chainloader, and then runs one command per script
 * line. Each line is split into words and dispatched by reflection to a private static Cmd_ method
 * of the partial Commands class, so adding a command only needs a method Cmd_NAME(string[]). Time
 * moves only through Frames, in fixed steps of Step seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

// The game's part: loads the plug-in as BepInEx would, then runs frames and input from a script.
// dotnet run --project example -- [--root DIR] [--with TooMuchHUD,RWF,AmmoNumbers] [SCRIPT]
internal static partial class Commands
{
    /// <summary>
    /// One frame is a sixtieth of a second; Cmd_wait turns seconds into frames with it.
    /// </summary>
    internal const float Step = 1f / 60f;
    internal static string Root;

    private static int Main(string[] args)
    {
        Root = "game";
        var with = new List<string>();
        string script = null;
        // Any argument that is not a recognised option becomes the script, so the last such
        // argument wins. A trailing --root or --with with no value is also taken as the script
        // name.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--root" && i + 1 < args.Length) Root = args[++i];
            else if (args[i] == "--with" && i + 1 < args.Length) with.AddRange(args[++i].Split(',', StringSplitOptions.RemoveEmptyEntries));
            else script = args[i];
        }
        // The root is made absolute against the current directory before the config and prefs
        // paths are built from it.
        Root = Path.GetFullPath(Root);
        Paths.ConfigPath = Path.Combine(Root, "BepInEx", "config");
        // The folder is created before any plug-in is loaded and binds its config.
        Directory.CreateDirectory(Paths.ConfigPath);
        StandIn.PrefsPath = Path.Combine(Root, "prefs.txt");

        // The game assembly and the Customizations plug-in always load; assemblies named with
        // --with are appended after them.
        var assemblies = new List<Assembly> { typeof(GameWorld).Assembly, typeof(Customizations.CustomizationsPlugin).Assembly };
        foreach (string name in with)
        {
            // the optional mods are separate assemblies, loaded only when asked for
            string file = Path.Combine(AppContext.BaseDirectory, name.Trim() + ".dll");
            // A missing mod ends the run with exit code 2 before anything is booted.
            if (!File.Exists(file)) { Console.WriteLine("No such mod: " + name); return 2; }
            assemblies.Add(Assembly.LoadFrom(file));
        }
        // GameWorld.Boot runs before Chainloader.Load, so plug-ins are created into a world that
        // already exists. One frame then runs before the first command.
        GameWorld.Boot();
        Chainloader.Load(assemblies);
        Frames(1);

        // Without a script, commands come from standard input until it ends or quit is read.
        TextReader input = script != null ? new StreamReader(script) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without echo; every other line is
            // echoed after "> ".
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            // The line is trimmed and not empty, so its first character is not a space and Split
            // gives at least one word; words[0] therefore exists.
            string[] words = Split(line);
            if (words[0] == "quit") break;
            // The lookup uses the exact, case-sensitive name: open finds Cmd_open. The remaining
            // words become the single string[] argument.
            MethodInfo m = typeof(Commands).GetMethod("Cmd_" + words[0], BindingFlags.NonPublic | BindingFlags.Static);
            if (m == null) { Console.WriteLine("Unknown command: " + words[0]); continue; }
            // An exception thrown inside a command arrives wrapped in TargetInvocationException.
            // Only its inner message is printed, and the loop goes on.
            try { m.Invoke(null, new object[] { words.Skip(1).ToArray() }); }
            catch (TargetInvocationException e) { Console.WriteLine("Error: " + e.InnerException.Message); }
        }
        return 0;
    }

    // words split on spaces; "double quotes" keep spaces
    private static string[] Split(string line)
    {
        var words = new List<string>();
        var w = new System.Text.StringBuilder();
        bool quoted = false, any = false;
        foreach (char ch in line)
        {
            // A quote only toggles the mode and is never kept, but it marks a word as present, so
            // "" gives an empty word. For example, set "Text size" 1.5 gives set, Text size and
            // 1.5.
            if (ch == '"') { quoted = !quoted; any = true; }
            else if (ch == ' ' && !quoted) { if (any) words.Add(w.ToString()); w.Clear(); any = false; }
            else { w.Append(ch); any = true; }
        }
        // Adds the last word. A run of spaces gives no empty words, because any stays false
        // between them.
        if (any) words.Add(w.ToString());
        return words.ToArray();
    }

    internal static void Frames(int n)
    {
        // Each call advances StandIn by exactly Step, so n frames take n/60 seconds of game time.
        for (int i = 0; i < n; i++) StandIn.Frame(Step);
    }

    /// <summary>
    /// Uses the invariant culture, so "1.5" parses the same on every machine. Bad text throws a
    /// FormatException, which the command loop reports.
    /// </summary>
    internal static float F(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }

    private static void Cmd_frames(string[] a) { Frames(int.Parse(a[0])); }

    /// <summary>
    /// Seconds round up to whole frames: wait 1 runs 60 frames, and wait 0.01 runs one frame, since
    /// 0.6 rounds up to 1.
    /// </summary>
    private static void Cmd_wait(string[] a) { Frames(Mathf.CeilToInt(F(a[0]) / Step)); }

    private static void Cmd_title(string[] a) { GameWorld.ShowTitle(); Frames(1); }

    private static void Cmd_config(string[] a)
    {
        // Prints the Customizations plug-in's .cfg as last written. It throws, and the loop
        // reports it, if the file does not exist yet.
        Console.Write(File.ReadAllText(Path.Combine(Paths.ConfigPath, Customizations.CustomizationsPlugin.Guid + ".cfg")));
    }

    private static void Cmd_prefs(string[] a)
    {
        // PlayerPrefs.Save runs before the file is read. The path was set in Main to prefs.txt
        // under the root, and nothing is printed if no such file exists.
        PlayerPrefs.Save();
        if (File.Exists(StandIn.PrefsPath)) Console.Write(File.ReadAllText(StandIn.PrefsPath));
    }
}
