/*
 * Tests MissionManager both inside a running game and on bare instances. Serve starts one
 * in-process ASP.NET Core server on a free loopback port the first time, then on each call clears
 * the request log, swaps the reply function and points the game at it, so a test can fake both the
 * mission JSON and the nearestRoads answer and later inspect the URLs the game sent. RadioSilence
 * edits the first mission of missions.json for such replies, while Placed, Listed and OnStreet
 * read back where items ended up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class MissionManagerTests
{
    /// <summary>
    /// Shared by every test in the class; only the reply and the request log change between tests.
    /// </summary>
    static WebApplication fake;
    static readonly List<string> requests = new List<string>();
    /// <summary>
    /// Read on each request, so replacing it changes what the already running server answers.
    /// </summary>
    static Func<string, string> reply;

    /// <summary>
    /// Sends the game's requests to a server of the test that keeps them and answers with answer.
    /// </summary>
    static void Serve(Func<string, string> answer)
    {
        if (fake == null)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            // Port 0 makes Kestrel bind a free port, read back later through fake.Urls.
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0));
            fake = builder.Build();
            fake.Run(c =>
            {
                // Path and query are unescaped before they are stored, so tests can split on
                // "points=", "|" and "," directly.
                string url = Uri.UnescapeDataString(c.Request.Path + c.Request.QueryString);
                // Locked because requests arrive on server threads while the test thread reads the
                // list.
                lock (requests) requests.Add(url);
                return c.Response.WriteAsync(reply(url));
            });
            fake.Start();
        }
        // Clearing on every call keeps only the current test's requests.
        requests.Clear();
        reply = answer;
        World.PointAt(fake.Urls.First());
    }

    static string RadioSilence(Action<JsonObject> change)
    {
        // Taken from the first entry of the Missions array in missions.json beside the test
        // binaries; change edits it before it is serialised.
        JsonObject mission = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "missions.json")))["Missions"][0].AsObject();
        change(mission);
        return mission.ToJsonString();
    }

    static string[] Listed(string url)
    {
        // Pulls the points parameter out of a roads request: "...points=1,2|3,4&x" gives ["1,2",
        // "3,4"], each a latitude,longitude pair.
        return url.Split("points=")[1].Split('&')[0].Split('|');
    }

    static ActionItemDTO[] Placed(MissionManager mm)
    {
        // Gathers map items and the items of all objectives, counting an objective without items
        // as empty.
        return mm.loadedMission.MapActionItems.Concat(mm.GetMissionObjectives().SelectMany(o => o.ActionItems ?? new ActionItemDTO[0])).ToArray();
    }

    static FightDTO Fight(string composition, int pct)
    {
        return new FightDTO { Composition = composition, Pct = pct, MinDist = 15, MaxDist = 25 };
    }

    static bool OnStreet(float degrees)
    {
        // A coordinate passes when it has at most three decimals: 59.123 gives 59123.0 and passes,
        // 59.1234 gives 59123.4, off by 0.4, and fails.
        return Math.Abs(degrees * 1000.0 - Math.Round(degrees * 1000.0)) < 0.01;
    }

    [Theory]
    [InlineData("ToSafeHouse", "Hold it", "SafeHouse", "Go home")]
    [InlineData("ToSafeHouseAndDefend", "Hold it", "SafeHouseAttack", "Hold it")]
    [InlineData("ToSafeHouseAndDefend", "", "SafeHouseAttack", "Return to your Safe House")]
    [InlineData("Stay", "Hold it", null, null)]
    public void OutsideMapModeOnlyTheSafeHouseObjectiveOfTheFinishActionIsLeft(string finishAction, string text2, string type, string description)
    {
        GameController game = World.LoggedIn();
        // Only the finish action and its two texts differ from the stored mission; Text1 is always
        // "Go home".
        string mission = RadioSilence(m => { m["FinishAction"] = finishAction; m["FinishActionText1"] = "Go home"; m["FinishActionText2"] = text2; });
        Serve(url => mission);
        game.Mm.SetMissionIndex(0);
        game.Mm.LoadMission();
        Engine.Run(1);
        // Outside map mode map items are dropped and no objective counts for score; one safehouse
        // objective is left, described by Text1 for ToSafeHouse and by Text2 for
        // ToSafeHouseAndDefend, or by "Return to your Safe House" when Text2 is empty, and Stay
        // leaves none.
        Assert.Empty(game.Mm.loadedMission.MapActionItems);
        Assert.Equal(0, game.Mm.objectiveCountForScore);
        ObjectiveDTO objective = game.Mm.GetMissionObjectives().SingleOrDefault();
        Assert.Equal((type, description), (objective?.Type, objective?.Description));
    }

    [Fact]
    public void MapMissionPlacesItsItemsOnRoadPointsSnappedByTheServer()
    {
        GameController game = World.LoggedIn();
        // Map mode is set through the command, and unlike the next test no reply is faked.
        Commands.Run("GlobalCode isMapMode=true");
        game.Mm.SetMissionIndex(0);
        game.Mm.LoadMission();
        Engine.Run(1);
        MissionManager mm = game.Mm;
        // gridDelta stays at 100, against 200 after the retry in the next test, so the first
        // snapping answer was enough.
        Assert.Equal(100, mm.gridDelta);
        Assert.DoesNotContain(null, mm.gridLatLong.Cast<LatLongDTO>());
        Assert.Equal(new[] { "The radio", "The survivor", "" }, mm.GetMissionObjectives().Select(o => o.Name));
        // Of the three objectives, two count for score.
        Assert.Equal(2, mm.objectiveCountForScore);
        Assert.Equal(4, mm.mapItems.Count);
        ActionItemDTO[] items = Placed(mm);
        Assert.All(items, i => Assert.True(OnStreet(i.Latitude) || OnStreet(i.Longitude)));
        Assert.Equal(5, items.Select(i => (i.Latitude, i.Longitude)).Distinct().Count());
    }

    [Fact]
    public void TooFewSnappedPointsRetryOnABiggerGridThenFallBackToTheGridCellsListed()
    {
        GameController game = World.LoggedIn();
        game.isMapMode = true;
        string mission = RadioSilence(m => { });
        // Roads requests get back only the first two listed points, with originalIndex 0 and 1;
        // every other request gets the mission.
        Serve(url => !url.Contains("nearestRoads") ? mission : "{\"snappedPoints\":[" + string.Join(",", Listed(url).Take(2).Select((p, k) =>
            "{\"location\":{\"latitude\":" + p.Split(',')[0] + ",\"longitude\":" + p.Split(',')[1] + "},\"originalIndex\":" + k + "}")) + "]}");
        game.Mm.SetMissionIndex(0);
        game.Mm.LoadMission();
        Engine.Run(1);
        string[] roads = requests.Where(r => r.Contains("nearestRoads")).ToArray();
        // Two points are too few, so the game asks once more with gridDelta doubled from 100 to
        // 200, and then asks no further.
        Assert.Equal(2, roads.Length);
        Assert.Equal(200, game.Mm.gridDelta);
        string[] listed = Listed(roads[1]);
        // notSnappedRoads is private and read by reflection, so renaming the field breaks this
        // test.
        var fallback = (List<SnappedPointsListItemDTO>)typeof(MissionManager).GetField("notSnappedRoads", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Mm);
        // Indices 2 through 99, the 98 listed cells that got no snapped point, become the
        // fallback, each keeping its own listed coordinates.
        Assert.Equal(Enumerable.Range(2, 98), fallback.Select(p => p.originalIndex));
        Assert.All(fallback, p => Assert.Equal(listed[p.originalIndex], p.location.latitude + "," + p.location.longitude));
        // Every placed item ends on a listed cell, snapped or taken from the fallback.
        Assert.All(Placed(game.Mm), i => Assert.Contains(i.Latitude + "," + i.Longitude, listed));
    }

    [Fact]
    public void ItemsShowWhenCompletedOutOfRangeRevealedToStayOrInRange()
    {
        // Built without a game; GetLatLong turns metre offsets into coordinates, so the distances
        // below are in metres.
        MissionManager mm = new MissionManager { mapItems = new List<ActionItemDTO>(),
            loadedMission = new MissionDTO { GlobalItemVisibilityRange = 200, MapItemsStayVisible = "True", ObjectiveItemsStayVisible = "False" } };
        // Places a Prop the given metres along GetLatLong's first axis and adds it to mapItems.
        ActionItemDTO Item(string visibility, float metres, int range = 0)
        {
            LatLongDTO at = mm.GetLatLong(metres, 0);
            ActionItemDTO item = new ActionItemDTO("Prop", "Radio") { Visibility = visibility, InteractionRange = range, Latitude = at.latitude, Longitude = at.longitude };
            mm.mapItems.Add(item);
            return item;
        }
        // At 250 m the item lies outside the global 200 m range; an addVisibilityRange of 100
        // widens it to 300 and marks it Revealed, but Revealed alone does not keep it shown once
        // the extra range is removed.
        ActionItemDTO far = Item("GlobalItemVisibilityRange", 250);
        Assert.False(mm.IsItemVisible(far));
        mm.addVisibilityRange = 100;
        Assert.True(mm.IsItemVisible(far) && far.Revealed);
        mm.addVisibilityRange = 0;
        Assert.False(mm.IsItemVisible(far));
        // Listed as outside any objective, a revealed item stays visible, matching
        // MapItemsStayVisible "True".
        mm.mapItemsNotInObjective.Add(far);
        Assert.True(mm.IsItemVisible(far));
        // InteractionRange uses the item's own range: 55 m within 60 is visible, 65 m is not.
        Assert.True(mm.IsItemVisible(Item("InteractionRange", 55, 60)));
        Assert.False(mm.IsItemVisible(Item("InteractionRange", 65, 60)));
        Assert.True(mm.IsItemVisible(Item("IgnoreRange", 9000)));
        // A completed item shows at any distance, but only while it is still in mapItems.
        ActionItemDTO done = Item("InteractionRange", 9000);
        done.Completed = true;
        Assert.True(mm.IsItemVisible(done));
        mm.mapItems.Remove(done);
        Assert.False(mm.IsItemVisible(done));
    }

    [Fact]
    public void CompletingAnObjectivesItemsMakesTheNextCurrentWithItsWhenActiveItems()
    {
        ActionItemDTO radio = new ActionItemDTO("Prop", "Radio") { ActionType = "PickUp" }, horde = new ActionItemDTO("Zombie", "MF") { ActionType = "Fight" };
        ActionItemDTO survivor = new ActionItemDTO("Civilian", "Survivor") { ActionType = "PickUp" }, food = new ActionItemDTO("Food", "Apple") { ActionType = "PickUp" };
        // first shows its items always and second only while active; food belongs to no objective
        // and home is a safehouse objective left for last.
        ObjectiveDTO first = new ObjectiveDTO("first") { ActionItems = new[] { radio, horde }, ItemsOnMap = "Always" };
        ObjectiveDTO second = new ObjectiveDTO("second") { ActionItems = new[] { survivor }, ItemsOnMap = "WhenActive" };
        MissionManager mm = new MissionManager { isMapMode = true, mapItems = new List<ActionItemDTO> { radio, horde, food },
            loadedMission = new MissionDTO { Objectives = new[] { first, second, new ObjectiveDTO("home") { Type = "SafeHouse" } } } };
        mm.mapItemsNotInObjective.Add(food);
        mm.GetNextObjective();
        mm.ItemPicked(food);
        mm.ItemPicked(radio);
        // ItemPicked does not complete the Fight item, so first stays current until ZombiesKilled
        // finishes the horde.
        mm.ItemPicked(horde);
        Assert.Same(first, mm.CurrentObjective);
        Assert.False(horde.Completed);
        mm.ZombiesKilled(horde);
        Assert.Same(second, mm.CurrentObjective);
        // With second current, mapItems holds only its WhenActive item: first's finished items and
        // food are gone.
        Assert.Equal(new[] { survivor }, mm.mapItems);
        mm.ItemPickedAndDropped(survivor);
        ActionItemDTO dropped = Assert.Single(mm.mapItems);
        // Picking up and dropping puts a new item of the same Item back on the map and flags
        // UpdateMap.
        Assert.True(dropped.Item == survivor.Item && mm.IsMapActionItem(dropped) && mm.UpdateMap);
        Assert.False(mm.IsMissionDone);
        // EnterAnySafehouse returns false yet completes the home objective and the mission, giving
        // four items handled and three objectives finished.
        Assert.False(mm.EnterAnySafehouse());
        Assert.True(mm.IsMissionDone);
        Assert.Equal((4, 3), (mm.itemsPicked, mm.finishedObjectives));
    }

    [Fact]
    public void FightRiskGrowsWithTheDistanceAndFightsArePickedByTheirWeight()
    {
        MissionManager mm = new MissionManager { loadedMission = new MissionDTO { RandomFightRiskPer100m = 10,
            RandomFights = new[] { Fight("M", 50), Fight("MF", 30), Fight("MMF", 20) } } };
        // With no fight chosen yet the composition is empty and the pattern Normal.
        Assert.Equal((string.Empty, "Normal"), (mm.GetZombieFightComposition(false), mm.GetZombieFightPattern(false)));
        // A fixed seed keeps the statistical ranges below repeatable.
        UnityEngine.Random.InitState(5);
        Assert.Equal(0, Enumerable.Range(0, 500).Count(i => mm.IsFightUp(0)));
        // Risk is 10 per 100 m: no fight at 0 m, and at 500 m, 50 percent, about 1000 of 2000
        // draws.
        Assert.InRange(Enumerable.Range(0, 2000).Count(i => mm.IsFightUp(500)), 900, 1100);
        // At 1000 m the risk reaches 100 percent, and fights are chosen by Pct 50, 30 and 20, near
        // 1000, 600 and 400 of the picks.
        string[] picks = Enumerable.Range(0, 2000).Where(i => mm.IsFightUp(1000)).Select(i => mm.GetZombieFightComposition(false)).ToArray();
        Assert.InRange(picks.Count(c => c == "M"), 900, 1100);
        Assert.InRange(picks.Count(c => c == "MF"), 500, 700);
        Assert.InRange(picks.Count(c => c == "MMF"), 300, 500);
        // A mission parsed from JSON with only the risk set still reports a fight at 1000 m, even
        // with no RandomFights given.
        mm.loadedMission = JsonUtility.FromJson<MissionDTO>("{\"RandomFightRiskPer100m\":100}");
        Assert.True(mm.IsFightUp(1000));
    }

    [Fact]
    public void SafeHouseWavesComeInTurnUntilNoneRemain()
    {
        // Waves come in array order: MF, then MMF once MF is completed;
        // CompleteSafeHouseAttackWave returns whether a wave remains, and after the last the
        // composition is null.
        MissionManager mm = new MissionManager { loadedMission = new MissionDTO { SafeHouseAttackWaves = new[] { Fight("MF", 100), Fight("MMF", 100) } } };
        Assert.Equal("MF", mm.GetZombieFightComposition(true));
        // The distance falls between MinDist 15 and 24 for a MaxDist of 25.
        Assert.InRange(mm.GetZombieFightDistance(true), 15, 24);
        Assert.True(mm.CompleteSafeHouseAttackWave());
        Assert.Equal("MMF", mm.GetZombieFightComposition(true));
        Assert.False(mm.CompleteSafeHouseAttackWave());
        Assert.Null(mm.GetZombieFightComposition(true));
    }

    [Theory]
    [InlineData(600, false)]
    [InlineData(600.9, false)]
    [InlineData(601, true)]
    public void MissionTimeIsUpOneGraceSecondAfterItsLimit(double seconds, bool up)
    {
        MissionManager mm = new MissionManager { loadedMission = new MissionDTO { TimeLimitMinutes = 10 }, startTime = DateTime.UtcNow };
        // With a ten-minute limit 600 s and 600.9 s are not yet up, 601 s is, one grace second
        // past the limit.
        Assert.Equal(up, mm.IsMissionTimeUp(mm.startTime.AddSeconds(seconds)));
    }

    [Fact]
    public void CompletingThePracticeMissionAgainReplacesOnlyABetterScore()
    {
        GameController game = World.LoggedIn("mm-complete");
        (string, int, int) Complete(int kills)
        {
            // Index 1 is the practice mission; each call reloads it, sets the kill count and ends
            // it as a success.
            game.Mm.SetMissionIndex(1);
            game.Mm.LoadMission();
            Engine.Run(1);
            game.Mm.zombiesKilled = kills;
            game.Mm.StartMission();
            game.Mm.EndMission(true);
            Engine.Run(1);
            return (game.Mm.completeMissionDTO.status, game.GameCoins, game.Score);
        }
        // The first win scores 105 and pays 50; two kills score a better 110 and REPLACE it,
        // paying 50 more; no kills is INFERIOR, leaving the score at 110 yet still paying 50.
        Assert.Equal(("FIRST", 550, 105), Complete(1));
        Assert.Equal(("REPLACE", 600, 110), Complete(2));
        Assert.Equal(("INFERIOR", 650, 110), Complete(0));
    }

    [Fact]
    public void GetLatLongIsTheInverseOfGetScenePosition()
    {
        MissionManager mm = new MissionManager();
        mm.SetMapOrigin(60, 10);
        LatLongDTO at = mm.GetLatLong(300, 400);
        // From origin 60, 10 the offsets 300 and 400 map back to scene x 400, z 300 within one
        // unit, so GetLatLong's first argument is the z offset and its second the x offset.
        Assert.InRange(Vector3.Distance(mm.GetScenePosition(at.latitude, at.longitude), new Vector3(400, 0, 300)), 0, 1);
    }
}
