/*
 * Drives game messages through GameController.GameMessage and GameMessageController, checking each
 * panel's fade, text, close button and close listener over engine time. Messages() logs in and
 * loads a fixed mission so the costs and score in the texts are known. The arguments passed are
 * the panel name, a flag that keeps the close button hidden when true, a close listener, a timeout
 * in seconds where 0 means none, and text arguments.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class GameMessageTests
{
    static GameMessageController Messages(out GameController game)
    {
        game = World.LoggedIn();
        // Repair cost 50, bonus 100 and kill factor 5 feed the panel texts; the MissionCompleted
        // score of 110 is 100 + 2 kills × 5.
        game.Mm.loadedMission = new MissionDTO { Name = "Practice", BarricadeRepairCost = 50, MissionBonus = 100, KillFactor = 5 };
        return GameObject.Find("GameMessage").GetComponent<GameMessageController>();
    }

    static Transform Panel(GameMessageController m, string name)
    {
        // Panels are looked up by name under the controller's Canvas.
        return m.GetComponentInChildren<Canvas>().transform.Find(name);
    }

    [Fact]
    public void MessageFadesInGetsTheCloseButtonAfterHalfASecondAndClosesOnce()
    {
        GameMessageController m = Messages(out GameController game);
        int closed = 0;
        game.GameMessage("Objective", false, s => closed++, 0f, string.Empty, "Find the radio");
        CanvasGroup group = Panel(m, "Objective").GetComponent<CanvasGroup>();
        // The panel fades in: partly visible at 0.1 s, fully at 0.4 s, and the close button is
        // still hidden at that point.
        Engine.Run(0.1f);
        Assert.InRange(group.alpha, 0.1f, 0.9f);
        Engine.Run(0.3f);
        Assert.Equal(1, group.alpha);
        Assert.False(m.CloseButton.activeSelf);
        Engine.Run(0.2f);
        // By 0.6 s the objective text has been filled in from its single argument.
        Assert.Equal("Your first objective is: Find the radio", Panel(m, "Objective").GetComponentInChildren<Text>().text);
        Commands.Run("click Close");
        Engine.Run(1);
        // The listener runs exactly once after Close, and no message stays active.
        Assert.Equal((1, false), (closed, m.IsMessageActive()));
    }

    [Theory]
    [InlineData("LostHealth", "12", "You lost 12pp health fighting the Zombies")]
    [InlineData("Objective", "The radio|Go home", "Objective The radio completed\nYour next objective is: Go home")]
    [InlineData("AskRepairHouse", "", "Repair barricades around your Safe House before fighting the Zombies?\n Cost: 50 zcash")]
    [InlineData("AskExtraRepair", "", "Do you want to buy an extra repair of your safe house?\n Cost: 50 zcash")]
    [InlineData("MissionCompleted", "", "Practice completed!\nCongratulations - you are a Zuvivor.\n\nItems picked: 0\nObjectives: 0\nZombies killed: 2\nShots fired: 3\nScore: 110")]
    public void PanelsShowTheirTexts(string name, string args, string text)
    {
        GameMessageController m = Messages(out GameController game);
        game.Mm.shots = 3;
        game.Mm.zombiesKilled = 2;
        // Text arguments are split on |, so an empty string gives one empty argument.
        game.GameMessage(name, true, null, 0f, args.Split('|'));
        Engine.Run(0.6f);
        Assert.Equal(text, Panel(m, name).GetComponentInChildren<Text>().text);
        Assert.False(m.CloseButton.activeSelf);
    }

    [Fact]
    public void TimeoutClosesAndSeveralPanelsRunTheListenerOnceAfterTheFadeOut()
    {
        GameMessageController m = Messages(out GameController game);
        string closed = string.Empty;
        game.GameMessage("ZombiesPrepare", true, s => closed += s + ";", 0f);
        game.GameMessage("CivilianDied", true, null, 0f);
        Engine.Run(0.5f);
        // With two panels open one CloseGameMessage closes both; the listener waits for the
        // fade-out, then runs once with the close argument.
        m.CloseGameMessage("Yes");
        Engine.Run(0.1f);
        Assert.Equal((string.Empty, true), (closed, m.IsMessageActive()));
        Engine.Run(0.4f);
        Assert.Equal(("Yes;", false), (closed, m.IsMessageActive()));
        // A 1 s timeout: the panel is still open at 0.9 s and closed by 1.4 s, with the listener
        // run.
        game.GameMessage("OutOfEnergy", true, s => closed += "timeout", 1f);
        Engine.Run(0.9f);
        Assert.True(World.IsOpen("OutOfEnergy"));
        Engine.Run(0.5f);
        Assert.Equal(("Yes;timeout", false), (closed, m.IsMessageActive()));
        game.GameMessage("OutOfEnergy", false, null, 1f);
        Engine.Run(0.2f);
        // Closing by hand at 0.2 s, before the 1 s timeout, means the close button that would come
        // at 0.5 s never appears.
        m.CloseGameMessage();
        Engine.Run(0.4f);
        Assert.False(m.CloseButton.activeSelf);
        // The closed OutOfEnergy message does not stop a new one from opening.
        game.GameMessage("CivilianDied", true, null, 0f);
        Engine.Run(1);
        Assert.True(World.IsOpen("CivilianDied"));
    }

    [Fact]
    public void DelayedMessageOpensAfterItsDelayAndAnUnknownNameOnlyLogs()
    {
        GameMessageController m = Messages(out GameController game);
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        // Console output is captured because the log line for an unknown name is read from it.
        Console.SetOut(log);
        m.OpenGameMessage("Nothing", false, null, 1f, null);
        Console.SetOut(console);
        Assert.Contains("GameMessage not found: Nothing", log.ToString());
        // The 2 s delay: nothing is active at 1.9 s, and the panel is open by 2.1 s.
        game.GameMessageDelayed("MissionTimeUp", false, null, 0f, 2f);
        Engine.Run(1.9f);
        Assert.False(m.IsMessageActive());
        Engine.Run(0.2f);
        Assert.True(World.IsOpen("MissionTimeUp"));
    }
}
