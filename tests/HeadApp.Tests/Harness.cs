using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One user session: a fresh data folder, the engine reset, the server stand-in running on loopback,
// and the Player started at LoginScene, driven by its typed commands.
public sealed class Session : IDisposable
{
    static bool serverStarted;
    public readonly HeadAppPlayer Player;
    public readonly string DataDir;
    public string Last = "";

    public Session(string dataDir = null, bool fresh = true)
    {
        if (!serverStarted) { HeadAppServer.Start(); serverStarted = true; }
        // Passing an earlier session's DataDir stands for a new start of the program on the same
        // machine, with its PlayerPrefs and downloaded files.
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "headapp-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        // Set before the engine reset and the new Player, so the Player started below works in
        // this session's folder.
        Environment.SetEnvironmentVariable("HEADAPP_DATA", DataDir);
        UnityEngine.PlayerHost.ResetAll();
        // a new program start reads the server address from this data folder's PlayerPrefs again
        typeof(ObdaRo.APIServerAddrs).TypeInitializer.Invoke(null, null);
        Player = new HeadAppPlayer();
        Last = Player.Start();
    }

    public string Do(string command)
    {
        Last = Player.Execute(command, out _);
        // HEADAPP_TRANSCRIPT names a file that gets every command and what the Player printed for it
        var transcript = Environment.GetEnvironmentVariable("HEADAPP_TRANSCRIPT");
        if (!string.IsNullOrEmpty(transcript)) File.AppendAllText(transcript, "> " + command + "\n" + Last);
        return Last;
    }

    public string Show() { return Do("show"); }

    /// <summary>
    /// The data folder is left on disk, so a later Session given the same DataDir restarts over it.
    /// </summary>
    public void Dispose() { UnityEngine.PlayerHost.ResetAll(); }
}
