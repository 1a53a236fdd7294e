using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

// Starts the game at the Splash scene and plays it from typed commands, one a line, from standard
// input or from a script file given as the argument.
public static class Program
{
    public static int Main(string[] args)
    {
        if (Environment.GetEnvironmentVariable("GAME_DATA_PATH") == null)
        {
            string repo = RepoRoot();
            if (repo != null) Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(repo, "001_Assets", "src", "Assets"));
        }
        if (Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH") == null)
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Path.Combine(home, ".flowershop"));
        }

        TextReader input;
        try
        {
            input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
        }
        catch (IOException e)
        {
            Console.Error.WriteLine("Cannot read " + args[0] + ": " + e.Message);
            return 1;
        }

        // A clean world with a fixed seed, so a script plays out the same every time.
        Engine.Reset(1);
        Engine.Version = "1.0";
        Scenes.Register();
        Engine.LoadFirstScene("Splash");

        // Commands not typed at a terminal are echoed, so the output reads as a transcript.
        bool echo = args.Length > 0 || Console.IsInputRedirected;
        string line;
        while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
        {
            string command = line.Trim();
            if (echo && command.Length > 0 && !command.StartsWith("#")) Console.WriteLine("> " + command);
            string output = Commands.Run(line);
            if (output.Length > 0) Console.Write(output.EndsWith("\n") ? output : output + "\n");
        }
        // The end of input closes the game like its window: OnApplicationQuit runs.
        if (!Engine.QuitRequested) Application.Quit();
        return 0;
    }

    // The folder holding 001_Assets, walking up from the program's own.
    static string RepoRoot()
    {
        for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            if (Directory.Exists(Path.Combine(dir.FullName, "001_Assets"))) return dir.FullName;
        }
        return null;
    }
}
