/*
 * Plays the practice mission through the UI: logging in, choosing it from the list, closing
 * messages and aiming the camera at each zombie before tapping to shoot, until the mission is won,
 * lost or quit. The helpers build on each other: Practice reaches MissionData, Started continues
 * through Equipment into the running mission, and CloseMessage and ShootEachZombie run the engine
 * a second afterwards so the next wave or message can appear. Each test uses its own device id.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class MissionFlowTests
{
    /// <summary>
    /// Logs in, opens Play and chooses the practice mission; ends on MissionData.
    /// </summary>
    public static GameController Practice(string deviceId)
    {
        GameController game = World.LoggedIn(deviceId);
        Commands.Run("click Play");
        Commands.Run("click Practice");
        Engine.Run(1);
        return game;
    }

    static GameController Started(string deviceId)
    {
        GameController game = Practice(deviceId);
        // Continue leads to Equipment and Done starts the mission in the Camera view.
        Commands.Run("click Continue");
        Commands.Run("click Done");
        Engine.Run(1);
        return game;
    }

    static void CloseMessage()
    {
        Commands.Run("click Close");
        Engine.Run(1);
    }

    static ZombieController[] Zombies()
    {
        return Object.FindObjectsOfType<ZombieController>();
    }

    static void ShootEachZombie(GameController game)
    {
        // Turning the Camera scene's ViewCamera toward a zombie before each tap gives one shot per
        // zombie, so two zombies make two shots and two kills.
        Transform view = game.Scenes["Camera"].GetComponent<CameraController>().ViewCamera.transform;
        // The zombie list is taken once before the loop, so any zombie spawned during it is not
        // shot.
        foreach (ZombieController zombie in Zombies())
        {
            view.LookAt(zombie.transform.position);
            Commands.Run("tap CameraButton");
        }
        Engine.Run(1);
    }

    [Fact]
    public void PlayListsTheMissionsAndChoosingOneShowsItsData()
    {
        GameController game = World.LoggedIn("flow-list");
        Commands.Run("click Play");
        Button[] rows = GameObject.Find("MissionPanel").GetComponentsInChildren<Button>();
        Assert.Equal(new[] { "Radio Silence", "Practice: Hold the House", "The Long Night" },
            rows.Select(r => r.GetComponentInChildren<Text>().text));
        // The third mission is listed but cannot be chosen.
        Assert.Equal(new[] { true, true, false }, rows.Select(r => r.interactable));
        Commands.Run("click Practice");
        Engine.Run(1);
        Assert.Equal("MissionData", World.Screen);
        Assert.Equal("Practice: Hold the House", GameObject.Find("Name").GetComponent<Text>().text);
        Assert.StartsWith("Zombies are coming.", GameObject.Find("Description").GetComponent<Text>().text);
        // Each objective line ends with a newline, even the last.
        Assert.Equal("Defend your Safe House\n", GameObject.Find("Objectives").GetComponent<Text>().text);
        Commands.Run("click Continue");
        Assert.Equal("Equipment", World.Screen);
    }

    [Fact]
    public void PracticeMissionIsDefendedWaveByWaveAndCompletedWithTheServersReward()
    {
        GameController game = Started("flow-practice");
        Assert.Equal("Camera", World.Screen);
        Assert.True(World.IsOpen("Objective") && World.IsOpen("ZombiesPrepare"));
        // A single close after start clears both opening messages and brings the first wave of
        // two.
        CloseMessage();
        Assert.Equal(2, Zombies().Length);
        ShootEachZombie(game);
        // Waves of 2 and 3 zombies give five kills from five shots and a score of 125; with 1 and
        // 2 kills giving 105 and 110 in MissionManagerTests this matches 100 plus 5 per kill, and
        // the win raises coins from 500 to 550.
        Assert.Equal((2, 2), (game.Mm.zombiesKilled, game.Mm.shots));
        Assert.True(World.IsOpen("ZombiesPrepare"));
        Assert.Empty(Zombies());
        CloseMessage();
        Assert.Equal(3, Zombies().Length);
        ShootEachZombie(game);
        Assert.True(World.IsOpen("MissionCompleted"));
        Assert.Contains("Zombies killed: 5\nShots fired: 5\nScore: 125",
            GameObject.Find("MissionCompleted").GetComponentInChildren<Text>().text);
        Assert.Equal((550, 125), (game.GameCoins, game.Score));
        CloseMessage();
        Assert.Equal("MainMenu", World.Screen);
    }

    [Theory]
    [InlineData("OutOfHealth")]
    [InlineData("MissionTimeUp")]
    public void LosingEndsTheMissionWithoutRewardAndClosesToTheMainMenu(string message)
    {
        GameController game = Started("flow-lose");
        CloseMessage();
        if (message == "OutOfHealth")
        {
            // Health is set just above zero and the engine run a second at a time, at most sixty
            // times, until OutOfHealth opens.
            game.HealthPercent = 0.01f;
            for (int i = 0; i < 60 && !World.IsOpen(message); i++) Engine.Run(1);
        }
        else
        {
            // Moving the start 601 seconds back passes a ten-minute limit together with its
            // one-second grace; the test needs this to exceed the practice mission's limit.
            game.Mm.startTime = game.Mm.startTime.AddSeconds(-601);
        }
        Engine.Run(1);
        Assert.True(World.IsOpen(message));
        Assert.False(game.Mm.IsMissionPlaying());
        Assert.Empty(Zombies());
        CloseMessage();
        Assert.Equal("MainMenu", World.Screen);
        // Losing pays nothing, so coins stay at 500.
        Assert.Equal(500, game.GameCoins);
    }

    [Fact]
    public void GameMenuShowsTheObjectivesAndQuitsTheMission()
    {
        GameController game = Started("flow-menu");
        CloseMessage();
        Commands.Run("GlobalCode GotoScreen GameMenu");
        Engine.Run(0.1f);
        Commands.Run("click Mission objectives");
        Assert.Equal("Practice: Hold the House", GameObject.Find("Name").GetComponent<Text>().text);
        Commands.Run("click Continue");
        // During a mission Continue on the objectives returns to GameMenu, whereas before it leads
        // on to Equipment.
        Assert.Equal("GameMenu", World.Screen);
        Commands.Run("click Quit mission");
        Engine.Run(1);
        Assert.True(World.IsOpen("QuitMission"));
        Commands.Run("click OK");
        Engine.Run(1);
        Assert.Equal("MainMenu", World.Screen);
        Assert.False(game.Mm.IsMissionPlaying());
    }

    [Fact]
    public void BarricadeStandsNineHitsAndBreaksAtTheTenth()
    {
        Started("flow-barricade");
        BarricadeController barricade = GameObject.Find("Barricade0").GetComponent<BarricadeController>();
        // Hits are dealt on the controller directly, without any zombie involved.
        for (int i = 0; i < 9; i++) barricade.TakeHit();
        Assert.True(barricade.gameObject.activeSelf);
        barricade.TakeHit();
        Assert.False(barricade.gameObject.activeSelf);
    }
}
