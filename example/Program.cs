/*
 * Runs a text-driven session against the game scene. It builds the scene once, then reads commands
 * from standard input, echoes each one, dispatches it through Run and prints any engine exceptions
 * recorded since the last check. A failed command prints its message and the loop carries on.
 * PrintErrors keeps a running count so each recorded exception is printed once. Quit or end of
 * input saves PlayerPrefs.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The host: builds the scene, then plays the commands read from standard input, one a line,
/// until the end of input or quit; PlayerPrefs are saved on the way out, as Unity does.
/// </summary>
public class Program
{
    /// <summary>
    /// How many entries of Engine.errors have been printed so far; PrintErrors resumes from here.
    /// </summary>
    static int errorsShown;

    public static void Main()
    {
        var scene = Scene.Build();
        string prefs = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.json";
        // The path is resolved against the current directory, so the default relative name shows
        // where it lands.
        Console.WriteLine("PlayerPrefs: " + Path.GetFullPath(prefs));
        // Reports exceptions raised while Build loaded the scene and ran its first frame, before
        // any command is read.
        PrintErrors();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == string.Empty)
            {
                continue;
            }
            if (line.StartsWith("#"))
            {
                // Comment lines are echoed as they stand, without the command prefix, and are
                // never run.
                Console.WriteLine(line);
                continue;
            }
            Console.WriteLine("> " + line);
            // Quit is checked after the echo, so it still appears in the transcript.
            if (line == "quit")
            {
                break;
            }
            try
            {
                // Splitting into at most three pieces keeps spaces inside the last argument, so
                // "type input_name two words" passes "two words" as the text.
                Run(scene, line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e)
            {
                // Parse failures, missing arguments and failed lookups end only this command; the
                // loop reads the next line.
                Console.WriteLine("! " + e.Message);
            }
            PrintErrors();
        }
        PlayerPrefs.Save();
    }

    static void Run(Scene scene, string[] args)
    {
        switch (args[0])
        {
            case "click":
                scene.Click(Arg(args, 1), args.Length > 2 ? int.Parse(args[2]) : 0);
                break;
            case "down":
                if (!scene.Down())
                {
                    Console.WriteLine("  (the drift touch is off)");
                }
                break;
            case "up":
                if (!scene.Up())
                {
                    Console.WriteLine("  (the drift touch is off)");
                }
                break;
            case "drag":
                if (!scene.Drag(float.Parse(Arg(args, 1), CultureInfo.InvariantCulture)))
                {
                    Console.WriteLine("  (the shop is not open)");
                }
                break;
            case "type":
                scene.Type(Arg(args, 1), args.Length > 2 ? args[2] : string.Empty);
                break;
            case "wait":
                scene.Wait(float.Parse(Arg(args, 1), CultureInfo.InvariantCulture));
                break;
            case "network":
                // Arg throws first when the argument is missing, so args[1] exists by the time it
                // is compared with off.
                if (Arg(args, 1) != "on" && args[1] != "off")
                {
                    throw new ArgumentException("network on|off");
                }
                scene.Network(args[1] == "on");
                break;
            case "language":
                scene.Language(Arg(args, 1));
                break;
            case "screen":
                Console.Write(scene.ScreenText());
                break;
            default:
                Console.WriteLine("! unknown command: " + args[0]);
                break;
        }
    }

    /// <summary>
    /// Returns argument i, or throws an error that names the command when the line was too short.
    /// </summary>
    static string Arg(string[] args, int i)
    {
        if (i >= args.Length)
        {
            throw new ArgumentException("missing argument for " + args[0]);
        }
        return args[i];
    }

    static void PrintErrors()
    {
        // Starts at the first unprinted entry; the count only grows.
        for (; errorsShown < Engine.errors.Count; errorsShown++)
        {
            var e = Engine.errors[errorsShown];
            Console.WriteLine("! exception: " + e.GetType().Name + ": " + e.Message);
        }
    }
}
