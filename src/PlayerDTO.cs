/// <summary>
/// Serializable player session holding session id, new-player flag, currency, score and profile.
/// </summary>
[System.Serializable]
public class PlayerDTO
{
    public string sessionId;
    public string isNewPlayer;
    public long zcash;
    public long score;
    public GoogleGamesPlayerDTO googleGamesPlayerTo;
}
