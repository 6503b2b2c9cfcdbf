/*
 * Tests zombie behaviour on the Camera screen. Each test starts a game with CameraView, places
 * zombies on a ring around the origin with Zombie, advances simulated time with Engine.Run or
 * Engine.Step, and then checks positions, health, the red cover, barricades, civilians, sound and
 * shot counters. RedCover reads GameController.Instance rather than a passed game, so it sees
 * whichever game was started last.
 */
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class ZombieTests
{
    internal static GameController CameraView(int barricadeStrength = 100)
    {
        GameController game = World.Start();
        // The mission is assigned before switching to the Camera screen. The strongly negative
        // AttackHealthPerSecond makes an attack lower health visibly within a one-second run.
        game.Mm.loadedMission = new MissionDTO { AttackHealthPerSecond = -1000, BarricadeStrength = barricadeStrength, BarricadeTakeHit = -10 };
        game.GotoScreen("Camera");
        return game;
    }

    static ZombieController Zombie(GameController game, float bearing, float distance, bool walk = true)
    {
        // Rotating forward about the vertical axis turns bearing 90 into (1,0,0), so a distance of
        // 6 places the zombie at x=6, and LookRotation(-d) faces it toward the origin.
        Vector3 d = Quaternion.Euler(0, bearing, 0) * Vector3.forward;
        ZombieController z = Object.Instantiate(game.ZombiePrefab, d * distance, Quaternion.LookRotation(-d)).GetComponent<ZombieController>();
        // Passing walk=false leaves the zombie idle, so a test can set its state or flags first.
        if (walk) z.Walk();
        return z;
    }

    static bool RedCover()
    {
        return GameController.Instance.Scenes["Camera"].GetComponent<CameraController>().RedCover.activeSelf;
    }

    [Fact]
    public void ZombieWalksToThePlayerAttacksWithTheRedCoverAndDiesWhenHit()
    {
        GameController game = CameraView();
        ZombieController z = Zombie(game, 90, 6);
        // At the Walk speed of 1 per second, six seconds covers the six units to the origin.
        Engine.Run(6);
        Assert.True(RedCover());
        float health = game.HealthPercent;
        Engine.Run(1);
        Assert.InRange(game.HealthPercent, 0, health - 0.001f);
        Vector3 p = z.transform.position;
        z.Hit();
        health = game.HealthPercent;
        Engine.Run(2);
        Assert.False(RedCover());
        // Over two seconds after the hit, neither the zombie's position nor the health changes.
        Assert.Equal((p, health), (z.transform.position, game.HealthPercent));
    }

    [Theory]
    [InlineData("Walk", 1)]
    [InlineData("Chase", 2.5f)]
    [InlineData("HyperChase", 5)]
    public void MovingZombieTurnsToThePlayer(string state, float speed)
    {
        ZombieController z = Zombie(CameraView(), 90, 40, false);
        z.transform.rotation = Quaternion.identity;
        Engine.Run(0.1f);
        // The state name is invoked by reflection, so it must name a public parameterless method
        // of ZombieController.
        typeof(ZombieController).GetMethod(state).Invoke(z, null);
        Engine.Run(4);
        Vector3 p = z.transform.position;
        Engine.Run(1);
        Assert.InRange(Vector3.Distance(p, z.transform.position), speed * 0.95f, speed * 1.05f);
        // The zombie started facing identity (forward), so a heading within 40 degrees of the
        // origin shows that it turned.
        Assert.InRange(Quaternion.Angle(z.transform.rotation, Quaternion.LookRotation(-p)), 0, 40);
    }

    [Fact]
    public void FastZombieSwitchesFromWalkToHyperChaseAfterItsCountdown()
    {
        ZombieController z = Zombie(CameraView(), 90, 40, false);
        z.isFastZombie = true;
        // The fixed seed makes the random countdown repeat from run to run.
        Random.InitState(2);
        z.Walk();
        Stopwatch clock = Stopwatch.StartNew();
        float step;
        do
        {
            Vector3 p = z.transform.position;
            Engine.Step(0.02f);
            Thread.Sleep(2);
            step = Vector3.Distance(p, z.transform.position);
        } while (step < 0.05f && clock.ElapsedMilliseconds < 1900);
        Assert.InRange(clock.ElapsedMilliseconds, 900, 1800);
        Assert.InRange(step, 0.09f, 0.11f);
    }

    [Fact]
    public void ZombieBreaksABarricadeThenWalksOn()
    {
        ZombieController z = Zombie(CameraView(30), 0, 9);
        GameObject barricade = GameObject.Find("Barricade0");
        Engine.Run(4.2f);
        // Unobstructed walking from z=9 would reach about 4.8 in 4.2 s, so a position of 5.5–5.8
        // shows the zombie held at the barricade.
        Assert.InRange(z.transform.position.z, 5.5f, 5.8f);
        Assert.True(barricade.activeSelf);
        Engine.Run(1.5f);
        Assert.False(barricade.activeSelf);
        // Strength 30 with hits of -10 lets the barricade last several hits before it is
        // deactivated.
        Assert.InRange(z.transform.position.z, 4, 5.4f);
    }

    [Fact]
    public void WithACivilianTheCivilianDiesInsteadOfThePlayerTakingDamage()
    {
        GameController game = CameraView();
        game.CiviliansItem = new ActionItemDTO("Prop", "Civilian");
        Zombie(game, 90, 3.5f);
        Engine.Run(3);
        Assert.False(game.isCivilianDead);
        Engine.Run(2);
        // The civilian dies, the red cover stays off and health remains at the full 100.
        Assert.Equal((true, false, 100f), (game.isCivilianDead, RedCover(), game.HealthPercent));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ZombieSoundsPlayOnlyWhileSoundIsOn(bool on)
    {
        GameController game = CameraView();
        game.Settings["Sound"] = on;
        ZombieController z = Zombie(game, 90, 20, false);
        // The short run lets the zombie initialise before its audio is checked.
        Engine.Run(0.1f);
        AudioSource audio = z.GetComponent<AudioSource>();
        Assert.False(audio.isPlaying);
        z.Hit();
        Assert.Equal(on, audio.isPlaying);
    }

    [Fact]
    public void TapShootsAlongTheDraggedViewAndCountsAKillOnce()
    {
        GameController game = CameraView();
        Zombie(game, 10, 15, false);
        Engine.Run(0.1f);
        Commands.Run("tap CameraButton");
        Assert.Equal((1, 0), (game.Mm.shots, game.Mm.zombiesKilled));
        Commands.Run("drag CameraButton 50");
        Commands.Run("tap CameraButton");
        Commands.Run("tap CameraButton");
        // Three taps count three shots, but the second hit on the already dead zombie adds no
        // kill.
        Assert.Equal((3, 1), (game.Mm.shots, game.Mm.zombiesKilled));
    }

    [Fact]
    public void RedCoverStaysWhileAnyZombieAttacks()
    {
        GameController game = CameraView();
        ZombieController a = Zombie(game, 90, 4), b = Zombie(game, -90, 4);
        Engine.Run(4);
        a.Hit();
        Engine.Run(0.1f);
        // Zombie b is still attacking, so the cover stays on until b is destroyed.
        Assert.True(RedCover());
        Object.Destroy(b.gameObject);
        Engine.Run(0.1f);
        Assert.False(RedCover());
    }
}
