/*
 * Serializable barricade record holding a subtype, a 3D position and a strength. ToString reports
 * the subtype and coordinates.
 */
using UnityEngine;

[System.Serializable]
public class BarricadeDTO {

	public string subtype;

	public float x;

	public float y;

	public float z;

	public float strength;

	public BarricadeDTO(){}

	public BarricadeDTO(string subtype, float x, float y, float z)
    {
        this.subtype = subtype;
        this.x = x;
        this.y = y;
        this.z = z;
        this.strength = -1000;
	}
	
	public override string ToString ()
	{
		return "Barricade: " + subtype + ", " + x + ", " + y + ", " + z;
	}
}
