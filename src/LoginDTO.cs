/*
 * Serializable login request that carries a device id and a client version.
 */
using System;
using UnityEngine;

[Serializable]
public class LoginDTO {
    public string deviceId;
    public int clientVersion;
}
