using UnityEngine;
using UnityEngine.Events;

using System;
using System.Collections.Generic;


/// <summary>
/// Lives on GlobalCode: holds the player's state, switches the screens, opens the game messages
/// and runs the safe-house waves and the end of a mission.
/// </summary>
public class GameController : MonoBehaviour {

    public enum States {
        Menu, Playing, InSafeHouse
    }

    public enum CameraModes {
        Practice, Repair
    }

    public static GameController Instance;

    public MissionManager Mm = new MissionManager();
    public AudioPlayer AudioPlayer;

    /// <summary>
    /// Every screen object, each named by its short name plus "Screen".
    /// </summary>
    public GameObject[] Screens;
    public Dictionary<string, GameObject> Scenes = new Dictionary<string, GameObject>();
    public GameObject previousScene;

    public Dictionary<string, bool> Settings = new Dictionary<string, bool>() { { "Sound", true } };
    /// <summary>
    /// Sound ids 1 to 37, in order.
    /// </summary>
    public AudioClip[] ZombieSounds;
    public AudioClip[] SoundEffectClips;
    public GameObject ZombiePrefab;

    public int GameCoins;
    public int Score;
    public bool isCheatMode;
    public bool hasWalkieTalkie;
    public bool isCivilianDead;
    [NonSerialized]
    public ActionItemDTO CiviliansItem;
    public CameraModes CurrentCameraMode;
    public States CurrentState { get; private set; }

    public float HealthPercent = 100;
    public float EnergyPercent = 100;

    public Dictionary<string, string> ScreenNames = new Dictionary<string, string>() {
        { "Medic", "First aid" }, { "Ammo", "Extra ammo" }, { "WalkieTalkie", "Walkie-talkie" }
    };
    public Dictionary<string, Texture2D> EquipmentTextures = new Dictionary<string, Texture2D>();

    private GameObject currentScene;
    private GameMessageController gameMessage;
    private List<WeaponDTO> weapons = new List<WeaponDTO>();
    private bool hasBackpack;
    private List<GameObject> waveZombies = new List<GameObject>();
    private int waveEndKills = -1;


    void Awake() {
        Instance = this;
        AudioPlayer = GetComponent<AudioPlayer>();
        foreach (GameObject screen in Screens) {
            Scenes[screen.name.Replace("Screen", string.Empty)] = screen;
            if (screen.activeSelf) {
                currentScene = screen;
            }
        }
        foreach (AudioClip clip in SoundEffectClips) {
            AudioPlayer.SoundEffects[clip.name] = clip;
        }
        foreach (Texture2D texture in Resources.LoadAll<Texture2D>("equipment")) {
            EquipmentTextures[texture.name] = texture;
        }
    }

    void Start() {
        gameMessage = GameObject.Find("GameMessage").GetComponent<GameMessageController>();
    }

    /// <summary>
    /// Ends a wave once all its zombies are killed, and ends the mission when it is done, the
    /// player is out of health or the time is up.
    /// </summary>
    void Update() {
        if (Mm.updateGameCoins) {
            Mm.updateGameCoins = false;
            GameCoins = (int)Mm.completeMissionDTO.zcashTotal;
        }
        if (Mm.updateScore) {
            Mm.updateScore = false;
            Score = (int)Mm.completeMissionDTO.scoreTotal;
        }

        if (waveEndKills >= 0 && !Mm.IsMissionPlaying()) {
            endWave();
        }
        if (waveEndKills >= 0 && Mm.zombiesKilled >= waveEndKills) {
            endWave();
            if (Mm.CompleteSafeHouseAttackWave()) {
                GameMessage("ZombiesPrepare", false, NextWave, 0f);
            } else {
                Mm.HouseDefended();
            }
        }

        if (Mm.IsMissionPlaying()) {
            if (Mm.IsMissionDone) {
                endMission(true, "MissionCompleted");
            } else if (HealthPercent <= 0) {
                endMission(false, "OutOfHealth");
            } else if (Mm.IsMissionTimeUp(DateTime.UtcNow)) {
                endMission(false, "MissionTimeUp");
            }
        }
    }

    private void endMission(bool success, string message) {
        endWave();
        Mm.EndMission(success);
        GameMessage(message, false, gotoMainMenu, 0f);
    }

    private void gotoMainMenu(string s) {
        GotoScreen("MainMenu");
    }

    private void endWave() {
        waveEndKills = -1;
        foreach (GameObject zombie in waveZombies) {
            Destroy(zombie);
        }
        waveZombies.Clear();
    }

    public bool isMapMode {
        get { return Mm.isMapMode; }
        set { Mm.isMapMode = value; }
    }

    public ItemDTO[] Equipment {
        get { return Mm.Equipment; }
    }

    public bool[] EquipmentPurchased {
        get { return Mm.EquipmentPurchased; }
    }

    public bool[] EquipmentObtained {
        get { return Mm.EquipmentObtained; }
    }

    public int barricadeStrength {
        get { return Mm.loadedMission.BarricadeStrength; }
    }

    public int barricadeTakeHit {
        get { return Mm.loadedMission.BarricadeTakeHit; }
    }

    public int BarricadeRepairCost {
        get { return Mm.loadedMission.BarricadeRepairCost; }
    }

    public float attackHealthPerSecond {
        get { return Mm.loadedMission.AttackHealthPerSecond; }
    }

    /// <summary>
    /// Seconds left of the running mission's time limit; 0 when no mission runs.
    /// </summary>
    public float CountDownTime {
        get {
            if (!Mm.IsMissionPlaying()) {
                return 0;
            }
            return Mathf.Max(0, Mm.loadedMission.TimeLimitMinutes * 60 - GetDeltaSeconds(Mm.startTime, DateTime.UtcNow));
        }
    }

    /// <summary>
    /// Where the player stands in the camera view.
    /// </summary>
    public Vector3 zombieAttackTarget {
        get { return Scenes["Camera"].GetComponent<CameraController>().ViewCamera.transform.position; }
    }

    public void SetState(States state) {
        CurrentState = state;
    }

    public void GotoScreen(string name) {
        previousScene = currentScene;
        if (currentScene != null) {
            currentScene.SetActive(false);
        }
        currentScene = Scenes[name];
        currentScene.SetActive(true);
    }

    public void GotoPreviousScreen() {
        GotoScreen(previousScene.name.Replace("Screen", string.Empty));
    }

    public void GameMessage(string name, bool withButtons) {
        GameMessage(name, withButtons, null, 0f);
    }

    /// <summary>
    /// s holds the texts that "Objective" (previous name, description) and "LostHealth"
    /// (percentage points) show.
    /// </summary>
    public void GameMessage(string name, bool withButtons, UnityAction<string> closeListener, float timeout, params string[] s) {
        gameMessage.OpenGameMessage(name, withButtons, closeListener, timeout, s);
    }

    public void GameMessageDelayed(string name, bool withButtons, UnityAction<string> closeListener, float timeout, float delay) {
        gameMessage.OpenGameMessageDelayed(name, withButtons, closeListener, timeout, delay, null);
    }

    public void PlaySound(string name) {
        if (Settings["Sound"]) {
            AudioPlayer.PlaySound(name);
        }
    }

    public void AddHealth(float delta) {
        HealthPercent = Mathf.Clamp(HealthPercent + delta, 0, 100);
    }

    public void AddEnergy(float delta) {
        EnergyPercent = Mathf.Clamp(EnergyPercent + delta, 0, 100);
    }

    public void AddWeapon(ItemDTO item) {
        weapons.Add(new WeaponDTO(item, item.Count, 0));
    }

    public void AddExtraAmmoToAll(int extraAmmo) {
        foreach (WeaponDTO weapon in weapons) {
            weapon.ExtraAmmo += extraAmmo;
        }
    }

    public void UseBackpack(bool use) {
        hasBackpack = use;
    }

    /// <summary>
    /// Puts a UI row at y in its parent.
    /// </summary>
    public void UISetLocalY(GameObject obj, float y) {
        Vector3 position = obj.transform.localPosition;
        position.y = y;
        obj.transform.localPosition = position;
    }

    public static float GetDeltaSeconds(DateTime from, DateTime to) {
        return (float)(to - from).TotalSeconds;
    }

    public float GetDeltaAndUpdateLast(ref DateTime last) {
        DateTime now = DateTime.UtcNow;
        float delta = GetDeltaSeconds(last, now);
        last = now;
        return delta;
    }

    public void QuitGame() {
        Application.Quit();
    }

    /// <summary>
    /// Shows the first objective; in map mode the player goes out on the map, otherwise the
    /// player is in the safe house: entering it completes the mission or asks to defend it.
    /// </summary>
    public void StartMission() {
        Mm.StartMission();
        SetState(isMapMode ? States.Playing : States.InSafeHouse);
        GameMessage("Objective", false, null, 0f, string.Empty, Mm.GetNextObjective().Description);
        GotoScreen(isMapMode ? "Map" : "Camera");
        if (!isMapMode && Mm.EnterAnySafehouse()) {
            GameMessage("ZombiesPrepare", false, NextWave, 0f);
        }
    }

    /// <summary>
    /// One zombie for each letter of the wave's composition, 'F' female and any other male, placed
    /// around the player at the wave's distance and within its angles, measured clockwise from +z.
    /// </summary>
    public void NextWave(string s) {
        string composition = Mm.GetZombieFightComposition(true);
        int minAngle = Mm.GetZombieFightMinAngle(true);
        int maxAngle = Mm.GetZombieFightMaxAngle(true);
        Vector3 target = zombieAttackTarget;

        foreach (char letter in composition) {
            Vector3 direction = Quaternion.Euler(0, UnityEngine.Random.Range(minAngle, maxAngle), 0) * Vector3.forward;
            GameObject zombie = Instantiate(ZombiePrefab, target + direction * Mm.GetZombieFightDistance(true), Quaternion.LookRotation(-direction));
            ZombieController zombieController = zombie.GetComponent<ZombieController>();
            zombieController.sex = letter == 'F' ? ZombieController.Sexes.Female : ZombieController.Sexes.Male;
            zombie.SetActive(true);
            zombieController.Walk();
            waveZombies.Add(zombie);
        }
        waveEndKills = Mm.zombiesKilled + composition.Length;
    }
}
