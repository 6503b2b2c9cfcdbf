using System;
using System.Linq;
using Facebook.Unity;
using Microsoft.AspNetCore.Builder;
using UnityEngine.Purchasing;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The start's scene on a fresh engine, with the server stand-in of the test run behind it.
/// </summary>
public static class World
{
    static WebApplication server;

    public static GameController Start(string deviceId = "test-device")
    {
        if (server == null)
        {
            server = GameServerApp.Start(new[] { "--port", "0", "--debug-devices", "debug-device" });
        }
        PointAt(server.Urls.First());
        Environment.SetEnvironmentVariable("STANDIN_DEVICE_ID", deviceId);
        Environment.SetEnvironmentVariable("STANDIN_OFFLINE", null);
        Environment.SetEnvironmentVariable("STANDIN_FACEBOOK_USER", null);
        FB.LogOut();
        StandInStore.Reset();
        Engine.Reset();
        UnityEngine.Random.InitState(1);
        Scene.Build();
        return GameController.Instance;
    }

    public static void PointAt(string url)
    {
        Environment.SetEnvironmentVariable("STANDIN_HOSTS", "game-server.example=" + url + ",roads.googleapis.com=" + url);
    }

    /// <summary>
    /// Logs in by device id and ends on the main menu with the mission list loaded.
    /// </summary>
    public static GameController LoggedIn(string deviceId = "test-device")
    {
        GameController game = Start(deviceId);
        Engine.Run(1);
        Commands.Run("GameMessage CloseGameMessage DeviceId");
        Engine.Run(1);
        Assert.Equal("MainMenu", Screen);
        return game;
    }

    public static string Screen
    {
        get { return GameController.Instance.Scenes.First(s => s.Value.activeSelf).Key; }
    }

    public static bool IsOpen(string message)
    {
        return Commands.Show().Split('\n')[1].Split(": ")[1].Split(", ").Contains(message);
    }
}
