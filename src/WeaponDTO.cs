/*
 * Adds ammunition state to ItemDTO: rounds in the magazine and extra ammo.
 */
using System;

[Serializable]
public class WeaponDTO : ItemDTO {
    public int InMag;
    public int ExtraAmmo;
    public int Extended;
    public float Kill;

    /// <summary>
    /// Type, subtype, count and coordinates are copied from item. Price and Description keep the
    /// ItemDTO defaults, and Extended and Kill stay 0.
    /// </summary>
    public WeaponDTO(ItemDTO item, int inMag, int extra) {
        this.Type = item.Type;
        this.Subtype = item.Subtype;
        this.Count = item.Count;
        this.Latitude = item.Latitude;
        this.Longitude = item.Longitude;
        this.InMag = inMag;
        this.ExtraAmmo = extra;
    }

    public int Total {
        // For example, 12 in the magazine plus 30 extra gives a Total of 42.
        get { return InMag + ExtraAmmo; }
    }

    public override string ToString() {
        return $"Weapon: {Type}, {Subtype}, {Latitude}, {Longitude}, {InMag}, {ExtraAmmo}";
    }
}
