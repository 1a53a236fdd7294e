using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;
using Xunit;

// One world a process: tests run one at a time, each from a clean engine and an empty save folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    /// <summary>
    /// The process id keeps separate test processes out of each other's folders.
    /// </summary>
    protected static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "flowershop-tests-" + Environment.ProcessId);
    protected readonly List<string> Log = new List<string>();

    static GameTest()
    {
        // SaveManager fixes its folder once per process, so the folder is set before any game code runs.
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", DataFolder);
        string root = AppContext.BaseDirectory;
        // Walks up from the build output until the assets folder appears. If none does, the walk
        // reaches null and Path.Combine throws.
        while (!Directory.Exists(Path.Combine(root, "001_Assets")))
        {
            root = Path.GetDirectoryName(root);
        }
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(root, "001_Assets", "src", "Assets"));
        Scenes.Register();
    }

    /// <summary>
    /// Every test starts from a reset engine and an empty folder holding only "saves".
    /// </summary>
    protected GameTest()
    {
        Engine.Reset();
        if (Directory.Exists(DataFolder))
        {
            Directory.Delete(DataFolder, true);
        }
        Directory.CreateDirectory(Path.Combine(DataFolder, "saves"));
        // Game statics that outlive a scene.
        SaveManager.currentSlot = null;
        // Each test collects into its own list. Dispose unhooks it from the static event.
        Engine.Log += Log.Add;
    }

    public void Dispose()
    {
        Engine.Log -= Log.Add;
        Engine.Reset();
    }

    // Loads a scene as the host does and runs it for a while.
    protected static void Start(string scene, float seconds = 0f)
    {
        Engine.LoadFirstScene(scene);
        Engine.Run(seconds);
    }

    // A host command, as a person types it.
    protected static string Do(string command)
    {
        return Commands.Run(command);
    }

    // A key or button press as the host gives it, then a moment for the game to answer.
    protected static void Press(string path, float seconds = 0.05f)
    {
        Do("press " + path);
        Engine.Run(seconds);
    }

    protected static void Click(string label, float seconds = 0.05f)
    {
        // Any reply from the click command fails the test.
        Assert.Equal("", Do("click " + label));
        Engine.Run(seconds);
    }

    protected static float Bus(string name)
    {
        // Each bus is read from its "<name>_Volume" mixer parameter, in dB.
        UnwiseAudioManager.instance.mainMixer.GetFloat(name + "_Volume", out float db);
        return db;
    }

    protected static string Screen
    {
        get { return ScreenDump.Text(); }
    }
}
