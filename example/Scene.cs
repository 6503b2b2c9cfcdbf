// The engine's part of the start: builds in code the scene that the engine would load from its
// scene file (objects, components and the wiring of buttons), with silent clips and blank art.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Assets.Zuvivor.Scripts;

/// <summary>
/// Builds the game's objects in code; screens start hidden, templates sit under the inactive
/// Prefabs object, and GlobalCode is switched on last.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Each entry is a panel name, its text, then its button labels, split on '|'; an empty text,
    /// as in "Objective|", is filled in when the message opens.
    /// </summary>
    static readonly string[] messages = {
        "NoConnection|No internet connection.", "RegisterLogin|Log in with|Facebook|DeviceId",
        "FailedToLogin|Facebook login failed.", "FailedToLoginDeviceID|Login failed.",
        "UpdateNeeded|A new version is out.|Update", "Purchasing|Purchasing...",
        "QuitMission|Quit the mission?|OK|Cancel", "Objective|", "LostHealth|", "MissionCompleted|",
        "FailedToDefend|The safe house fell.", "CivilianDied|The civilian died.",
        "OutOfEnergy|You are out of energy.", "OutOfHealth|You are out of health.",
        "ObjectiveTimeUp|Objective time is up.", "MissionTimeUp|Mission time is up.",
        "ZombiesPrepare|Zombies are coming!", "AskRepairHouse||Yes|No", "AskExtraRepair||Yes|No",
    };

    /// <summary>
    /// Each entry is name:length in seconds:forward speed, so "Zombie_Chase_1_Full_Loop:1.5:2.5" is
    /// a 1.5 s clip moving 2.5 along z; names holding Loop, Chase or Idle loop.
    /// </summary>
    static readonly string[] zombieClips = {
        "Zombie_Walk_F_1_Full_Loop:2:1", "Zombie_Walk_F_2_Full_Loop:2:1", "Zombie_Walk_F_3_Full_Loop:2:1",
        "Zombie_Walk_F_5_Full_Loop:2:1", "Zombie_Chase_1_Full_Loop:1.5:2.5", "Zombie_Chase_4_Full_Loop:1.5:2.5",
        "Zombie_HyperChase_1:1:5", "Zombie_HyperChase_2:1:5", "Zombie_Stand_To_Atk_1:1:0",
        "Zombie_Stand_To_Atk_2:1:0", "Zombie_Stand_To_Atk_4:1:0", "Zombie_Atk_Loop_1:1.5:0",
        "Zombie_Atk_Loop_2:1.5:0", "Zombie_Atk_Loop_4:1.5:0", "Zombie_Idle_1-v2:3:0", "Zombie_Death_Back_Mid_1:2:0",
    };

    /// <summary>
    /// GameController.Awake keys these in AudioPlayer.SoundEffects by clip name, so effects are
    /// played by these names.
    /// </summary>
    static readonly string[] effects = { "Click1", "Pop1", "Pop3", "Gong1", "Queue", "ZombieTech", "ItemPurchase3" };

    /// <summary>
    /// Children of this inactive object are inactive in the hierarchy, so the zombie, row and
    /// explosion templates run no scripts while they sit here.
    /// </summary>
    static GameObject prefabs;

    /// <summary>
    /// GlobalCode is made inactive and switched on last, so its Awake sees every screen, as the
    /// engine sets a scene's fields before Awake.
    /// </summary>
    public static void Build()
    {
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        GameObject global = new GameObject("GlobalCode");
        global.SetActive(false);
        // GameController, AudioPlayer and WwwService share GlobalCode; Awake fetches the
        // AudioPlayer from this object.
        GameController game = global.AddComponent<GameController>();
        global.AddComponent<AudioPlayer>();
        global.AddComponent<WwwService>();
        // 22050 samples at 44100 Hz make each effect a silent half-second mono clip.
        game.SoundEffectClips = effects.Select(name => AudioClip.Create(name, 22050, 1, 44100, false)).ToArray();
        // Thirty-seven one-second clips named Zombie1 to Zombie37, so sound id n is at index n -
        // 1.
        game.ZombieSounds = Enumerable.Range(1, 37).Select(i => AudioClip.Create("Zombie" + i, 44100, 1, 44100, false)).ToArray();
        // The zombie comes before the screens because camera() copies its animator controller to
        // the civilian.
        game.ZombiePrefab = zombie();

        // List order does not matter for lookup: GameController.Awake keys each screen by its name
        // without "Screen".
        List<GameObject> screens = new List<GameObject>();
        screens.Add(screen("Intro", "Zombies are near. Loading..."));
        screens[0].AddComponent<IntroController>();
        screens.Add(mainMenu());
        GameObject helpScreen = screen("Help", "Walk to the items on the map, fight the zombies and return to your safe house.");
        // Help's Back goes through HelpController, not the previous-screen call that Settings and
        // Debug use.
        button(helpScreen, "Back", helpScreen.AddComponent<HelpController>().HelpButtonPressed);
        screens.Add(helpScreen);
        // Settings and Debug are bare titled screens whose Back returns to the screen shown
        // before.
        foreach (string name in new[] { "Settings", "Debug" })
        {
            screens.Add(screen(name, name));
            button(screens.Last(), "Back", () => game.GotoPreviousScreen());
        }
        screens.Add(getCoins());
        screens.Add(equipment());
        screens.Add(missionMenu(game));
        screens.Add(missionData());
        screens.Add(gameMenu());
        // Map and SafeHouse both get a Menu button to the game menu; only the Map gets the
        // compass.
        foreach (string name in new[] { "Map", "SafeHouse" })
        {
            screens.Add(screen(name, name));
            button(screens.Last(), "Menu", () => game.GotoScreen("GameMenu"));
            if (name == "Map") child(screens.Last(), "Compass").AddComponent<CompasRotate>();
        }
        screens.Add(camera(game));
        // Intro is the only active screen, which is how GameController.Awake picks the current
        // one.
        screens[0].SetActive(true);
        game.Screens = screens.ToArray();

        // The message root exists before GlobalCode wakes, and GameController.Start finds it by
        // its name.
        gameMessage();
        // Activation runs GameController.Awake now, after Screens and the clips are set.
        global.SetActive(true);
    }

    static GameObject mainMenu()
    {
        GameObject s = screen("MainMenu", "Main menu");
        MainMenuController c = s.AddComponent<MainMenuController>();
        button(s, "Play", c.PlayGameButtonPressed);
        button(s, "Help", c.HelpButtonPressed);
        button(s, "Settings", c.SettingsButtonPressed);
        button(s, "Get coins", c.GetCoinsButtonPressed);
        button(s, "Exit", c.ExitGameButtonPressed);
        // The Debug and Logout buttons are also handed to the controller.
        c.DebugButton = button(s, "Debug", c.DebugButtonPressed);
        c.LogoutButton = button(s, "Logout", c.LogoutButtonPressed);
        return s;
    }

    static GameObject getCoins()
    {
        GameObject s = screen("GetCoins", "Get coins");
        s.AddComponent<Purchaser>();
        GetCoinsController c = s.AddComponent<GetCoinsController>();
        c.CoinsText = text(s, "Coins", string.Empty);
        c.ProductPanel = panel(s, "ProductPanel");
        c.MenuButtonPrefab = row("ProductRow", "Product", "Price");
        button(s, "Done", c.DoneButtonPressed);
        return s;
    }

    static GameObject equipment()
    {
        GameObject s = screen("Equipment", "Equipment");
        EquipmentController c = s.AddComponent<EquipmentController>();
        c.CoinsText = text(s, "Coins", string.Empty);
        c.InventoryContent = panel(s, "InventoryContent");
        GameObject itemRow = row("ItemRow", "Item", "Price");
        // The image goes in the row's Panel beside Text0; the check mark starts hidden.
        child(itemRow.transform.Find("Panel").gameObject, "RawImage").AddComponent<RawImage>();
        child(itemRow, "CheckImage").SetActive(false);
        c.ItemRowPrefab = itemRow;
        button(s, "Done", c.DoneButtonPressed);
        button(s, "Get coins", c.GetCoinsButtonPressed);
        return s;
    }

    static GameObject missionMenu(GameController game)
    {
        GameObject s = screen("MissionMenu", "Missions");
        MissionMenuController c = s.AddComponent<MissionMenuController>();
        c.MissionPanel = panel(s, "MissionPanel");
        c.MissionButtonPrefab = row("MissionRow", "Mission", "State");
        // Back on the mission list goes straight to the main menu rather than to the previous
        // screen.
        button(s, "Back", () => game.GotoScreen("MainMenu"));
        return s;
    }

    static GameObject missionData()
    {
        GameObject s = screen("MissionData", "Mission");
        MissionDataController c = s.AddComponent<MissionDataController>();
        c.NameText = text(s, "Name", string.Empty);
        c.DescriptionText = text(s, "Description", string.Empty);
        c.ObjectivesText = text(s, "Objectives", string.Empty);
        button(s, "Continue", c.ContinueButtonPressed);
        return s;
    }

    static GameObject gameMenu()
    {
        GameObject s = screen("GameMenu", "Game menu");
        GameMenuController c = s.AddComponent<GameMenuController>();
        button(s, "Equipment", c.EquipmentButtonPressed);
        button(s, "Camera view", c.CamViewButtonPressed);
        button(s, "Mission objectives", c.MissionObjectivesButtonPressed);
        button(s, "Settings", c.SettingButtonPressed);
        button(s, "Quit mission", c.QuitMissionButtonPressed);
        GameObject cheat = button(s, "Cheat", c.CheatButtonPressed);
        // The Cheat button carries a CheckImage child that the controller holds as its mark.
        c.CheckImage = child(cheat, "CheckImage");
        c.CheckImage.AddComponent<Image>();
        button(s, "Free coins", c.FreeCoinsButtonPressed);
        button(s, "X", c.XButtonPressed);
        return s;
    }

    /// <summary>
    /// The player stands at the origin looking along +z; barricades stand 5 m out, below the line
    /// of fire, so shots pass over them. The other parts stand outside the bearings where the
    /// waves walk in (-30 to 30); the rocket flies away behind the player.
    /// </summary>
    static GameObject camera(GameController game)
    {
        GameObject s = screen("Camera", string.Empty);
        CameraController c = s.AddComponent<CameraController>();
        GameObject holder = child(s, "ItemHolder");
        holder.AddComponent<DroidOrientation>();
        GameObject mainCamera = child(holder, "Main Camera");
        c.ViewCamera = mainCamera.AddComponent<Camera>();
        // The camera renders into a 64 by 64 texture rather than to the display.
        c.ViewCamera.targetTexture = new RenderTexture(64, 64, 24);
        mainCamera.AddComponent<ViewAngle>();
        mainCamera.AddComponent<CameraCapture>();
        // CameraButton gets a controller whose root is this screen.
        child(s, "CameraButton").AddComponent<CameraButtonController>().root = s;
        c.RedCover = child(s, "RedCover");
        c.RedCover.AddComponent<Image>();
        // Hidden at first; CameraController shows it while any zombie attacks.
        c.RedCover.SetActive(false);
        text(s, "CountDown", string.Empty).AddComponent<CountDownTimer>();
        foreach (int bearing in new[] { -20, 0, 20 })
        {
            GameObject barricade = child(s, "Barricade" + bearing);
            // For bearing 20, (0, -0.6, 5) turns to about (1.71, -0.6, 4.70); the 0.8 m tall box
            // spans y -1.0 to -0.2, all under the line of fire at y 0.
            barricade.transform.position = Quaternion.Euler(0, bearing, 0) * new Vector3(0, -0.6f, 5);
            BoxCollider box = barricade.AddComponent<BoxCollider>();
            box.size = new Vector3(2, 0.8f, 0.5f);
            // As a trigger the barricade reports overlaps but blocks no bodies.
            box.isTrigger = true;
            barricade.AddComponent<BarricadeController>();
        }
        GameObject food = part(s, "Food", 60);
        food.AddComponent<BoxCollider>();
        // The billboard updates first, so the food's spin adds to the turn it sets.
        food.AddComponent<Billboard>();
        food.AddComponent<FoodController>();
        GameObject civilian = part(s, "Civilian", -60);
        civilian.AddComponent<BoxCollider>();
        // Sharing the zombie's controller gives the civilian the same clips.
        civilian.AddComponent<Animator>().runtimeAnimatorController = game.ZombiePrefab.GetComponent<Animator>().runtimeAnimatorController;
        civilian.AddComponent<CivilianController>();
        // One explosion template under Prefabs serves both the bomb and the rocket.
        GameObject explosion = child(prefabs, "Explosion");
        part(s, "RemoteBomb", 120).AddComponent<remotebomb>().explosion = explosion.transform;
        // At 180 degrees the rocket stands directly behind the player, 4 m out along -z.
        GameObject rocket = part(s, "Rocket", 180);
        rocket.AddComponent<Rigidbody>();
        rocket.AddComponent<BoxCollider>();
        rocket.AddComponent<rocket>().explosion = explosion;
        button(s, "Menu", () => game.GotoScreen("GameMenu"));
        return s;
    }

    /// <summary>
    /// A part of the camera view 4 m out at that bearing, facing away from the player.
    /// </summary>
    static GameObject part(GameObject parent, string name, float bearing)
    {
        GameObject o = child(parent, name);
        o.transform.rotation = Quaternion.Euler(0, bearing, 0);
        // The same rotation sets facing and position: at 60 degrees, (0, 0, 4) turns to about
        // (3.46, 0, 2.00), and the part's forward points away from the origin.
        o.transform.position = o.transform.rotation * new Vector3(0, 0, 4);
        return o;
    }

    static GameObject zombie()
    {
        // Placed under Prefabs, the zombie is only a template; NextWave copies it for each wave.
        GameObject z = child(prefabs, "Zombie");
        z.AddComponent<Rigidbody>();
        // The 2 m tall box spans 1 m above and below the zombie's origin, so a level shot meets a
        // zombie placed at camera height, as NextWave places them.
        z.AddComponent<BoxCollider>().size = new Vector3(0.8f, 2, 0.8f);
        RuntimeAnimatorController controller = new RuntimeAnimatorController();
        controller.animationClips = zombieClips.Select(spec => spec.Split(':')).Select(p => new AnimationClip {
            name = p[0], length = float.Parse(p[1]), averageSpeed = new Vector3(0, 0, float.Parse(p[2])),
            isLooping = p[0].Contains("Loop") || p[0].Contains("Chase") || p[0].Contains("Idle") }).ToArray();
        z.AddComponent<Animator>().runtimeAnimatorController = controller;
        z.AddComponent<ZombieController>();
        return z;
    }

    /// <summary>
    /// One panel a message, each with a CanvasGroup and a Text; panel buttons close the message
    /// with their label as the action.
    /// </summary>
    static void gameMessage()
    {
        GameObject root = new GameObject("GameMessage");
        GameMessageController c = root.AddComponent<GameMessageController>();
        // Behind the canvas, not in it: every child of the canvas counts as a message panel.
        GameObject blur = child(root, "Blur");
        blur.AddComponent<Image>();
        blur.AddComponent<BlurShader>();
        GameObject canvas = child(root, "Canvas");
        canvas.AddComponent<Canvas>();
        foreach (string spec in messages)
        {
            string[] parts = spec.Split('|');
            GameObject p = child(canvas, parts[0]);
            p.AddComponent<CanvasGroup>();
            text(p, "Text", parts[1]);
            // foreach gives each pass its own label, so each lambda passes its own button's label
            // to CloseGameMessage; OK and Cancel get their own handlers.
            foreach (string label in parts.Skip(2))
            {
                if (label == "OK") button(p, label, c.QuitMissionOKButtonPressed);
                else if (label == "Cancel") button(p, label, c.CloseGameMessage);
                else button(p, label, () => c.CloseGameMessage(label));
            }
            // Panels stay hidden until a message opens them.
            p.SetActive(false);
        }
        // Made without a CanvasGroup, so Show does not count it as a message; it starts hidden.
        c.CloseButton = button(canvas, "Close", c.CloseButtonPressed);
        c.CloseButton.SetActive(false);
    }

    static GameObject screen(string name, string title)
    {
        // The "Screen" suffix is what GameController strips for its keys, so "MainMenuScreen" is
        // found as "MainMenu".
        GameObject s = new GameObject(name + "Screen");
        s.AddComponent<RectTransform>();
        // The camera screen passes an empty title and gets no Title text.
        if (title != string.Empty) text(s, "Title", title);
        s.SetActive(false);
        return s;
    }

    static GameObject child(GameObject parent, string name)
    {
        GameObject o = new GameObject(name);
        // The child is parented without keeping its world position, so its local placement starts
        // at the parent's origin.
        o.transform.SetParent(parent.transform, false);
        return o;
    }

    static GameObject text(GameObject parent, string name, string value)
    {
        GameObject o = child(parent, name);
        o.AddComponent<Text>().text = value;
        return o;
    }

    static GameObject panel(GameObject parent, string name)
    {
        GameObject o = child(parent, name);
        o.AddComponent<RectTransform>();
        return o;
    }

    static GameObject button(GameObject parent, string label, UnityAction onClick)
    {
        // The button is named label plus "Button", e.g. "PlayButton", and its Label text is what
        // the click command matches.
        GameObject o = child(parent, label + "Button");
        o.AddComponent<Button>().onClick.AddListener(onClick);
        o.AddComponent<ButtonClick>();
        text(o, "Label", label);
        return o;
    }

    /// <summary>
    /// A list row: a button with two texts and a "Panel" child, kept under the inactive Prefabs.
    /// </summary>
    static GameObject row(string name, string first, string second)
    {
        GameObject r = child(prefabs, name);
        r.AddComponent<RectTransform>();
        r.AddComponent<Button>();
        r.AddComponent<ButtonClick>();
        GameObject p = child(r, "Panel");
        // Text0 sits under Panel and Text1 on the row itself; equipment() adds a RawImage to the
        // same Panel.
        text(p, "Text0", first);
        text(r, "Text1", second);
        return r;
    }
}
