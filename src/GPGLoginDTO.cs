/// <summary>
/// Serializable login payload carrying user id, server auth code, device id and client version.
/// </summary>
[System.Serializable]
public class GPGLoginDTO
{
    public string userId;
    public string serverAuthCode;
    public string deviceId;
    public int clientVersion;
}
