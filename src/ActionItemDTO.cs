/*
 * Holds one map action item (its item, position, visibility, completion flags and fight list) and
 * derives zombie spawn count, angle range and distance from the first fight entry. Serializable so
 * Unity can store its public fields.
 */
using UnityEngine;

[System.Serializable]
public class ActionItemDTO {

	public string Description;
	public int InteractionRange;
    public int MinDist;
    public int MaxDist;
    public int MinAngle;
    public int MaxAngle;
    public float Latitude;
    public float Longitude;
    public FightDTO[] Fights;
    public ItemDTO Item;
    public int CamItemCount;
    public string ActionType;
    public string Visibility;

    public bool Revealed;
    public bool Completed;


    public ActionItemDTO(string type, string subtype)
    {
        Item = new ItemDTO(type, subtype);

        // For zombie items, the count is the subtype length up to the first "|". For example,
        // "abc|x" gives 3 and "abcd" gives 4.
        if(type == "Zombie")
        {
            int pos = subtype.IndexOf("|");
            if(pos == -1)
                Item.Count = subtype.Length;
            else
                Item.Count = pos;
        }
    }

    public ActionItemDTO(ItemDTO item)
    {
        this.Item = item;
    }

    public ActionItemDTO(string type, string subtype, float price, int count)
    {
        ItemDTO itemDTO = new ItemDTO(type, subtype, price, count);
        this.Item = itemDTO;
    }

    public ActionItemDTO(ItemDTO item, float latitude, float longitude)
    {
        this.Item = item;
        this.Latitude = latitude;
        this.Longitude = longitude;
    }
    
	/// <summary>
	/// Reads only the first fight. It returns empty when there are no fights or that fight has no
	/// composition.
	/// </summary>
	public string GetZombieDistribution()
	{
		if (Fights == null || Fights.Length == 0 || Fights [0].Composition == null)
        {
			return string.Empty;
		}

		return Fights [0].Composition;
	}

	public int GetZombieCount()
	{
		// Counts one zombie per composition character, so an empty composition gives 0.
		return GetZombieDistribution ().Length;
	}

    public int GetZombieMinAngle()
    {
        if (Fights == null || Fights.Length == 0)
            return 0;

        return Fights[0].MinAngle;
    }

    public int GetZombieMaxAngle()
    {
        // Falls back to a full 0 to 360 range when no fights exist, matching the min-angle default
        // of 0.
        if (Fights == null || Fights.Length == 0)
            return 360;

        return Fights[0].MaxAngle;
    }

    public int GetZombieRandomDistance()
    {
        // The integer overload of Random.Range excludes its maximum. With MinDist 5 and MaxDist
        // 10, results fall between 5 and 9.
        return Random.Range(Fights[0].MinDist, Fights[0].MaxDist);
    }
}
