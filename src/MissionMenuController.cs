using UnityEngine;
using UnityEngine.UI;


public class MissionMenuController : MonoBehaviour {

    public GameObject MissionButtonPrefab;
    public GameObject MissionPanel;

    private GameController game;
    private float spaceBetween = 70f;


    void OnEnable() {
        game = GameController.Instance;
        if (game.Mm.IsMissionListLoaded()) {
            PopulateMenu();
        }
    }

    /// <summary>
    /// A list that arrives or is reloaded while the menu is open rebuilds the rows.
    /// </summary>
    void Update() {
        if (game.Mm.listUpdate) {
            game.Mm.listUpdate = false;
            PopulateMenu();
        }
    }

    public void PopulateMenu() {
        foreach (Transform child in MissionPanel.transform) {
            Destroy(child.gameObject);
        }

        float y = -70f;
        for (int i = 0; i < game.Mm.GetMissionCount(); i++) {
            MissionListItemDTO mission = game.Mm.GetMissionListItem(i);
            GameObject itemRow = Instantiate(MissionButtonPrefab, Vector3.zero, Quaternion.identity);
            itemRow.transform.SetParent(MissionPanel.transform, false);
            Text[] textArray = itemRow.GetComponentsInChildren<Text>();
            textArray[0].text = mission.Name;
            textArray[1].text = mission.State;

            // A locked mission is listed but cannot be chosen.
            Button button = itemRow.GetComponent<Button>();
            button.interactable = mission.State != "Locked";
            int index = i;
            button.onClick.AddListener(delegate { MissionButtonPressed(index); });

            game.UISetLocalY(itemRow, y);
            y -= spaceBetween;
        }
        RectTransform scrollerTransform = MissionPanel.GetComponent<RectTransform>();
        scrollerTransform.sizeDelta = new Vector2(0, -y);
    }

    /// <summary>
    /// A chosen mission starts with full health and energy; its data shows once it is loaded.
    /// </summary>
    public void MissionButtonPressed(int index) {
        game.Mm.SetMissionIndex(index);
        game.HealthPercent = 100;
        game.EnergyPercent = 100;
        game.GotoScreen("MissionData");
        game.Mm.LoadMission();
    }
}
