/*
 * Runs one mission's life cycle: it fetches the mission list and a chosen mission from the web
 * service, places the mission's items on real-world coordinates, then tracks objectives, item
 * visibility, random zombie fights and stats until the mission is reported complete. In map mode
 * with client-side placement, LoadMission goes to fillGridLatLong, then LoadNearestRoads and its
 * callback, then PositionMissionItems, and ends in InitLoadedMission; in every other case it calls
 * InitLoadedMission directly. Positions move between latitude/longitude and scene metres through
 * the origin fields and latitudeScale, so SetMapOrigin must run before placement and visibility
 * checks. Gameplay calls such as ItemPicked or EnterAnySafehouse mark actions complete, and
 * checkMissionDone then advances CurrentObjective and sets IsMissionDone.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using UnityEngine.Events;
using Assets.Zuvivor.Scripts;
using UnityEngine.EventSystems;
using UnityEngine.Analytics;

public class MissionManager
{
	/// <summary>
	/// Scene metres per degree. GetScenePosition multiplies a degree offset by this, so 0.001° of
	/// latitude comes out as about 111.3 units on z, and GetLatLong divides by it to go back.
	/// </summary>
	private const float longitudeMeters = 111319f;

	private float safehouseLatitude = 0f;
	private float safehouseLongitude = 0f;
	/// <summary>
	/// Cosine of the origin latitude, set by SetMapOrigin, which shrinks east-west metres per
	/// degree of longitude. It stays 1 until SetMapOrigin is called.
	/// </summary>
	private float latitudeScale = 1;
	/// <summary>
	/// The scene origin (0,0,0) maps to this latitude/longitude pair in GetScenePosition and
	/// GetLatLong.
	/// </summary>
	public float originLatitude = 55.68077f;
	public float originLongitude = 12.546042f;

	private string loadedMissionJson;
	public MissionDTO loadedMission;
	public int objectiveCountForScore;

	public DateTime startTime;

	private string loadedMissionListJson;
	private MissionListItemDTO[] loadedMissionList;
	public bool listUpdate = false;
	/// <summary>
	/// Index into loadedMissionList that LoadMission and GetSelectedMissionItem read, so the list
	/// must be loaded before either is used.
	/// </summary>
	private int selectedMissionIndex = 0;

	public ItemDTO[] Equipment;

	/// <summary>
	/// Parallel to Equipment and the same length; InitLoadedMission reallocates both flag arrays to
	/// all false.
	/// </summary>
	public bool[] EquipmentPurchased;

	public bool[] EquipmentObtained;
    
    /// <summary>
    /// Items that currently count as being on the map. It grows when objectives activate or items
    /// are dropped, and shrinks when actions complete or an objective ends.
    /// </summary>
    public List<ActionItemDTO> mapItems;

	public ObjectiveDTO CurrentObjective;

	private DateTime objectiveStartTime;

	public bool IsMissionDone;

	/// <summary>
	/// Set to true whenever mapItems changes after load; InitLoadedMission clears it.
	/// </summary>
	public bool UpdateMap;

	int requestCount = 0;

	/// <summary>
	/// Mission-level map items plus dropped items. IsMapActionItem uses membership here to tell
	/// them apart from objective items, and InitLoadedMission does not clear it.
	/// </summary>
	public List<ActionItemDTO> mapItemsNotInObjective = new List<ActionItemDTO>();

	/// <summary>
	/// Spacing in metres between grid points, derived from maxDistOfItems in fillGridLatLong.
	/// </summary>
	public float gridDelta;
	public int maxDistOfItems;
	/// <summary>
	/// gp×gp candidate coordinates, indexed [column, row], that are sent to the nearest-roads
	/// request.
	/// </summary>
	public LatLongDTO[,] gridLatLong;
	/// <summary>
	/// Total action items (mission-level plus all objectives), counted by FindMaxDistOfItems; if
	/// fewer snapped points come back than this, unsnapped grid points are added as fallback
	/// positions.
	/// </summary>
	public int maxMapItemCount;

	private string snappedRoadsJson;
	private SnappedPointsListDTO snappedRoads;
	private List<SnappedPointsListItemDTO> notSnappedRoads;

	/// <summary>
	/// Grid side length: 10 gives 100 points per roads request and a retry threshold of 0.3·100 =
	/// 30 snapped points.
	/// </summary>
	private int gp = 10; // Grid param

	/// <summary>
	/// Extra metres added to InteractionRange and GlobalItemVisibilityRange in IsItemVisible.
	/// </summary>
	public int addVisibilityRange = 0;

	public float walkDistance = 0;
	public int itemsPicked = 0;
	public int zombiesKilled = 0;
	public int shots = 0;
	public int finishedObjectives = 0;

	/// <summary>
	/// -1 means no random fight is selected; it is filled by SelectRandomZombieFightIndex.
	/// </summary>
	public int selectedRandomFightIndex = -1;

	public CompleteMissionDTO completeMissionDTO;

	public bool updateGameCoins;
	public bool updateScore;

	public bool isMapMode;

	/// <summary>
	/// Allows exactly one retry of the roads lookup with a doubled radius per LoadMission call.
	/// </summary>
	private bool snapCallRetry = false;
    
	/// <summary>
	/// A new snapshot is built on every read and copies the scoring factors from loadedMission, so
	/// a mission must already be loaded.
	/// </summary>
	public MissionStats MissionStats
	{
		get
		{
			return new MissionStats(walkDistance,
									itemsPicked,
									shots,
									zombiesKilled,
									objectiveCountForScore,
									isMapMode)
			{
				MissionBonus = loadedMission.MissionBonus,
				ItemFactor = loadedMission.ItemFactor,
				ObjectiveFactor = loadedMission.ObjectiveFactor,
				KillFactor = loadedMission.KillFactor
			};
		}
	}

	/// <summary>
	/// Sends an analytics custom event that carries only the mission id; AddMissionCompleteStat
	/// below does the same under another event name.
	/// </summary>
	public void AddMissionStartStat(string id)
	{
		string eventName = "MissionStart";
		Dictionary<string, object> events = new Dictionary<string, object>();
		events.Add("MissionId", id);
		Analytics.CustomEvent(eventName, events);
	}
	public void AddMissionCompleteStat(string id)
	{
		string eventName = "MissionComplete";
		Dictionary<string, object> events = new Dictionary<string, object>();
		events.Add("MissionId", id);
		Analytics.CustomEvent(eventName, events);
	}

	/// <summary>
	/// Asynchronous: the list becomes available only when the callback runs, which sets listUpdate.
	/// A null reply leaves the previous list in place and returns false to the service.
	/// </summary>
	public void LoadMissionList()
	{
		UnityEngine.Debug.Log("Calling MissionManager.LoadMissionList()");

		Func<string, bool> callback = (string json) =>
		{
			if (json != null)
			{
				UnityEngine.Debug.Log("Mission list response: " + json);
				this.loadedMissionListJson = json;

				MissionListDTO loadedMissionListDTO = JsonUtility.FromJson<MissionListDTO>(json);

				UnityEngine.Debug.Log("Number of missions in Mission list: " + loadedMissionListDTO.MissionList.Length);

				loadedMissionList = loadedMissionListDTO.MissionList;

				listUpdate = true;
				return true;
			}
			else
			{
				return false;
			}
		};

		getWs().LoadMissionList(callback);
	}

	/// <summary>
	/// Reports the finished mission, then reloads the list from the reply callback so the list
	/// reflects the server's result.
	/// </summary>
	public void CompleteMission()
	{
		UnityEngine.Debug.Log("Calling MissionManager.CompleteMission()");

		Func<string, bool> callback = (string reply) =>
		{
			if(reply != null)
			{
				UnityEngine.Debug.Log("CompleteMission() server reply: " + reply);

				completeMissionDTO = JsonUtility.FromJson<CompleteMissionDTO>(reply);

				// FIRST and REPLACE raise both coin and score refresh flags, INFERIOR raises only
				// the coin flag, and any other status raises neither.
				if(completeMissionDTO.status == "FIRST" || completeMissionDTO.status == "REPLACE")
				{

					updateGameCoins = true;
					updateScore = true;
				}
				if(completeMissionDTO.status == "INFERIOR")
				{
					updateGameCoins = true;
				}
				LoadMissionList();
				return true;
			}
			else
			{
				return false;
			}
		};

		AddMissionCompleteStat(this.loadedMission.MissionId);

		// Walk distance is sent only in map mode; otherwise -1 is passed in its place.
		getWs().CompleteMission(this.loadedMission.MissionId, this.loadedMission.MissionStartTime, isMapMode ? walkDistance : -1, itemsPicked, zombiesKilled, objectiveCountForScore, callback);
	}

	/// <summary>
	/// Resets placement state before the asynchronous request. Coordinates of 0,0 are sent, and the
	/// mission id comes from the selected list entry.
	/// </summary>
	public void LoadMission()
	{
		UnityEngine.Debug.Log("Calling MissionManager.LoadMission() " + UnityEngine.Time.time);

		float lat = 0; 
		float lon = 0;

		// Clearing the flag gives this load its own single retry in the roads callback.
		snapCallRetry = false;

		mapItems =  new List<ActionItemDTO>();
		// Reset here because FindMaxDistOfItems only adds to it.
		maxMapItemCount = 0;

		Func<string, bool> callback = (string json) => 
		{
			UnityEngine.Debug.Log("Load mission callback start: " + UnityEngine.Time.time);
			if (json != null)
			{
				UnityEngine.Debug.Log("Mission: " + json);
				this.loadedMissionJson = json;
				this.loadedMission = JsonUtility.FromJson<MissionDTO>(json);

				// Outside map mode the mission keeps no objectives or map items from the server,
				// so only an appended safehouse objective can remain.
				if(!isMapMode)
				{
					UnityEngine.Debug.Log("We are not in map mode - delete all map action items and normal objectives");
					this.loadedMission.Objectives = new ObjectiveDTO[]{};
					this.loadedMission.MapActionItems = new ActionItemDTO[]{};
				}

				// Both finish actions append one synthetic SafeHouse-type objective; the defend
				// variant changes its type and text.
				bool extraSafehouseObjective = this.loadedMission.FinishAction == "ToSafeHouse"
					|| this.loadedMission.FinishAction == "ToSafeHouseAndDefend";
				
				bool isDefend = this.loadedMission.FinishAction == "ToSafeHouseAndDefend";

				// Counted before the synthetic objective is appended: 3 server objectives with
				// ToSafeHouse give 4 objectives but a score count of 3.
				objectiveCountForScore = this.loadedMission.Objectives.Length;

				int extraLength = 0;
				if(extraSafehouseObjective)
					extraLength++;
	
				ObjectiveDTO[] extraObject = new ObjectiveDTO[extraLength];
				
				if(extraSafehouseObjective)
				{
					UnityEngine.Debug.Log("safehouse-------------------------------------");
					var obj = new	ObjectiveDTO();
					obj.Completed = false;
					obj.Description = this.loadedMission.FinishActionText1;
					obj.Name = string.Empty;
					obj.TimeOutSeconds = 3600;
					obj.Type = "SafeHouse";

					if(isDefend)
					{
						UnityEngine.Debug.Log("safehouseattack-----------------------------------");
						obj.Description = this.loadedMission.FinishActionText2;
						obj.Type = "SafeHouseAttack";
					}

					// A fallback description is used when the mission text is null or empty.
					if(obj.Description == null || obj.Description == string.Empty)
							obj.Description = "Return to your Safe House";
					
					extraObject[0] = obj;
				}	
			
				UnityEngine.Debug.Log("loadedMission.Objectives: " + loadedMission.Objectives.Length);

				// The synthetic objective goes last, so GetNextObjective reaches it only after
				// every server objective is completed.
				if(extraLength > 0)
					this.loadedMission.Objectives = this.loadedMission.Objectives.Concat(extraObject).ToArray();		

				UnityEngine.Debug.Log("loadedMission.Objectives: " + loadedMission.Objectives.Length);

				UnityEngine.Debug.Log(":::::::::::::::::::::::::::::::::::::" );
				foreach(var obj in loadedMission.Objectives)
				{
					UnityEngine.Debug.Log(obj.Description);
				}

				UnityEngine.Debug.Log("ClientPlaceItems: " + loadedMission.ClientPlaceItems);
				// Compared as the string "True". Client placement needs the roads lookup, which
				// finishes by calling InitLoadedMission itself.
				if(loadedMission.ClientPlaceItems == "True" && isMapMode)
				{
					UnityEngine.Debug.Log("Place items on client side if game is in map mode");
					fillGridLatLong();	
				}
				else
					InitLoadedMission();

				return true;

			}
			else
			{
				// On a failed mission load the list is refetched, and the callback returns false.
				this.LoadMissionList();
			}

			return false;
		};

		getWs().LoadMission(
							this.loadedMissionList[selectedMissionIndex].MissionId,
							lat,
							lon,
							callback
							);
	}

	/// <summary>
	/// Builds a jittered gp×gp grid around the origin and starts the roads lookup. On retry the
	/// radius doubles and the item count is left alone.
	/// </summary>
	private void fillGridLatLong()
	{
		//Create grid params
		if(!snapCallRetry)
			FindMaxDistOfItems();
		else
			maxDistOfItems *= 2; // if retry, take 2 times bigger area

		// Integer arithmetic: with maxDistOfItems 500 and gp 10, 2·500/10 = 100 metres between
		// points.
		gridDelta = 2 * maxDistOfItems / gp;
		gridLatLong = new LatLongDTO[gp, gp];

		// (gp-1)/2 is integer division: 9/2 = 4, so with delta 100 the x centres run from -400 to
		// 500 and the y centres from 400 down to -500.
		float xstart = -((gp - 1) / 2) * gridDelta;
		float ystart = ((gp - 1) / 2) * gridDelta;

		for(int i = 0 ; i < gp ; i++)
			for(int j = 0 ; j < gp ; j++)
			{
				// Each point is shifted by up to ±30% of the spacing, so repeated loads query
				// different spots.
				float randx = gridDelta * UnityEngine.Random.Range(-0.3f, 0.3f);
				float randy = gridDelta * UnityEngine.Random.Range(-0.3f, 0.3f);

				float x = xstart + gridDelta * j + randx;
				float y = ystart - gridDelta * i + randy;

				// The first argument to GetLatLong is the north offset, so y becomes latitude and
				// x becomes longitude.
				gridLatLong[j, i] = GetLatLong(y, x);
			}

		UnityEngine.Debug.Log("Load mission geo grid filled: " + UnityEngine.Time.time);

		LoadNearestRoads();

	}

	/// <summary>
	/// Also accumulates maxMapItemCount, which is why it runs only on the first pass and not on the
	/// retry.
	/// </summary>
	private void FindMaxDistOfItems()
	{
		maxDistOfItems = 0;

		foreach(var actionItem in loadedMission.MapActionItems)
		{
			maxMapItemCount +=1;

			if(actionItem.MaxDist > maxDistOfItems)
				maxDistOfItems = actionItem.MaxDist;
		}

		int objItemCount = 0;
		foreach(var objective in loadedMission.Objectives)
		{
			if(objective.ActionItems != null)
				foreach(var actionItem in objective.ActionItems)
				{
					objItemCount ++;
					if(actionItem.MaxDist > maxDistOfItems)
						maxDistOfItems = actionItem.MaxDist;
				}
		}

		maxMapItemCount += objItemCount;

		UnityEngine.Debug.Log("Maximum number of items in general map items plus all objective items " + maxMapItemCount);

		UnityEngine.Debug.Log("maxDistOfItems: " + maxDistOfItems);
	}

	private void LoadNearestRoads()
	{
		UnityEngine.Debug.Log("LoadNearestRoads(): " + UnityEngine.Time.time);

		notSnappedRoads = new List<SnappedPointsListItemDTO>();

		StringBuilder requestBuilder = new StringBuilder("https://roads.googleapis.com/v1/nearestRoads?points=");
		// Points are appended row by row with i inside, so the request's point index is j·gp + i
		// for gridLatLong[i, j]; the callback decodes it the same way.
		for(int j = 0 ; j < gp ; j++)
			for(int i = 0 ; i < gp ; i++)
			{
				requestBuilder.Append(gridLatLong[i, j].latitude + "," + gridLatLong[i, j].longitude);
				// A '|' goes between points but not after the last one, which is (gp-1, gp-1).
				if (i != gp - 1 || j != gp - 1)
					requestBuilder.Append("|");
			}

		UnityEngine.Debug.Log(requestBuilder.ToString());

		// The key is appended after logging, so the logged URL does not contain it.
		requestBuilder.Append("&key=").Append(GlobalSettings.GOOGLE_API_KEY);

		Func<string, bool> callback = (string json) =>
		{
			UnityEngine.Debug.Log("Load mission, nearest roads returned: " + UnityEngine.Time.time);
			if(json != null)
			{
				UnityEngine.Debug.Log("Nearest Roads: " +json);
				this.snappedRoadsJson = json;

				this.snappedRoads = JsonUtility.FromJson<SnappedPointsListDTO>(snappedRoadsJson);


				//Remove possible snapped duplicates
				int snappedCount = 0;

				if(snappedRoads.snappedPoints != null)
				{
					// The roads response can hold several snapped points for one input point;
					// grouping by originalIndex keeps the first for each grid point.
					snappedRoads.snappedPoints = snappedRoads.snappedPoints.GroupBy(p => p.originalIndex).Select(Enumerable.First).ToArray();
			
					snappedCount = snappedRoads.snappedPoints.Length;
				}
				else
				{
					snappedRoads = new SnappedPointsListDTO();
					snappedRoads.snappedPoints = new SnappedPointsListItemDTO[]{};

					snappedCount = 0;
				}

				UnityEngine.Debug.Log("Number of elements in Roads response: " + snappedCount);
				//if snapped few, retry snap only once, with 2 times bigger grid 

				if(snappedCount < 0.3 * gp * gp && !snapCallRetry)
				{
					snapCallRetry = true;
					UnityEngine.Debug.Log("Retry snap to road with a bigger grid");
					fillGridLatLong();
				}
				else
				{
					// Grid points that got no snapped result become fallback candidates, so there
					// is still somewhere to place items when roads are sparse.
					if(snappedCount < maxMapItemCount)
					{
						UnityEngine.Debug.Log("Maybe not enough points in Nearest Roads response. Using points from original map grid");
					
						List<int> indexesToTake = new List<int>();
						for(int i = 0 ; i < gp * gp ; i ++)
							indexesToTake.Add(i);
						
						foreach(var p in snappedRoads.snappedPoints)
						{
							indexesToTake.Remove(p.originalIndex);
						}

						for(int i = 0 ; i < indexesToTake.Count ; i++)
						{
							SnappedPointsListItemDTO p = new SnappedPointsListItemDTO();

							p.originalIndex = indexesToTake[i];

							// Decodes the request index: index 23 gives gridLatLong[3, 2],
							// matching the order in which the request was built.
							float lat = gridLatLong[p.originalIndex % gp, p.originalIndex / gp].latitude;
							float lon = gridLatLong[p.originalIndex % gp, p.originalIndex / gp].longitude;

							p.location = new LatLongDTO(lat, lon);

							p.used = false;

							notSnappedRoads.Add(p);
						}
					}

					foreach(var p in snappedRoads.snappedPoints)
					{
						UnityEngine.Vector3 pointPos = GetScenePosition(p.location.latitude, p.location.longitude);
						p.dist = Mathf.Sqrt(pointPos.x * pointPos.x + pointPos.z * pointPos.z);

						// Bearing in degrees from +z (north) turning toward +x (east): x=1, z=0
						// gives 90. Negative results are wrapped into 0–360 to match the item
						// angle ranges.
						p.angle = 360 * Mathf.Atan2(pointPos.x, pointPos.z) / 2 / Mathf.PI;
						if(p.angle < 0)
							p.angle += 360;
					}

					foreach(var p in notSnappedRoads)
					{
						UnityEngine.Vector3 pointPos = GetScenePosition(p.location.latitude, p.location.longitude);
						p.dist = Mathf.Sqrt(pointPos.x * pointPos.x + pointPos.z * pointPos.z);

						p.angle = 360 * Mathf.Atan2(pointPos.x, pointPos.z) / 2 / Mathf.PI;
						if(p.angle < 0)
							p.angle += 360;
					}

					UnityEngine.Debug.Log("Load mission, snapped points processed: " + UnityEngine.Time.time);

					// Placement needs dist and angle on every candidate and must finish before
					// InitLoadedMission copies items into mapItems.
					PositionMissionItems();
					
					//Then init the mission
					InitLoadedMission();
					return true;
				}
			}
			else
			{
				return false;
			}

			return false;
		};

		getWs().LoadRoads(requestBuilder.ToString(), callback);
	}

	/// <summary>
	/// Resets per-run counters and flags, then builds the starting map item set and tells a
	/// "MissionDataScreen" object, if one exists, through IMissionLoaded.
	/// </summary>
	private void InitLoadedMission()
	{
		UnityEngine.Debug.Log("InitLoadedMission()");

		addVisibilityRange = 0;

		walkDistance = 0;
		itemsPicked = 0;
		zombiesKilled = 0;
		shots = 0;
		finishedObjectives = 0;

		this.selectedRandomFightIndex = -1;

		this.IsMissionDone = false;
		this.UpdateMap = false;

		this.mapItems.Clear();

		// A copy of the array, so replacing its slots during play doesn't alter
		// loadedMission.Equipment.
		this.Equipment = this.GetCurrentEquipmentClone();
		UnityEngine.Debug.Log(this.Equipment);

		this.EquipmentPurchased = new bool[this.Equipment.Length];
		this.EquipmentObtained = new bool[this.Equipment.Length];
		
		// Must follow the mapItems.Clear above; the random fight is chosen afterwards from the
		// loaded mission.
		SelectVisibleMissionItems();

		SelectRandomZombieFightIndex();

		AddMissionStartStat(this.loadedMission.MissionId);

		GameObject mdsGameObject = UnityEngine.GameObject.Find("MissionDataScreen"); 
		if(mdsGameObject != null)
		{
			ExecuteEvents.Execute<IMissionLoaded>(mdsGameObject, null, (x,y) => x.MissionLoaded());
		}
	}

	/// <summary>
	/// Gives every mission-level and objective action item a position on a free road point. Each
	/// point is marked used, so no two items share one unless the fallback list runs out.
	/// </summary>
	private void PositionMissionItems()
	{
		if(loadedMission == null)
			return;

		int mapItemCount = loadedMission.MapActionItems.Length;

		//Map action items 
		for(int i = 0; i < mapItemCount ; i++)
		{
			ActionItemDTO ai = loadedMission.MapActionItems[i];

			SetItemPosition(ai);
		}

		//Items in all objectives
		foreach(var obj in loadedMission.Objectives)
		{
			if(obj.ActionItems != null)
				foreach(var ai in obj.ActionItems)
				{
					SetItemPosition(ai);
				}
		}
	}

	/// <summary>
	/// Only in map mode: all mission-level items, plus the items of objectives shown "Always" and
	/// of the first objective, start on the map. Items of "WhenActive" objectives are added later
	/// by checkMissionDone.
	/// </summary>
	private void SelectVisibleMissionItems()
	{
		if(loadedMission == null || isMapMode == false)
			return;

		//From mission level , Map items -> select
		foreach(var itemDTO in loadedMission.MapActionItems)
		{
			mapItems.Add(itemDTO);
			mapItemsNotInObjective.Add(itemDTO);
		}

		//From objective,  items-> if made visible, select
		foreach(var objective in loadedMission.Objectives)
		{
			if(objective.ItemsOnMap == "Always" || objective == loadedMission.Objectives[0])
			{
				if(objective.ActionItems != null)
					foreach(var ai in objective.ActionItems)
					{
						mapItems.Add(ai);
					}
			}
		}
	}

	/// <summary>
	/// The same coordinates are written to the action item and to its inner Item.
	/// </summary>
	private void SetItemPosition(ActionItemDTO ai)
	{
		LatLongDTO pos = GetRandomPositionConcentric(ai.MinDist, ai.MaxDist, ai.MinAngle, ai.MaxAngle);
		ai.Latitude = pos.latitude;
		ai.Longitude = pos.longitude;

		ai.Item.Latitude = pos.latitude;
		ai.Item.Longitude = pos.longitude;
	}

	public void StartMission()
	{
		this.loadedMission.State = "Playing";
		this.startTime = DateTime.UtcNow;
	}

	public void CancelMission()
	{
		UnityEngine.Debug.Log("CancelMission()");

		this.loadedMission.State = "Open";
	}

	public void EndMission(bool success)
	{
		this.loadedMission.State = "Open";

		if(success)
			CompleteMission();
	}

	/// <summary>
	/// Example: a 10-minute limit is up once 601 seconds have passed since StartMission set
	/// startTime.
	/// </summary>
	public bool IsMissionTimeUp(DateTime now)
	{
		float deltaSeconds = GameController.GetDeltaSeconds(this.startTime, now);
		return (deltaSeconds >= (loadedMission.TimeLimitMinutes * 60) + 1); // one extra second grace time
	}

	/// <summary>
	/// Measured from objectiveStartTime, which GetNextObjective resets only in map mode.
	/// </summary>
	public bool IsObjectiveTimeUp(DateTime now)
	{
		float deltaSeconds = GameController.GetDeltaSeconds(this.objectiveStartTime, now);
		return (deltaSeconds >= this.CurrentObjective.TimeOutSeconds);
	}

	public void SetSafehousePosition(float lat, float lon)
	{
		this.safehouseLatitude = lat;
		this.safehouseLongitude = lon;
	}

	/// <summary>
	/// Map mode returns the first incomplete objective and restarts its timer. Outside map mode
	/// only objective 0 is considered, so once it is completed this returns null and the mission
	/// counts as done.
	/// </summary>
	public ObjectiveDTO GetNextObjective()
	{
		UnityEngine.Debug.Log("GetNextObjective()");

		if(loadedMission.Objectives.Length == 0)
			return null;

		if(!isMapMode)
		{
			if(!loadedMission.Objectives[0].Completed)
			{	
				this.CurrentObjective = loadedMission.Objectives[0];
				return CurrentObjective;
			}
		}
		else
		{
			for(int i=0; i<this.loadedMission.Objectives.Length; i++)
			{
				if(!this.loadedMission.Objectives[i].Completed)
				{
					this.CurrentObjective = this.loadedMission.Objectives[i];
					this.objectiveStartTime = DateTime.UtcNow;
					return this.CurrentObjective;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Looks up the "GlobalCode" object on every call; each web request goes through its WwwService
	/// component.
	/// </summary>
	private global::Assets.Zuvivor.Scripts.WwwService getWs()
	{
		return UnityEngine.GameObject.Find("GlobalCode").GetComponent<global::Assets.Zuvivor.Scripts.WwwService>();
	}

	public void SetMissionIndex(int index)
	{
		UnityEngine.Debug.Log("SetMissionIndex() index=" + index);

		this.selectedMissionIndex = index;
	}

	public MissionDTO GetCurrentMission()
	{
		return loadedMission;
	}

	public MissionListItemDTO GetSelectedMissionItem()
	{
		return this.loadedMissionList[this.selectedMissionIndex];
	}

	public bool IsMissionPlaying()
	{
		return loadedMission != null && this.loadedMission.State == "Playing";
	}

	public bool IsMissionListLoaded()
	{
		return (this.loadedMissionList != null);
	}

	public int GetMissionCount()
	{
		return this.loadedMissionList.Length;
	}

	public MissionListItemDTO GetMissionListItem(int index)
	{
		return this.loadedMissionList[index];
	}

	public ItemDTO[] GetCurrentEquipmentClone()
	{
		return (ItemDTO[])this.loadedMission.Equipment.Clone();
	}

	/// <summary>
	/// Only in map mode; the tutorial is identified by mission id "1".
	/// </summary>
	public bool IsCurrentTutorial()
	{
		if(!isMapMode)
			return false;

		return (this.loadedMission.MissionId == "1");
	}

	public ObjectiveDTO[] GetMissionObjectives()
	{
		return this.loadedMission.Objectives;
	}

	public bool IsMapActionItem(ActionItemDTO item)
	{
		return this.mapItemsNotInObjective.Contains(item);
	}

	public bool IsInMapItems(ActionItemDTO item)
	{
		return this.mapItems.Contains(item);
	}

	/// <summary>
	/// Keeps the mapItems entries that compare != to every input entry. Each mapItems entry is
	/// checked against the whole input list.
	/// </summary>
	public List<ActionItemDTO> GetMapItemsNotInInput(List<ActionItemDTO> input)
	{
		List<ActionItemDTO> result = (from ai_mapped in mapItems where 
			input.All(ai_input => ai_input != ai_mapped)
										 select ai_mapped).ToList();										 

		return result;
	}

	public List<ActionItemDTO> GetVisibleMapItemsNotInInput(List<ActionItemDTO> input)
	{
		List<ActionItemDTO> result = (from ai_mapped in mapItems where 
			input.All(ai_input => ai_input != ai_mapped)
		select ai_mapped).ToList();										 

		// Of the items not yet in the input, keeps those that IsItemVisible accepts; that check
		// can also set Revealed on them.
		List<ActionItemDTO> visibleItemsBasedOnLocation = (from ai_new in result where IsItemVisible(ai_new) select ai_new).ToList();

		return visibleItemsBasedOnLocation;

	}

	/// <summary>
	/// Checked in order: not on the map means hidden; completed or "IgnoreRange" means shown; a
	/// revealed item stays shown if its mission's stay-visible flag for that item kind is set.
	/// Otherwise the horizontal distance from the origin is compared with the item's range.
	/// </summary>
	public bool IsItemVisible(ActionItemDTO item)
	{
		if(!mapItems.Contains(item))
			return false;

		if(item.Completed)
			return true;

		if(item.Visibility == "IgnoreRange")
			return true;

		if(item.Revealed)
		{
			if(IsMapActionItem(item) && loadedMission.MapItemsStayVisibleBool)
				return true;
			if(!IsMapActionItem(item) && loadedMission.ObjectiveItemsStayVisibleBool)
				return true;
		}

		// A range of 1000000 m applies when Visibility is neither range setting, which in practice
		// keeps the item out of reach.
		int visibilityRange = 1000000; // Inaccessible if nothing set by designer
				
		if(item.Visibility == "InteractionRange")
			visibilityRange = item.InteractionRange + this.addVisibilityRange;
		
		if(item.Visibility == "GlobalItemVisibilityRange")
			visibilityRange = loadedMission.GlobalItemVisibilityRange + this.addVisibilityRange;

		Vector3 itemPos = GetScenePosition(item.Latitude, item.Longitude);

		// Truncated to whole metres before the comparison; the range check includes its limit.
		int distance = (int)Math.Sqrt(itemPos.x * itemPos.x + itemPos.z * itemPos.z);

		bool isVisible = (distance <= visibilityRange);

		// Revealed stays set, so later calls can skip the range test through the stay-visible
		// flags.
		if(isVisible)
			item.Revealed = true;

		return isVisible;
	}

    public bool IsFightUp(float distance)
    {
		
		// Risk grows linearly with distance: 5 per 100 m over 40 m gives 2.
		float realToppedRiskPercentage = (loadedMission.RandomFightRiskPer100m * (distance / 100));

		// The integer Range(0, 100) gives 0–99, so roll < 2 happens on 0 or 1, which is 2% of
		// rolls. On a hit a new fight composition is chosen.
		float roll = UnityEngine.Random.Range(0, 100);

		if(roll < realToppedRiskPercentage)
		{
			SelectRandomZombieFightIndex();
			return true;
		}

		return false;
    }

	/// <summary>
	/// Picks a fight by cumulative Pct: for Pct 30 and 50, rolls 0–29 choose 0 and 30–79 choose 1.
	/// Rolls 80–99 match nothing and leave the previous index in place.
	/// </summary>
	private void SelectRandomZombieFightIndex()
	{
		var rf = this.loadedMission.RandomFights;

		if(loadedMission.RandomFights == null)
		{
			this.selectedRandomFightIndex = -1;
			return;
		}

		if(loadedMission.RandomFights.Length == 0)
		{
			this.selectedRandomFightIndex = -1;
		}
	
		float roll = UnityEngine.Random.Range(0, 100);
		float checksum = 0;

		for(int i = 0; i < this.loadedMission.RandomFights.Length; i++)
		{
			checksum += rf[i].Pct;

			if(roll < checksum)
			{				
				this.selectedRandomFightIndex = i;
				break;
			}
		}			
	}

    /// <summary>
    /// Defend fights use the first incomplete attack wave; other fights use the selected random
    /// fight. The integer Random.Range excludes MaxDist.
    /// </summary>
    public int GetZombieFightDistance(bool isHouseDefend)
    {
		if(isHouseDefend)
		{
			var houseDefendCompositionIndex = this.CurrentSafeHouseAttackWaveIndex();

			return UnityEngine.Random.Range(
											loadedMission.SafeHouseAttackWaves[houseDefendCompositionIndex].MinDist,
											loadedMission.SafeHouseAttackWaves[houseDefendCompositionIndex].MaxDist);
		}

		Debug.Log("MinDist: " + loadedMission.RandomFights[selectedRandomFightIndex].MinDist);
		Debug.Log("MaxDist: " + loadedMission.RandomFights[selectedRandomFightIndex].MaxDist);

		return UnityEngine.Random.Range(
										loadedMission.RandomFights[selectedRandomFightIndex].MinDist,
										loadedMission.RandomFights[selectedRandomFightIndex].MaxDist);
    }

	public int GetZombieFightMinAngle(bool isHouseDefend)
    {
		if(isHouseDefend)
		{
			var houseDefendCompositionIndex = this.CurrentSafeHouseAttackWaveIndex();

			return loadedMission.SafeHouseAttackWaves[houseDefendCompositionIndex].MinAngle;

		}

		return loadedMission.RandomFights[selectedRandomFightIndex].MinAngle;

    }

	public int GetZombieFightMaxAngle(bool isHouseDefend)
    {
		if(isHouseDefend)
		{
			var houseDefendCompositionIndex = this.CurrentSafeHouseAttackWaveIndex();

			return loadedMission.SafeHouseAttackWaves[houseDefendCompositionIndex].MaxAngle;

		}

		return loadedMission.RandomFights[selectedRandomFightIndex].MaxAngle;

    }

	/// <summary>
	/// For defence this returns null when all waves are completed; for random fights it returns an
	/// empty string when none is selected.
	/// </summary>
	public string GetZombieFightComposition(bool isHouseDefend)
    {
		if(isHouseDefend)
		{
			var houseDefendCompositionIndex = this.CurrentSafeHouseAttackWaveIndex();

			if(houseDefendCompositionIndex == -1)
					return null;

			try
			{			
				return loadedMission.SafeHouseAttackWaves[houseDefendCompositionIndex].Composition;
			}
			catch (Exception e)
			{
				Debug.Log("Exception: " + e);
			}

			return loadedMission.SafeHouseAttackWaves[houseDefendCompositionIndex].Composition;
		}

		if(selectedRandomFightIndex == -1)
				return string.Empty;

		return loadedMission.RandomFights[selectedRandomFightIndex].Composition;
    }

	/// <summary>
	/// With no random fight selected the pattern falls back to "Normal".
	/// </summary>
	public string GetZombieFightPattern(bool isHouseDefend)
    {
		if(isHouseDefend)
		{
			var houseDefendCompositionIndex = this.CurrentSafeHouseAttackWaveIndex();
			if(houseDefendCompositionIndex == -1)
				return null;

			try
			{			
				return loadedMission.SafeHouseAttackWaves[houseDefendCompositionIndex].Pattern;
			}
			catch (Exception e)
			{
				Debug.Log("Exception: " + e);
			}

			return loadedMission.SafeHouseAttackWaves[0].Pattern;
		}

		if(selectedRandomFightIndex == -1)
				return "Normal";

		return loadedMission.RandomFights[selectedRandomFightIndex].Pattern;
    }

	/// <summary>
	/// Waves are played in array order; -1 means every wave is completed.
	/// </summary>
	private int CurrentSafeHouseAttackWaveIndex()
	{
		for(int i = 0 ;i < loadedMission.SafeHouseAttackWaves.Length ; i ++)
		{
			if(!loadedMission.SafeHouseAttackWaves[i].Completed)
			return i;
		}
		
		return -1;
	}

	/// <summary>
	/// Returns true while waves remain after marking the current one; it also returns true when no
	/// wave was pending.
	/// </summary>
	public bool CompleteSafeHouseAttackWave()
	{
		var houseDefendCompositionIndex = this.CurrentSafeHouseAttackWaveIndex();
		if(houseDefendCompositionIndex==-1)
		{
			Debug.Log("Something is wrong with safe house attack wave index");
			return true;
		}

		this.loadedMission.SafeHouseAttackWaves[houseDefendCompositionIndex].Completed = true;

		return (CurrentSafeHouseAttackWaveIndex() != -1);
	}

	/// <summary>
	/// Tries three pools in turn: free snapped points inside the distance and angle band (strict
	/// bounds at both ends), then any free snapped point, then free unsnapped grid points. The
	/// chosen point is marked used.
	/// </summary>
	private LatLongDTO GetRandomPositionConcentric(int minDistance, int maxDistance, int  minAngle , int maxAngle)
	{
		List<SnappedPointsListItemDTO> availablePoints = new List<SnappedPointsListItemDTO>();
		foreach(var p in snappedRoads.snappedPoints)
		{
			if(p.dist > minDistance && p.dist < maxDistance && p.angle > minAngle && p.angle < maxAngle && p.used == false)
			{
				availablePoints.Add(p);
			}
		}
		int length = availablePoints.Count;

		UnityEngine.Debug.Log("List of free snapped points to choose from with right angle/distance, length: " + length);

		if(length > 0)
		{
			var rand = UnityEngine.Random.Range(0, length);

			availablePoints[rand].used = true;
			UnityEngine.Debug.Log("Item angle: " + availablePoints[rand].angle);
			return availablePoints[rand].location;
		}

		var freeSnappedPoints =  (from point in snappedRoads.snappedPoints where point.used == false select point).ToList();

		int len = freeSnappedPoints.Count;
		UnityEngine.Debug.Log("List of free snapped points to choose from, ignore angle/distance, length: " + len);

		if(len > 0)
		{
			var rand = UnityEngine.Random.Range(0, len);
			
			freeSnappedPoints[rand].used = true;
			return freeSnappedPoints[rand].location;
		}

		UnityEngine.Debug.Log("Not snapped count, choose any point from this list :" + notSnappedRoads.Count);

		var notSnappedPoints =  (from point in notSnappedRoads where point.used == false select point).ToList();

		var count = notSnappedPoints.Count;

		var random = UnityEngine.Random.Range(0, count);

		UnityEngine.Debug.Log("rand: " + random);
		UnityEngine.Debug.Log("Item angle: " + notSnappedPoints[random].angle);

		notSnappedPoints[random].used = true;
		return notSnappedPoints[random].location;
	}

	/// <summary>
	/// Horizontal distance only; y is ignored.
	/// </summary>
	private float GetDistance(Vector3 pos1, Vector3 pos2)
	{
		return Mathf.Sqrt(Mathf.Pow(pos1.x - pos2.x, 2) + Mathf.Pow(pos1.z - pos2.z, 2));
	}

	public void ItemPicked(ActionItemDTO item)
	{
		this.actionCompleted(item, "PickUp");
		this.itemsPicked++;
	}

	public void ItemPickedAndDropped(ActionItemDTO item)
	{
		UnityEngine.Debug.Log("ItemPickedAndDropped()");
		this.actionCompleted(item, "PickUp");
		this.itemsPicked++;
		// A new action item at the picked item's coordinates is added as a mission-level map item,
		// so it never advances an objective.
		DropOtherItem(new ActionItemDTO( item.Item, item.Latitude, item.Longitude));
	}

	public void DropOtherItem(ActionItemDTO item)
	{
		UnityEngine.Debug.Log("DropOtherItem()");
		this.mapItems.Add(item);
		this.mapItemsNotInObjective.Add(item);
		this.UpdateMap = true;
	}

	public void ZombieKilled()
	{
		this.zombiesKilled++;
	}

	public void ShotFired()
	{
		this.shots++;
	}

	public void ZombiesKilled(ActionItemDTO item)
	{
		this.actionCompleted(item, "Fight");
	}

	public void CivilianSaved(ActionItemDTO item)
	{
		// The item's own ActionType is passed, so the type check in actionCompleted always
		// matches.
		this.actionCompleted(item, item.ActionType);
	}

	public void HouseDefended()
	{
		UnityEngine.Debug.Log("HouseDefended()");
		this.checkMissionDone();
	}

	/// <summary>
	/// Returns true only when the current objective requires defending the safehouse; a plain
	/// SafeHouse objective completes on entry, since it is checked for completion right away.
	/// </summary>
	public bool EnterAnySafehouse()
	{

		UnityEngine.Debug.Log("EnterAnySafehouse()");
		ObjectiveDTO currectObjective = this.CurrentObjective;
		
		if (currectObjective == null)
			return false;

		UnityEngine.Debug.Log(currectObjective.Type);
		
		if (currectObjective.Type == "SafeHouseAttack")
		{
			return true;
			//entered safehouse and must defend
		}

		//Safehouse objective is completed when player enters
		if (currectObjective.Type == "SafeHouse")
		{
			checkMissionDone();
			
		}	


		return false;
	}

	/// <summary>
	/// Finds the first incomplete item of the current objective with a matching item type and
	/// action, completes it and returns it, or returns null.
	/// </summary>
	private ActionItemDTO actionCompleted(string itemType, string actionType)
	{
		if (this.CurrentObjective.ActionItems != null)
		{
			foreach(ActionItemDTO item in this.CurrentObjective.ActionItems)
			{
				if (item.Completed == false && item.Item.Type == itemType && item.ActionType == actionType)
				{
					item.Completed = true;
					this.checkMissionDone();
					return item;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Only objective items advance objectives; completed mission-level items just leave the map.
	/// </summary>
	private void actionCompleted(ActionItemDTO item, string actionType)
	{
		if (item.ActionType == actionType)
		{
			item.Completed = true;

			//If item is not a quest item, game will not end when item is saved
			if(!IsMapActionItem(item))
				this.checkMissionDone();
		}	

		this.mapItems.Remove(item); //Applies also to quest items, so that items that have effect only once, don't work twice
		this.UpdateMap = true;
	}

	/// <summary>
	/// isObjectiveDone marks the objective Completed before GetNextObjective runs; in the other
	/// order the same objective would be returned again.
	/// </summary>
	private void checkMissionDone()
	{
		if (this.isObjectiveDone())
		{
			this.endObjective();

			this.finishedObjectives++;

			ObjectiveDTO nextObjective = this.GetNextObjective();
			if (nextObjective == null)
			{
				this.IsMissionDone = true;
			}
			else if (nextObjective.ActionItems != null)
			{
				// Items of objectives shown "Always" (and of objective 0) are already on the map,
				// so only "WhenActive" items are added here.
				if(nextObjective.ActionItems != null && nextObjective.ItemsOnMap == "WhenActive")
					foreach(ActionItemDTO item in nextObjective.ActionItems)
					{
						mapItems.Add(item);
					}
			}
		}
	}

	/// <summary>
	/// Removes the finished objective's items from mapItems, including any not yet completed.
	/// </summary>
	private void endObjective()
	{
		if(CurrentObjective.ActionItems != null)
			foreach(ActionItemDTO item in this.CurrentObjective.ActionItems)
			{
				this.mapItems.Remove(item);
			}
	}

	/// <summary>
	/// Changes state: a true result also sets CurrentObjective.Completed. An objective with null
	/// ActionItems counts as done as soon as it is checked.
	/// </summary>
	public bool isObjectiveDone()
	{
		if(CurrentObjective.ActionItems != null)
			foreach(ActionItemDTO item in this.CurrentObjective.ActionItems)
			{
				if(!item.Completed)
					return false;
			}

		CurrentObjective.Completed = true;
		return true;
	}

	/// <summary>
	/// Samples a square of side 2·maxDistance around the position, not a circle.
	/// </summary>
	private Vector3 GetRandomPosition(int maxDistance, Vector3 myPosition)
	{
		float x = UnityEngine.Random.Range(myPosition.x - maxDistance, myPosition.x + maxDistance);
		float z = UnityEngine.Random.Range(myPosition.z - maxDistance, myPosition.z + maxDistance);

		Vector3 position = new Vector3(x, 0.0f, z);

		return position;
	}

	/// <summary>
	/// The cosine is taken at the new origin latitude; for example, at 60° it is 0.5, halving
	/// east-west metres per degree.
	/// </summary>
	public void  SetMapOrigin(float latitude, float longitude) 
	{
		originLatitude = latitude;
		originLongitude = longitude;

		latitudeScale = Mathf.Cos(latitude / 180 * Mathf.PI);
	}

	/// <summary>
	/// x is east and z is north. At latitude scale 0.5, 0.001° of longitude gives about 55.7 on x.
	/// </summary>
	public Vector3 GetScenePosition(double latitude, double longitude) 
	{
		double latDistance = latitude - originLatitude;
		double lonDistance = longitude - originLongitude;
		
		return new Vector3((float)(lonDistance * longitudeMeters * latitudeScale), 0, (float) ( latDistance * longitudeMeters));
	}

	/// <summary>
	/// The inverse of GetScenePosition, with the first argument being the north offset: x=111.319
	/// adds 0.001° of latitude.
	/// </summary>
	public LatLongDTO GetLatLong(float x, float z)
	{
		return new LatLongDTO(originLatitude + x / longitudeMeters, originLongitude + z / longitudeMeters / latitudeScale);
	}
}
