/*
 * Serializable safe house with its location, address, inventory and weapons. The only constructor
 * takes its number, and Address starts empty.
 */
using System;
using UnityEngine;

[Serializable]
public class SafeHouseDTO {
	public int Number;
	public LatLongDTO Location;
	public string Address = string.Empty;
	public ItemDTO[] Inventory;
    public ItemDTO[] weapons;

	public SafeHouseDTO(int number) {
		this.Number = number;
	}
}
