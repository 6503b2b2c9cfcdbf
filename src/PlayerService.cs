using UnityEngine;
using UnityEngine.Networking;

using System;
using Assets.Zuvivor.Scripts;

/// <summary>
/// The player's calls to the server; the sessionId of the login goes with each later request.
/// </summary>
public class PlayerService {

    public static string sessionId;
    private static bool debugClient;

    public static void loginWithDeviceId(Action<bool, LoginResponseDTO> callBack) {
        LoginDTO loginDTO = new LoginDTO() {
            deviceId = SystemInfo.deviceUniqueIdentifier,
            clientVersion = GlobalSettings.CLIENT_VERSION
        };
        login("login/deviceid", JsonUtility.ToJson(loginDTO), callBack);
    }

    public static void loginWithFacebook(LoginFacebookDTO loginFacebookDTO, Action<bool, LoginResponseDTO> callBack) {
        login("login/facebook", JsonUtility.ToJson(loginFacebookDTO), callBack);
    }

    private static void login(string path, string json, Action<bool, LoginResponseDTO> callBack) {
        getWs().Post(GlobalSettings.SERVER + path, json, (string reply) => {
            if (reply == null) {
                callBack(false, null);
                return false;
            }
            LoginResponseDTO loginResponseDTO = JsonUtility.FromJson<LoginResponseDTO>(reply);
            sessionId = loginResponseDTO.sessionId;
            debugClient = loginResponseDTO.debugClient;
            callBack(true, loginResponseDTO);
            return true;
        });
    }

    public static void getPlayer(Action<bool, PlayerDTO> callBack) {
        getWs().Get(GlobalSettings.SERVER + "player", (string reply) => playerReply(reply, callBack));
    }

    public static void buyProducts(string[] items, int totalPrice, Action<bool, PlayerDTO> callBack) {
        string url = GlobalSettings.SERVER + "player/buy?items=" + UnityWebRequest.EscapeURL(string.Join(",", items)) + "&totalPrice=" + totalPrice;
        getWs().Post(url, string.Empty, (string reply) => playerReply(reply, callBack));
    }

    private static bool playerReply(string reply, Action<bool, PlayerDTO> callBack) {
        if (reply == null) {
            callBack(false, null);
            return false;
        }
        callBack(true, JsonUtility.FromJson<PlayerDTO>(reply));
        return true;
    }

    /// <summary>
    /// The server credits a store receipt once; a refused one reports false.
    /// </summary>
    public static void checkPurchase(PurchaseReceiptDTO receipt, Action<bool, PurchaseResponseDTO> callBack) {
        getWs().Post(GlobalSettings.SERVER + "purchase", JsonUtility.ToJson(receipt), (string reply) => {
            PurchaseResponseDTO purchaseResponseDTO = reply == null ? null : JsonUtility.FromJson<PurchaseResponseDTO>(reply);
            bool result = purchaseResponseDTO != null && !purchaseResponseDTO.error;
            callBack(result, purchaseResponseDTO);
            return result;
        });
    }

    /// <summary>
    /// True for a client that the login marked as a debug client.
    /// </summary>
    public static bool triggerCheatMode() {
        return debugClient;
    }

    private static WwwService getWs() {
        return GameObject.Find("GlobalCode").GetComponent<WwwService>();
    }
}
