/// <summary>
/// Serializable player profile holding id, image URL, display name and access token.
/// </summary>
[System.Serializable]
public class GoogleGamesPlayerDTO
{
    public string userId;
    public string userImageUrl;
    public string userDisplayName;
    public string accessToken;
}
