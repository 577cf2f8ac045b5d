using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The game is full of statics: its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
    public static GameServer.Server Server;

    // Application.persistentDataPath (PlayerPrefs, saves) goes to a fresh folder before anything reads it.
    [ModuleInitializer]
    internal static void Init()
    {
        string dir = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("PROGRAM_DATA", dir);
        // The game's server addresses go to the server stand-in on this machine, never outside.
        Server = new GameServer.Server(Path.Combine(dir, "server"));
        Server.Start();
        Environment.SetEnvironmentVariable("PROGRAM_SERVER", Server.BaseUrl);
        AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(dir, true);
    }
}
