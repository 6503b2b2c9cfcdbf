/*
 * Runs the in-mission menu, whose buttons open other screens through GameController.GotoScreen,
 * toggle cheat mode and grant free coins. Cheat mode lives on the shared GameController, and
 * updateCheatButton shows it on CheckImage when the menu starts and after each toggle. Escape and
 * the X button return to the Map only in map mode; otherwise they just write a log entry.
 */
using UnityEngine;
using UnityEngine.UI;


public class GameMenuController : MonoBehaviour {

    public GameObject CheckImage;

    private GameController game;


    void Start() {
        Debug.Log("GameMenuController.Start()");
        game = GameController.Instance;
        updateCheatButton();
    }

    public void EquipmentButtonPressed() {
        game.GotoScreen("Equipment");
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {

            if (game.isMapMode) {
                game.GotoScreen("Map");
            } else {
                Debug.Log("Quit Game Menu with phone back button when not in map mode. Where to go from here?");
            }
        }
    }

    public void CamViewButtonPressed() {
        // The camera mode is set before switching, so the Camera screen opens in practice mode.
        game.CurrentCameraMode = GameController.CameraModes.Practice;
        game.GotoScreen("Camera");
    }

    public void MissionObjectivesButtonPressed() {
        game.GotoScreen("MissionData");
    }

    public void SettingButtonPressed() {
        game.GotoScreen("Settings");
    }

    public void QuitMissionButtonPressed() {
        // Quitting only opens the QuitMission message; its OK button in GameMessageController
        // returns to the main menu.
        game.GameMessage("QuitMission", true);
    }

    public void CheatButtonPressed() {
        game.isCheatMode = !game.isCheatMode;
        updateCheatButton();
    }

    /// <summary>
    /// CheckImage is optional; without it the toggle still changes cheat mode.
    /// </summary>
    private void updateCheatButton() {
        if (CheckImage != null) {
            CheckImage.SetActive(game.isCheatMode);
        }
    }

    public void FreeCoinsButtonPressed() {
        // Adds 100 to the local coin count only.
        GameController.Instance.GameCoins += 100;
    }

    public void XButtonPressed() {
        if(game.isMapMode) {
            game.GotoScreen("Map");
        } else {
            Debug.Log("How to continue next wave of game after leaving GameMenu?");
        }
    }




}
