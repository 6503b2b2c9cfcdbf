/*
 * Signs the player in with Facebook and trades the SDK access token for a game session through
 * PlayerService.loginWithFacebook. isLoggedIn starts the SDK on first use before it reports the
 * login state, so it should run before silentLogin or Login. silentLogin reuses a token the SDK
 * already holds, while Login asks the user for the public_profile permission. Both report through
 * a callback with a success flag and the server response, and the response is null on any failure.
 * The only shared state is the static permission list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public class FacebookService {

    /// <summary>
    /// Only the basic profile read permission is requested, and Login passes this list unchanged.
    /// </summary>
    static List<string> permissions = new List<string>() { "public_profile" };

    public static void isLoggedIn(Action<bool> callBack) {
        Debug.LogFormat("FacebookService:\nIsLoggedIn='{0}' IsInitialized='{1}'", FB.IsLoggedIn, FB.IsInitialized);
        if (!FB.IsInitialized) {
            // FB.Init finishes asynchronously, so the login state is read inside its callback,
            // once the SDK has started.
            FB.Init(() => {
                //We need the FB API to tell us if the user is already logged in
                callBack.Invoke(FB.IsLoggedIn);
            });
        } else {
            //We need the FB API to tell us if the user is already logged in
            callBack.Invoke(FB.IsLoggedIn);
        }
    }

    public static void silentLogin(Action<bool, LoginResponseDTO> callBack) {
        // Without an SDK token no server call is made, and the caller gets false at once.
        if (AccessToken.CurrentAccessToken != null) {
            Debug.Log("FB.silentLogin:\n" + AccessToken.CurrentAccessToken.ToString());

            // Only userId and accessToken are filled here.
            LoginFacebookDTO loginFacebookDTO = new LoginFacebookDTO() {
                userId = AccessToken.CurrentAccessToken.UserId,
                accessToken = AccessToken.CurrentAccessToken.TokenString
            };

            PlayerService.loginWithFacebook(loginFacebookDTO, (bool result, LoginResponseDTO loginResponseDTO) => {
                Debug.Log("PlayerService.loginWithFacebook result = " + result);
                if (result) {
                    callBack.Invoke(true, loginResponseDTO);
                } else {
                    callBack.Invoke(false, null);
                }
            });

        } else {
            Debug.LogFormat("FB.silentLogin:\nCurrentAccessToken = null");
            callBack.Invoke(false, null);
        }
    }

    public static void Login(Action<bool, LoginResponseDTO> callBack) {
        FB.LogInWithReadPermissions(permissions, delegate (ILoginResult iLoginResult) {
            // Checks run in order: error, then cancel, then a non-empty raw result. Anything else
            // counts as an empty response and fails.
            if (iLoginResult == null) {
                Debug.Log("Null Response.");
                callBack.Invoke(false, null);
                return;
            }

            if (!string.IsNullOrEmpty(iLoginResult.Error)) {
                Debug.Log("FB.Login Error Response:\n" + iLoginResult.Error);
                callBack.Invoke(false, null);
            } else if (iLoginResult.Cancelled) {
                Debug.Log("FB.Login Cancelled Response:\n" + iLoginResult.RawResult);
                callBack.Invoke(false, null);
            } else if (!string.IsNullOrEmpty(iLoginResult.RawResult)) {
                Debug.Log("FB.Login Success Response");
                Debug.Log("FB.Login:\n" + AccessToken.CurrentAccessToken.ToString());

                // The user id and token come from AccessToken.CurrentAccessToken, not from
                // iLoginResult.
                LoginFacebookDTO loginFacebookDTO = new LoginFacebookDTO() {
                    userId = AccessToken.CurrentAccessToken.UserId,
                    accessToken = AccessToken.CurrentAccessToken.TokenString
                };

                PlayerService.loginWithFacebook(loginFacebookDTO, (bool result, LoginResponseDTO loginResponseDTO) => {
                    Debug.Log("PlayerService.loginWithFacebook result = " + result);
                    if (result) {
                        callBack.Invoke(true, loginResponseDTO);
                    } else {
						// When the server rejects the token, the Facebook session is also logged
						// out, unlike in silentLogin.
						logOut();
						callBack.Invoke(false, null);
                    }
                });
            } else {
                Debug.Log("FB.Login Empty Response\n");
                callBack.Invoke(false, null);
            }
        });
    }

    public static void logOut() {
        Debug.Log("FB.logOut");
        FB.LogOut();
    }
}
