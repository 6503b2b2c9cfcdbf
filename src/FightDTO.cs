/*
 * Serializable fight settings: composition string, percentage, pattern, distance and angle ranges.
 */
using UnityEngine;

[System.Serializable]
public class FightDTO
{
    public string Composition;
    public int Pct;
    public string Pattern;
    public int MinDist;
    public int MaxDist;
    public int MinAngle;
    public int MaxAngle;
    public bool Completed;
}
