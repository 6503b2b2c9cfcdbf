using UnityEngine;
using UnityEngine.UI;


public class MissionDataController : MonoBehaviour, IMissionLoaded {

    public GameObject NameText;
    public GameObject DescriptionText;
    public GameObject ObjectivesText;

    private GameController game;


    /// <summary>
    /// Opened from the game menu, it shows the running mission at once; otherwise it waits for
    /// MissionLoaded.
    /// </summary>
    void OnEnable() {
        game = GameController.Instance;
        if (game.Mm.IsMissionPlaying()) {
            MissionLoaded();
        }
    }

    public void MissionLoaded() {
        MissionDTO mission = game.Mm.GetCurrentMission();
        NameText.GetComponent<Text>().text = mission.Name;
        DescriptionText.GetComponent<Text>().text = mission.Description;
        string objectives = string.Empty;
        foreach (ObjectiveDTO objective in game.Mm.GetMissionObjectives()) {
            objectives += objective.Description + "\n";
        }
        ObjectivesText.GetComponent<Text>().text = objectives;
    }

    public void ContinueButtonPressed() {
        if (game.Mm.IsMissionPlaying()) {
            game.GotoPreviousScreen();
        } else {
            game.GotoScreen("Equipment");
        }
    }
}
