using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class CoinsTests
{
    static GameController GetCoinsOpened(string deviceId)
    {
        GameController game = World.LoggedIn(deviceId);
        Commands.Run("click Get coins");
        Engine.Run(0.1f);
        return game;
    }

    static string CoinsLabel(GameController game) => game.Scenes["GetCoins"].transform.Find("Coins").GetComponent<Text>().text;

    [Fact]
    public void GetCoinsListsTheStorePacksWithShortTitlesAndPrices()
    {
        GameController game = GetCoinsOpened("list-coins-device");
        Transform panel = game.Scenes["GetCoins"].transform.Find("ProductPanel");
        string[] rows = Enumerable.Range(0, panel.childCount)
            .Select(i => string.Join("|", panel.GetChild(i).GetComponentsInChildren<Text>().Select(t => t.text))).ToArray();
        // Each row joins its texts with |, and titles keep a trailing space after zcash; 500 is
        // the coin count shown for a fresh device.
        Assert.Equal(new[] { "100 zcash |$0.99", "500 zcash |$3.99", "1200 zcash |$7.99", "3000 zcash |$14.99" }, rows);
        Assert.Equal("500", CoinsLabel(game));
    }

    [Fact]
    public void UnpaidPurchaseShowsPurchasingAndChangesNoCoins()
    {
        GameController game = GetCoinsOpened("unpaid-device");
        Commands.Run("click 100 zcash");
        Assert.True(World.IsOpen("Purchasing"));
        Engine.Run(1);
        Assert.Equal(500, game.GameCoins);
        // Logging in again on the same device reads the server's count, so the unpaid attempt
        // changed nothing there either.
        Assert.Equal(500, World.LoggedIn("unpaid-device").GameCoins);
    }

    [Fact]
    public void PaidPurchaseIsCreditedByTheServerOnceForItsReceipt()
    {
        GameController game = GetCoinsOpened("paid-device");
        // The local count is set to 7 so the result shows the server's figure replaced it: the
        // stored 500 plus the 500 pack is 1000, not 7 + 500.
        game.GameCoins = 7;
        StandInStore.ApproveNextPurchase();
        Commands.Run("click 500 zcash");
        Engine.Run(1);
        Assert.Equal(1000, game.GameCoins);
        Assert.Equal("1000", CoinsLabel(game));
        Purchaser purchaser = game.Scenes["GetCoins"].GetComponent<Purchaser>();
        Product product = purchaser.getProducts()[1];
        game.GameCoins = 7;
        // PurchaseEventArgs has a non-public constructor, so reflection builds one around the same
        // 500 pack to replay the purchase.
        purchaser.ProcessPurchase((PurchaseEventArgs)Activator.CreateInstance(typeof(PurchaseEventArgs),
            BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { product }, null));
        Engine.Run(1);
        // The replay credits nothing: the local 7 stays, the label keeps 1000 and the server still
        // holds 1000.
        Assert.Equal(7, game.GameCoins);
        Assert.Equal("1000", CoinsLabel(game));
        Assert.Equal(1000, World.LoggedIn("paid-device").GameCoins);
    }

    [Theory]
    [InlineData("Equipment", true, GameController.CameraModes.Repair, "Equipment")]
    [InlineData("MainMenu", true, GameController.CameraModes.Repair, "Camera")]
    [InlineData("MainMenu", true, GameController.CameraModes.Practice, "SafeHouse")]
    [InlineData("MainMenu", false, GameController.CameraModes.Repair, "MainMenu")]
    public void DoneGoesBackToWhereThePlayerCameFrom(string from, bool inSafeHouse, GameController.CameraModes mode, string screen)
    {
        GameController game = World.LoggedIn();
        Commands.Run("click Play");
        Commands.Run("click Practice");
        Engine.Run(1);
        game.GotoScreen(from);
        Commands.Run("click Get coins");
        Engine.Run(0.1f);
        // Only safe-house state and camera mode change after Get coins opens: from Equipment Done
        // returns there, from MainMenu it goes to Camera in Repair mode, SafeHouse in Practice
        // mode, and back to MainMenu outside the safe house.
        if (inSafeHouse) game.SetState(GameController.States.InSafeHouse);
        game.CurrentCameraMode = mode;
        Commands.Run("click Done");
        Assert.Equal(screen, World.Screen);
    }
}
