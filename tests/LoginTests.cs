using System;
using System.Linq;
using Facebook.Unity;
using UnityStandIn;
using Xunit;

public class LoginTests
{
    /// <summary>
    /// Server address used to make login requests fail; every test that points the game here
    /// expects a failed-login message.
    /// </summary>
    const string Closed = "http://127.0.0.1:9";

    [Fact]
    public void DeviceIdLoginLoadsCoinsAndMissionsAndOpensTheMainMenu()
    {
        GameController game = World.LoggedIn();
        Assert.Equal(500, game.GameCoins);
        // The account starts with 500 coins and three missions, the baseline other tests compare
        // rewards against.
        Assert.Equal(3, game.Mm.GetMissionCount());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ClosingFailedLoginRetriesTheLoginOrInCheatModeOpensTheMainMenu(bool cheat)
    {
        GameController game = World.Start("retry-device");
        World.PointAt(Closed);
        Engine.Run(1);
        Commands.Run("GameMessage CloseGameMessage DeviceId");
        // After the first failure is closed the message stays shut for half a second and reappears
        // within the next second, so the login is retried without user action.
        Engine.Run(0.5f);
        Assert.False(World.IsOpen("FailedToLoginDeviceID"));
        Engine.Run(1);
        Assert.True(World.IsOpen("FailedToLoginDeviceID"));
        // Cheat mode is switched only once the repeated failure is open, so it affects what Close
        // does and not the retry itself.
        game.isCheatMode = cheat;
        Engine.Run(0.5f);
        Commands.Run("click Close");
        Engine.Run(2);
        // Without cheat mode closing returns to the RegisterLogin choice on Intro; with it the
        // game goes straight to MainMenu.
        Assert.Equal(!cheat, World.IsOpen("RegisterLogin"));
        Assert.Equal(cheat ? "MainMenu" : "Intro", World.Screen);
    }

    [Fact]
    public void FacebookLoginOpensTheMainMenuThenLogsInSilentlyUntilLogout()
    {
        GameController game = World.Start();
        Environment.SetEnvironmentVariable("STANDIN_FACEBOOK_USER", "fb-user");
        Engine.Run(1);
        Commands.Run("GameMessage CloseGameMessage Facebook");
        Engine.Run(1);
        Assert.Equal("MainMenu", World.Screen);
        // Resetting the engine and rebuilding the scene acts as a restart; the Facebook session
        // must outlive it, since MainMenu is reached again without RegisterLogin.
        Engine.Reset();
        Scene.Build();
        game = GameController.Instance;
        Engine.Run(1);
        Assert.Equal("MainMenu", World.Screen);
        Assert.False(World.IsOpen("RegisterLogin"));
        game.isCheatMode = true;
        // Logout is only shown on MainMenu in cheat mode, so the screen is revisited after setting
        // the flag.
        game.GotoScreen("MainMenu");
        Assert.True(FB.IsLoggedIn);
        Commands.Run("click Logout");
        Assert.False(FB.IsLoggedIn);
    }

    [Theory]
    [InlineData("", "")]
    [InlineData("fb-refused", Closed)]
    public void FailedFacebookLoginShowsFailedToLoginAndEndsTheSession(string user, string server)
    {
        World.Start();
        Environment.SetEnvironmentVariable("STANDIN_FACEBOOK_USER", user);
        if (server != "") World.PointAt(server);
        Engine.Run(1);
        Commands.Run("GameMessage CloseGameMessage Facebook");
        Engine.Run(1.5f);
        Assert.True(World.IsOpen("FailedToLogin"));
        Assert.False(FB.IsLoggedIn);
    }

    [Fact]
    public void NoConnectionMessageQuitsTheGame()
    {
        World.Start();
        Environment.SetEnvironmentVariable("STANDIN_OFFLINE", "1");
        Engine.Run(1);
        Assert.True(World.IsOpen("NoConnection"));
        Engine.Run(0.5f);
        Commands.Run("click Close");
        Engine.Run(1);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void OldClientUpdateOpensTheStoreAndQuits()
    {
        // Port 0 lets the server pick a free port, read back from server.Urls; the minimum version
        // makes the connecting client out of date.
        var server = GameServerApp.Start(new[] { "--port", "0", "--min-client-version", "3" });
        try
        {
            World.Start("old-client");
            World.PointAt(server.Urls.First());
            Engine.Run(1);
            Commands.Run("GameMessage CloseGameMessage DeviceId");
            Engine.Run(1);
            Assert.True(World.IsOpen("UpdateNeeded"));
            Commands.Run("click Update");
            Engine.Run(1);
            // Update must open the game's store page and request quit.
            Assert.Contains("https://play.google.com/store/apps/details?id=com.example.zombies", Engine.OpenedUrls);
            Assert.True(Engine.QuitRequested);
        }
        finally
        {
            // Stopped in finally so a failed assertion does not leave the server listening for
            // later tests.
            server.StopAsync().Wait();
        }
    }
}
