/*
 * Wrapper for the mission list. JsonUtility cannot parse a top-level JSON array, so the array sits
 * under one named field.
 */
using System;

[Serializable]
public class MissionListDTO {
    public MissionListItemDTO[] MissionList;

}

[Serializable]
public class MissionListItemDTO {
    /// <summary>
    /// MissionId is an int here but a string in MissionDTO.
    /// </summary>
    public int MissionId;
    public string Name;
    public string Description;
    public string State;

}
