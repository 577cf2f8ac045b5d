using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

// Starts the game as `dotnet run --project start` does and runs the start's typed commands.
static class StartHarness
{
    static bool registered;

    // A fresh world on the main menu; returns what the commands printed.
    public static string Start(string commands = "frames 60")
    {
        PlayerLoop.Reset();
        if (!registered)
        {
            Scenes.Register();
            registered = true;
        }
        SceneManager.LoadScene("MainMenuLoadingScreen");
        return Run(commands);
    }

    // What went to standard error (the game's errors) while run ran.
    public static string Errors(System.Action run)
    {
        StringWriter errors = new StringWriter();
        TextWriter stderr = System.Console.Error;
        System.Console.SetError(errors);
        try
        {
            run();
        }
        finally
        {
            System.Console.SetError(stderr);
        }
        return errors.ToString();
    }

    public static string Run(string commands)
    {
        StringWriter output = new StringWriter();
        foreach (string line in commands.Split('\n'))
            Commands.Execute(line, output);
        return output.ToString();
    }
}
