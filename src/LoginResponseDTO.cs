/*
 * Server reply to a login: a session id and flags for debug mode, a required client update and a
 * newly created account.
 */
using System;
using UnityEngine;

[Serializable]
public class LoginResponseDTO {
    public string sessionId;
    public bool debugClient;
    public bool updateClient;
    public string updateClientId;
    public bool newAccountCreated;

}
