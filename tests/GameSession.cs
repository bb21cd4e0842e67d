using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the host does: the server stand-in, a data folder, scene 0, frames.
/// </summary>
public static class GameSession
{
    static GameServerStandIn server;

    public static GameServerStandIn Server
    {
        get
        {
            if (server == null)
            {
                server = new GameServerStandIn();
                server.Start();
                Environment.SetEnvironmentVariable("GAME_API_URL", server.BaseUrl);
                Environment.SetEnvironmentVariable("GAME_PING_ADDRESS", "127.0.0.1");
            }
            return server;
        }
    }

    public static string NewDataFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "car-factory-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Starts the game on that data folder and runs until the scene is loaded.</summary>
    public static void Start(string dataFolder, string untilScene, float maxSeconds = 30f)
    {
        _ = Server;
        Simulation.Reset(dataFolder);
        GameStart.Register();
        SceneManager.LoadScene(0);
        Assert.True(Simulation.RunUntil(() => SceneManager.GetActiveScene().name == untilScene, maxSeconds),
            "scene " + SceneManager.GetActiveScene().name + " instead of " + untilScene + "; errors: " + string.Join("\n", Simulation.Errors));
        Simulation.Run(1f);
    }

    /// <summary>A new player, registered with that nick, in the Game scene.</summary>
    public static string StartRegistered(string nick)
    {
        var folder = NewDataFolder();
        Start(folder, "Register");
        Assert.True(Simulation.Type("Canvas/nickInputField", nick), SceneManager.GetActiveScene().name + string.Join("\n", Simulation.Errors));
        Assert.True(Simulation.Tap("Canvas/submitButton"));
        Assert.True(Simulation.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 30f), string.Join("\n", Simulation.Errors));
        Simulation.Run(2f);
        return folder;
    }
}
