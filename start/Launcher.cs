// The start: registers the game's scenes and prefabs, loads the first scene and runs the player loop
// on typed commands (see README.md).
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Launcher
{
    public static int Main(string[] args)
    {
        // The game's server addresses point at the server stand-in on this machine (PROGRAM_SERVER).
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROGRAM_SERVER")))
        {
            GameServer.Server server = new GameServer.Server(Path.Combine(Application.persistentDataPath, "server"));
            server.Start();
            Environment.SetEnvironmentVariable("PROGRAM_SERVER", server.BaseUrl);
        }
        Scenes.Register();
        SceneManager.LoadScene("MainMenuLoadingScreen");
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            if (!Commands.Execute(line, Console.Out))
                break;
        }
        return 0;
    }
}
