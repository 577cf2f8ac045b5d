using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartShowsTheMainMenuAndWritesTheSettings()
    {
        string shown = StartHarness.Start("frames 60\nshow Canvas/MainMenuPanel");
        Assert.Contains("VersionText  \"1.0\"", shown);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "GameSettings.xml")));
    }
}
