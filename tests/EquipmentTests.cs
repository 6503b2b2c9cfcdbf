/*
 * Checks the Equipment screen reached from a practice mission: the item rows, buying and returning
 * items, and what Done commits. Equipment() starts from 500 coins, 50% energy and 40% health, so
 * every change below can be traced from those values. Click lets 0.1 s of engine time pass after
 * each click so the screen can update before the next one.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class EquipmentTests
{
    static GameController Equipment(string deviceId)
    {
        GameController game = MissionFlowTests.Practice(deviceId);
        game.EnergyPercent = 50;
        game.HealthPercent = 40;
        Commands.Run("click Continue");
        Engine.Run(0.1f);
        return game;
    }

    static void Click(params string[] labels)
    {
        foreach (string label in labels)
        {
            Commands.Run("click " + label);
            Engine.Run(0.1f);
        }
    }

    [Fact]
    public void BuyingAndReturningMoveCoinsAndFoodAndMedicActAtOnceUntilLeftWithoutDone()
    {
        GameController game = Equipment("equip-buy");
        Button[] rows = GameObject.Find("InventoryContent").GetComponentsInChildren<Button>();
        // Row texts read name/price; the pistol row has no price, cannot be clicked and shows its
        // check image.
        Assert.Equal(new[] { "Apple/10", "FirstAid/20", "Pistol/", "Extra ammo/15", "Backpack/25", "Walkie-talkie/30" },
            rows.Select(r => string.Join("/", r.GetComponentsInChildren<Text>().Select(t => t.text))));
        Assert.Equal(new[] { true, true, false, true, true, true }, rows.Select(r => r.interactable));
        Assert.True(rows[2].transform.Find("CheckImage").gameObject.activeSelf);
        // Apple costs 10 and adds 20 energy, FirstAid costs 20 and adds 30 health: 500 − 30 = 470
        // coins, energy 50 → 70, health 40 → 70.
        Click("Apple", "FirstAid");
        Assert.Equal((470, 70f, 70f), (game.GameCoins, game.EnergyPercent, game.HealthPercent));
        // A second click on a chosen item returns it and refunds its price, so coins go back to
        // 480 and energy to 50.
        Click("Apple");
        Assert.Equal((480, 50f, 70f), (game.GameCoins, game.EnergyPercent, game.HealthPercent));
        Assert.Equal("480", GameObject.Find("Coins").GetComponent<Text>().text);
        // With 5 coins the 10-coin apple cannot be bought, so coins and energy stay as they were.
        game.GameCoins = 5;
        Click("Apple");
        Assert.Equal((5, 50f), (game.GameCoins, game.EnergyPercent));
        // Leaving for Get coins without Done takes the food and medic effects back; returning with
        // Done reapplies the still-chosen FirstAid, while the returned Apple stays out.
        Click("Get coins");
        Assert.Equal("GetCoins", World.Screen);
        Assert.Equal((50f, 40f), (game.EnergyPercent, game.HealthPercent));
        Click("Done");
        Assert.Equal("Equipment", World.Screen);
        Assert.Equal((50f, 70f), (game.EnergyPercent, game.HealthPercent));
        Click("FirstAid");
        // Returning FirstAid now brings health back to 40.
        Assert.Equal(40f, game.HealthPercent);
    }

    [Fact]
    public void DoneCommitsThePurchasesSendsThemToTheServerAndStartsTheMission()
    {
        GameController game = Equipment("equip-done");
        Click("Apple", "Extra ammo", "Backpack", "Walkie-talkie");
        // The four items cost 10 + 15 + 25 + 30 = 80, and after Done coins read 420 even though
        // the local count was zeroed first, so the final count does not come from that field.
        game.GameCoins = 0;
        Click("Done");
        Engine.Run(1);
        Assert.Equal((420, 70f), (game.GameCoins, game.EnergyPercent));
        Assert.True(game.hasWalkieTalkie);
        // Done starts the mission: the walkie-talkie flag and a visibility range of 100 are set,
        // chosen items move into EquipmentObtained and EquipmentPurchased is cleared.
        Assert.Equal(100, game.Mm.addVisibilityRange);
        Assert.Equal(new[] { true, false, false, true, true, true }, game.EquipmentObtained);
        Assert.DoesNotContain(true, game.EquipmentPurchased);
        Assert.Equal("Camera", World.Screen);
        Assert.True(World.IsOpen("Objective"));
    }
}
