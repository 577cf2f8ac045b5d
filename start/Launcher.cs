// The start: registers the game's scenes and prefabs, loads the first scene and runs the player loop
// on typed commands (see README.md).
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Launcher
{
    public static int Main(string[] args)
    {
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
