// Start program: does Unity's part (player loop, scenes, input) and reads typed commands from stdin.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Boot prepares the player, registers the built scenes, makes sure a game server URL is set and
/// loads scene 0. Main then feeds stdin lines to Commands.Run until quit is typed, the player
/// requests quit, or input ends.
/// </summary>
public static class HostProgram
{
    public static GameServer.Server server;

    public static void Boot(string dataPath)
    {
        Player.Reset(dataPath);
        Application.productName = "Match3";
        Application.version = "1.0.0";
        Application.bundleIdentifier = "com.example.match3";
        Scenes.Register();
        Commands.QuitTyped = false;
        // A server from an earlier Boot is disposed and its URL cleared, so that a new one is
        // started below.
        if (server != null) {
            server.Dispose();
            server = null;
            Environment.SetEnvironmentVariable("RIVER_SERVER_URL", null);
        }
        // An externally set URL is used as is; otherwise a local server is started on the data
        // folder's server and cdn directories.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RIVER_SERVER_URL"))) {
            server = new GameServer.Server(Path.Combine(dataPath, "server"), Path.Combine(dataPath, "cdn"), Application.version);
            Environment.SetEnvironmentVariable("RIVER_SERVER_URL", server.Start());
        }
        SceneManager.LoadScene(0);
    }

    public static int Main()
    {
        string data = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
        Boot(Path.GetFullPath(string.IsNullOrEmpty(data) ? "./data" : data));
        string line;
        while (!Commands.QuitTyped && !Player.QuitRequested && (line = Console.ReadLine()) != null) {
            Commands.Run(line);
        }
        Application.Quit();
        PlayerPrefs.Save();
        if (server != null) server.Dispose();
        return 0;
    }
}
