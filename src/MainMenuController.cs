/*
 * Main menu. Each time it is shown, it shows the debug and logout buttons only in cheat mode, sets
 * the Menu state, stops the music over two seconds and cancels any mission still playing. Buttons
 * open other screens through GotoScreen, and Help first flips cheat mode when
 * PlayerService.triggerCheatMode returns true.
 */
using UnityEngine;
using UnityEngine.UI;



public class MainMenuController : MonoBehaviour {

    public GameObject DebugButton;
    public GameObject LogoutButton;

    private GameController game;


    void OnEnable() {
        game = GameController.Instance;
        // Both buttons are optional; a missing one is skipped.
        if (DebugButton != null) {
            DebugButton.SetActive(game.isCheatMode);
        }

        if (LogoutButton != null) {
            LogoutButton.SetActive(game.isCheatMode);
        }

        game.SetState(GameController.States.Menu);
        game.AudioPlayer.StopMusic(2f, false);

        // Returning here from a running mission ends that mission.
        if (game.Mm.IsMissionPlaying()) {
            game.Mm.CancelMission();
        }
    }

    void Update() {

        if (Input.GetKeyDown(KeyCode.Escape)) {
        }

    }

    public void PlayGameButtonPressed() {
        game.GotoScreen("MissionMenu");
    }

    public void HelpButtonPressed() {
        // Cheat mode flips only when PlayerService reports the trigger; the Help screen opens
        // either way.
        if (PlayerService.triggerCheatMode()) {
            game.isCheatMode = !game.isCheatMode;
        }

        game.GotoScreen("Help");
    }

    public void LeaderboardsButtonPressed() {

    }

    public void SettingsButtonPressed() {
        game.GotoScreen("Settings");
    }

    public void GetCoinsButtonPressed() {
        game.GotoScreen("GetCoins");
    }

    public void ExitGameButtonPressed() {
        game.QuitGame();
    }

    public void LogoutButtonPressed() {
        FacebookService.logOut();
    }

    public void DebugButtonPressed() {
        game.GotoScreen("Debug");
    }
}
