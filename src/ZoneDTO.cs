/*
 * Serializable special zone: type, width, height, minimum distance and one fight definition.
 */
using System;

[Serializable]
public class ZoneDTO {

    public string Type;
    public int Width;
    public int Height;
    public int MinDist;
    public FightDTO Fights;
}
