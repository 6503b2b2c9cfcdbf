/*
 * Constants shared by the client: the protocol version, the server base URL and the Google API
 * key.
 */
using UnityEngine;

public class GlobalSettings {
    public const int CLIENT_VERSION = 2;

    public const string SERVER = "https://game-server.example/game/";

    public const string GOOGLE_API_KEY = "YOUR_GOOGLE_API_KEY";
}
