/*
 * Logs the player in at start-up and loads the account before the main menu opens. Half a second
 * after Start, goOn checks the network; with no connection, a NoConnection message quits the game
 * when closed. Login asks FacebookService whether a session exists and then tries a silent login
 * or shows RegisterLogin, whose action string picks the Facebook or device-id login. Each
 * successful login checks whether a client update is required, then getPlayer loads coins, score
 * and the mission list and opens MainMenu. Failures show a delayed message whose close retries
 * Login after a second.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;



public class IntroController : MonoBehaviour {

    private enum States {
        Video, SaveMessage, PickMessage
    }

    private GameController game;
    private GameObject saveMessagePanel;
    private GameObject pickMessagePanel;
    private States currentState;


    private string clientUpdateUrl;
    /// <summary>
    /// Stops a second login from starting from repeated RegisterLogin actions; it is cleared each
    /// time that message is shown.
    /// </summary>
    private bool isAlreadyClicked;

    void Start() {
        game = GameController.Instance;
        try {
            Debug.Log("IntroController.Start()");
            // Invoke calls by name, so goOn must keep that name.
            Invoke("goOn", 0.5f);
        } catch (System.Exception ex) {
            Debug.Log(ex.Message);
        }

    }

    private void goOn() {
        // Lets check internetconnection first
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            Debug.Log("Error. No internet connection!");
            // A timeout of 0 keeps the message open until the player closes it.
            game.GameMessage("NoConnection", false, noConnectionOk, 0f);
        } else {
            Login();
        }
    }

    private void noConnectionOk(string s) {
        game.QuitGame();
    }

    private void Login() {
        Debug.Log("Login()");
        FacebookService.isLoggedIn(delegate (bool isLoggedIn) {
            if (isLoggedIn) {
                // The argument is not read.
                loginWithFacebookSilent(null);
            } else {
                isAlreadyClicked = false;
                game.GameMessage("RegisterLogin", true, loginButtonClicked, 0f);
            }
        });
    }

    public void loginButtonClicked(string action) {
        Debug.Log("loginButtonClicked()");
        if (isAlreadyClicked) {
            return;
        }
        isAlreadyClicked = true;

        // Other action strings start no login, and the flag stays set until RegisterLogin is shown
        // again.
        if (action == "Facebook") {
            loginWithFacebook();
        } else if (action == "DeviceId") {
            loginWithDeviceId();
        }
    }

    private void loginWithDeviceId() {
        Debug.Log("loginWithDeviceId()");
        PlayerService.loginWithDeviceId(delegate (bool result, LoginResponseDTO loginResponseDTO) {
            Debug.Log("loginWithDeviceId result = " + result);
            if (result) {
                Debug.Log("sessionId = " + loginResponseDTO.sessionId);
                // checkLoginResponse only opens the update message; getPlayer runs either way.
                checkLoginResponse(loginResponseDTO);
                getPlayer();
            } else {
                Debug.Log("Someting is wrong, not able to login with DeviceId");
                failedToLogin(string.Empty);
            }
        });
    }

    private void loginWithFacebook() {
        Debug.Log("loginWithFacebook()");
        FacebookService.Login(delegate (bool result, LoginResponseDTO loginResponseDTO) {

            Debug.Log("loginWithFacebook result = " + result);
            if (result) {
                Debug.Log("sessionId = " + loginResponseDTO.sessionId);
                checkLoginResponse(loginResponseDTO);
                getPlayer();
            } else {
                Debug.Log("Someting is wrong, not able to login with Facebook");
                failedToLogin("facebook");
            }
        });
    }

    private void loginWithFacebookSilent(string s) {
        Debug.Log("loginWithFacebookSilent()");
        FacebookService.silentLogin(delegate (bool result, LoginResponseDTO loginResponseDTO) {

            Debug.Log("loginWithFacebookSilent result = " + result);
            if (result) {
                Debug.Log("sessionId = " + loginResponseDTO.sessionId);
                checkLoginResponse(loginResponseDTO);
                getPlayer();
            } else {
                Debug.Log("Show Facebook login button");
                isAlreadyClicked = false;
                // A failed silent login falls back to the same choice of login as a new player.
                game.GameMessage("RegisterLogin", true, loginButtonClicked, 0f);

            }
        });
    }

    private void getPlayer() {
        Debug.Log("getPlayer()");
        PlayerService.getPlayer(delegate (bool getPlayerResult, PlayerDTO playerDTO) {
            Debug.Log("getPlayerResult = " + getPlayerResult);
            if (getPlayerResult) {

                // Server values replace the local coins and score before the mission list loads.
                GameController.Instance.GameCoins = (int)playerDTO.zcash;
                GameController.Instance.Score = (int)playerDTO.score;
                game.Mm.LoadMissionList();

                game.GotoScreen("MainMenu");
            } else {
                Debug.Log("getPlayer failed");
                failedToLogin(string.Empty);
            }
        });
    }

    private void checkLoginResponse(LoginResponseDTO loginResponseDTO) {
        Debug.Log("checkLoginResponse()");
        // When an update is required, closing the message opens the store page and quits.
        if (loginResponseDTO.updateClient) {
            clientUpdateUrl = "https://play.google.com/store/apps/details?id=" + loginResponseDTO.updateClientId;
            game.GameMessage("UpdateNeeded", true, doSoftwareUpdate, 0f);
        }
    }

    private void doSoftwareUpdate(string s) {
        Debug.Log("doSoftwareUpdate()");
        Application.OpenURL(clientUpdateUrl);
        game.QuitGame();
    }

    private void failedToLogin(string loginMethod) {
        Debug.Log("Failed to login");
        // Only a failed Facebook login gets FailedToLogin; device-id and getPlayer failures get
        // the device-id message. Both open after a one-second delay.
        if (loginMethod == "facebook") {
            game.GameMessageDelayed("FailedToLogin", false, retryLogin, 0f, 1f);
        } else {
            game.GameMessageDelayed("FailedToLoginDeviceID", false, retryLogin, 0f, 1f);
        }
    }

    private void retryLogin(string s) {
        // In cheat mode, closing the failure message skips login and goes to the main menu.
        if (game.isCheatMode) {
            game.GotoScreen("MainMenu");
        } else {
            // Invoke by name, so Login must keep that name.
            Invoke("Login", 1f);
        }
    }

    IEnumerator fade(GameObject fromPanel, GameObject toPanel, float seconds) {
        toPanel.SetActive(true);
        CanvasGroup fromGroup = fromPanel.GetComponent<CanvasGroup>();
        CanvasGroup toGroup = toPanel.GetComponent<CanvasGroup>();
        toGroup.alpha = 0;

        while (toGroup.alpha < 1) {
            toGroup.alpha += Time.deltaTime / seconds;
            fromGroup.alpha -= Time.deltaTime / seconds;
            yield return null;
        }
        fromPanel.SetActive(false);
    }
}
