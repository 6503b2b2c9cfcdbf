/*
 * Login request built by FacebookService, which fills only userId and accessToken.
 */
using System;
using UnityEngine;

[Serializable]
public class LoginFacebookDTO {
    public string userId;
    public string accessToken;
    public string deviceId;
    public int clientVersion;
}
