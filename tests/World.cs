using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh engine world and a fresh temporary data folder.
static class World
{
    public static string NewFolder()
    {
        string path = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    public static string Fresh()
    {
        string path = NewFolder();
        Player.Reset(path);
        return path;
    }

    // Starts the game as the host does (scenes, server stand-in, scene 0) in a fresh data folder,
    // or in the given one, and plays until the title is up.
    public static string Boot(string path = null)
    {
        path = path ?? NewFolder();
        // A start is a new app session: the map's per-session counters (static) start over.
        foreach (var f in new[] { "countPopup", "countMoreGame", "bRateus" }) {
            FieldInfo fi = typeof(SelectController).GetField(f, BindingFlags.NonPublic | BindingFlags.Static);
            fi.SetValue(null, fi.FieldType == typeof(bool) ? (object)false : 0);
        }
        HostProgram.Boot(path);
        Player.Run(3);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        return path;
    }

    // A typed command of the host (click, tap, drag, key, wait, show), with its two seconds of play.
    public static string Cmd(string line) => Commands.Run(line);

    public static string Scene => SceneManager.GetActiveScene().name;

    public static bool Playing(string clip) => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying && a.clip.name == clip);
}
