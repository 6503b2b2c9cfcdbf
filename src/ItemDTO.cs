/*
 * Serializable item record used in missions, safe houses and as the base of WeaponDTO. Its public
 * fields let Unity's JsonUtility map JSON keys by field name.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemDTO {
    public string Type;
    public string Subtype;
    public string Description = string.Empty;
    public float Price;
    /// <summary>
    /// Count is 1 unless a constructor or data sets it.
    /// </summary>
    public int Count = 1;

    public float Longitude;
    public float Latitude;

    public ItemDTO() {
    }

    public ItemDTO(string type, string subtype) {
        this.Type = type;
        this.Subtype = subtype;
    }

    public ItemDTO(string type, string subtype, float price, int count) {
        this.Type = type;
        this.Subtype = subtype;
        this.Price = price;
        this.Count = count;
    }

    /// <summary>
    /// The text leaves out price, description and coordinates.
    /// </summary>
    public override string ToString() {
        return $"Item: {Type}, {Subtype}, {Count}";
    }
}
