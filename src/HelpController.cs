/*
 * Help screen; its button returns to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;


public class HelpController : MonoBehaviour {

    private GameController game;

    void OnEnable() {
        game = GameController.Instance;
    }

    public void HelpButtonPressed() {
        game.GotoScreen("MainMenu");
    }
}
