using System;
using System.IO;
using System.Threading;

// A job test against a fresh server stand-in of its own (PROGRAM_SERVER points at it while the test runs).
public abstract class ServerJobTest : IDisposable
{
    protected readonly GameServer.Server server;
    protected readonly string folder;
    readonly string previous = Environment.GetEnvironmentVariable("PROGRAM_SERVER");

    protected ServerJobTest()
    {
        folder = Path.Combine(Path.GetTempPath(), "program-server-" + Guid.NewGuid().ToString("N"));
        server = new GameServer.Server(folder);
        server.Start();
        Environment.SetEnvironmentVariable("PROGRAM_SERVER", server.BaseUrl);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("PROGRAM_SERVER", previous);
        server.Stop();
        Directory.Delete(folder, true);
    }

    // Frames until a reply that comes back on another thread (WebClient) has shown.
    protected static string RunUntil(string commands, string expected)
    {
        string shown = "";
        for (int i = 0; i < 200 && !shown.Contains(expected); i++)
        {
            Thread.Sleep(20);
            shown = StartHarness.Run(commands);
        }
        return shown;
    }
}
