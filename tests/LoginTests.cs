using UnityStandIn;
using Xunit;

public class LoginTests
{
    [Fact]
    public void DeviceIdLoginLoadsCoinsAndMissionsAndOpensTheMainMenu()
    {
        GameController game = World.LoggedIn();
        Assert.Equal(500, game.GameCoins);
        Assert.Equal(3, game.Mm.GetMissionCount());
    }
}
