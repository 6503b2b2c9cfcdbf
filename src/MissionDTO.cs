/*
 * Serializable mission definition, read from JSON through JsonUtility. It holds the mission state
 * and scoring factors, map and time limits, health, energy and barricade tuning, and nested arrays
 * of equipment, fights, zones, action items and objectives. Two visibility settings arrive as
 * strings and are read through the Bool properties at the end.
 */
using System;
using UnityEngine;

[Serializable]
public class MissionDTO {

    public string MissionId;
    /// <summary>
    /// The parameterless constructor leaves State as "Locked", and the four-argument constructor
    /// overrides it.
    /// </summary>
    public string State = "Locked";
    public string Name;
    public string Description;

    public int MissionBonus;
    public int ItemFactor;
    public int ObjectiveFactor;
    public int KillFactor;

    public string SpawnPoint = null;
    public string FinishAction;
    public string FinishActionText1;
    public string FinishActionText2;

    public long MissionStartTime;

    public int MapSize;
    public int MapZoom;
    public int TimeLimitMinutes;
    public int GlobalItemVisibilityRange;
    /// <summary>
    /// Kept as text, and MapItemsStayVisibleBool turns it into a bool.
    /// </summary>
    public string MapItemsStayVisible;
    public string ObjectiveItemsStayVisible;

    public float HealthPercent;
    public float EnergyPerSecond;
    public float AttackHealthPerSecond;
    public float HealthShootFactor;
    public float LeaveZombieHealth;

    public float EnergyPercent;
    public float EnergyShootFactor;

    public int BarricadeStrength;
    public int BarricadeTakeHit;
    public float BarricadeRadius;
    public int BarricadeRepairCost;

    public int ZombieSlowPercentChase;

    public ItemDTO[] Equipment;

    public int RandomFightRiskPer100m;
    public FightDTO[] RandomFights;
    public FightDTO[] SafeHouseAttackWaves;
    public ZoneDTO[] SpecialZones;

    public ActionItemDTO[] MapActionItems;
    public ObjectiveDTO[] Objectives;

    public string ClientPlaceItems;


    public MissionDTO() {
    }

    public MissionDTO(string missionId, string state, string name, string description) {
        this.MissionId = missionId;
        this.State = state;
        this.Name = name;
        this.Description = description;
    }

	/// <summary>
	/// JsonUtility maps JSON keys onto the public fields by exact name, case included, and ignores
	/// keys that match no field.
	/// </summary>
	public static MissionDTO DeserializeJson(string json) {
        MissionDTO missionDTO = JsonUtility.FromJson<MissionDTO>(json);

        return missionDTO;
    }

    public bool MapItemsStayVisibleBool {
        // The comparison is exact: "True" gives true, while "true", null or any other text gives
        // false.
        get { return MapItemsStayVisible == "True"; }
    }

    public bool ObjectiveItemsStayVisibleBool {
        get { return ObjectiveItemsStayVisible == "True"; }
    }
}
