/*
 * Checks the main menu, the in-game menu and the small Start/Back menu parts by clicking labelled
 * buttons through Commands and reading back World.Screen, GameController flags and object
 * activity. Helpers log in and reach the practice mission so game-menu tests start from inside a
 * mission; OpenGameMenu uses the GlobalCode command and runs the engine a tenth of a second before
 * any click. Each test starts from World.LoggedIn or Engine.Reset rather than from a previous
 * test's state.
 */
using UnityEngine;
using UnityStandIn;
using Xunit;

public class MenuTests
{
    static void Click(string label) => Commands.Run("click " + label);

    static void OpenGameMenu()
    {
        Commands.Run("GlobalCode GotoScreen GameMenu");
        Engine.Run(0.1f);
    }

    /// <summary>
    /// Buttons are looked up by the rule name plus "Button" under the MainMenu scene object, so
    /// renaming a button object breaks this lookup.
    /// </summary>
    static bool Shown(GameController game, string button) => game.Scenes["MainMenu"].transform.Find(button + "Button").gameObject.activeSelf;

    /// <summary>
    /// Ends on MissionData with the practice mission chosen, one engine second after the click.
    /// </summary>
    static GameController PracticeChosen(string deviceId)
    {
        GameController game = World.LoggedIn(deviceId);
        Click("Play");
        Click("Practice");
        Engine.Run(1);
        return game;
    }

    [Theory]
    [InlineData("Play", "MissionMenu")]
    [InlineData("Settings", "Settings")]
    [InlineData("Get coins", "GetCoins")]
    public void MainMenuButtonsOpenTheirScreens(string label, string screen)
    {
        World.LoggedIn();
        Click(label);
        Assert.Equal(screen, World.Screen);
    }

    [Fact]
    public void DebugAndLogoutShowOnlyInCheatModeAndExitQuits()
    {
        GameController game = World.LoggedIn();
        // Both cheat buttons start hidden for a normal login.
        Assert.False(Shown(game, "Debug") || Shown(game, "Logout"));
        game.isCheatMode = true;
        // Going to Settings and back is what lets MainMenu show its buttons for the new flag; the
        // check is only made after returning.
        game.GotoScreen("Settings");
        Click("Back");
        Assert.True(Shown(game, "Debug") && Shown(game, "Logout"));
        Click("Debug");
        Assert.Equal("Debug", World.Screen);
        Click("Back");
        Click("Exit");
        Assert.True(Engine.QuitRequested);
    }

    [Theory]
    [InlineData("debug-device", true)]
    [InlineData("plain-device", false)]
    public void HelpTogglesCheatModeOnlyForADebugClientAndGoesBack(string deviceId, bool debug)
    {
        // Only the "debug-device" client turns cheat mode on from Help, and a second Help visit
        // leaves it off in both cases, so for a debug client Help switches the flag back and
        // forth.
        GameController game = World.LoggedIn(deviceId);
        Click("Help");
        Assert.Equal("Help", World.Screen);
        Assert.Equal(debug, game.isCheatMode);
        Click("Back");
        Assert.Equal("MainMenu", World.Screen);
        Assert.Equal(debug, Shown(game, "Debug"));
        Click("Help");
        Assert.False(game.isCheatMode);
    }

    [Fact]
    public void QuittingTheMissionOpensTheMainMenuWhichCancelsItAndFadesTheMusic()
    {
        // Closing the opening messages leaves the mission running with zombies spawned, both of
        // which the quit must undo.
        GameController game = PracticeChosen("quit-device");
        Click("Continue");
        Click("Done");
        Engine.Run(1);
        Click("Close");
        Engine.Run(1);
        Assert.True(game.Mm.IsMissionPlaying());
        Assert.NotEmpty(Object.FindObjectsOfType<ZombieController>());
        // A mono clip of 441000 samples at 44100 Hz lasts ten seconds, long enough that only the
        // fade, not the clip's end, can stop it within two seconds.
        game.AudioPlayer.SoundEffects["Music"] = AudioClip.Create("Music", 441000, 1, 44100, false);
        game.AudioPlayer.PlayMusic("Music", null);
        OpenGameMenu();
        Click("Quit mission");
        Assert.True(World.IsOpen("QuitMission"));
        Click("OK");
        Assert.Equal("MainMenu", World.Screen);
        Assert.False(game.Mm.IsMissionPlaying());
        // The test relies on the second AudioSource on the controller being the music source.
        AudioSource music = game.GetComponents<AudioSource>()[1];
        Engine.Run(1);
        // One second after quitting the music still plays below half volume and after two it has
        // stopped, so the fade lasts between one and two seconds.
        Assert.True(music.isPlaying && music.volume < 0.5f);
        Engine.Run(1);
        Assert.False(music.isPlaying);
        Assert.Empty(Object.FindObjectsOfType<ZombieController>());
    }

    [Theory]
    [InlineData("Equipment", "Equipment")]
    [InlineData("Camera view", "Camera")]
    [InlineData("Mission objectives", "MissionData")]
    [InlineData("Settings", "Settings")]
    public void GameMenuButtonsOpenTheirScreens(string label, string screen)
    {
        GameController game = PracticeChosen("game-menu-device");
        // Repair is set first so the check can show that only Camera view switches to Practice
        // while every other button leaves the mode alone.
        game.CurrentCameraMode = GameController.CameraModes.Repair;
        OpenGameMenu();
        Click(label);
        Assert.Equal(screen, World.Screen);
        Assert.Equal(screen == "Camera", game.CurrentCameraMode == GameController.CameraModes.Practice);
    }

    [Fact]
    public void CheatTogglesItsCheckImageAndFreeCoinsStayOffTheServer()
    {
        GameController game = World.LoggedIn("free-coins-device");
        OpenGameMenu();
        GameObject check = game.Scenes["GameMenu"].GetComponent<GameMenuController>().CheckImage;
        Assert.False(check.activeSelf);
        Click("Cheat");
        Assert.True(game.isCheatMode && check.activeSelf);
        Click("Cheat");
        Assert.False(game.isCheatMode || check.activeSelf);
        Click("Free coins");
        // Free coins adds 100 locally, 500 becoming 600.
        Assert.Equal(600, game.GameCoins);
        // Logging the same device in again yields 500, so the extra coins never reached the
        // server.
        Assert.Equal(500, World.LoggedIn("free-coins-device").GameCoins);
    }

    [Theory]
    [InlineData(true, "Map")]
    [InlineData(false, "GameMenu")]
    public void XAndEscapeLeaveTheGameMenuForTheMapOnlyInMapMode(bool mapMode, string screen)
    {
        GameController game = World.LoggedIn();
        game.isMapMode = mapMode;
        OpenGameMenu();
        // In map mode both X and Escape leave for Map; otherwise both keep GameMenu, which
        // GotoScreen reopens between the two checks.
        Click("X");
        Assert.Equal(screen, World.Screen);
        game.GotoScreen("GameMenu");
        Engine.PressKey(KeyCode.Escape);
        Engine.Run(0.1f);
        Assert.Equal(screen, World.Screen);
    }

    [Fact]
    public void StartAndBackButtonsSwitchBetweenMenuAndMap()
    {
        // Main, StartGameButton and BackButton are built by hand on a reset engine, without the
        // game's scenes.
        Engine.Reset();
        Main main = new GameObject("Main").AddComponent<Main>();
        main.menuScreen = new GameObject("Menu");
        main.mapScreen = new GameObject("Map");
        // The menu starts inactive and the map active; a tenth of a second of running must swap
        // them, so Main shows the menu when it starts.
        main.menuScreen.SetActive(false);
        StartGameButton start = new GameObject("Start").AddComponent<StartGameButton>();
        BackButton back = new GameObject("Back").AddComponent<BackButton>();
        start.main = back.main = main;
        Engine.Run(0.1f);
        Assert.True(main.menuScreen.activeSelf && !main.mapScreen.activeSelf);
        // SetActiveFlag on Start shows the map and hides the menu; on Back it does the reverse.
        start.SetActiveFlag();
        Assert.True(!main.menuScreen.activeSelf && main.mapScreen.activeSelf);
        back.SetActiveFlag();
        Assert.True(main.menuScreen.activeSelf && !main.mapScreen.activeSelf);
    }
}
