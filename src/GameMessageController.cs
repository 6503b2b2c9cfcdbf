/*
 * Shows and hides message panels that are named children of a single Canvas. OpenGameMessage plays
 * sounds, fills in the text of some panels, fades the panel in, schedules the close button and an
 * optional timeout, and keeps one close listener. CloseGameMessage cancels pending invokes and
 * hides every active panel, fading those that have a CanvasGroup. When a panel is hidden,
 * invokeCloseEvent calls the stored listener once with the action string and clears it.
 * OpenGameMessageDelayed runs the same open after a wait in a coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using System.Collections;
using System.Collections.Generic;

public class GameMessageController : MonoBehaviour {

    public GameObject CloseButton;

    private GameController game;
    /// <summary>
    /// Holds one listener at a time; opening with a non-null listener replaces it, and opening with
    /// null keeps the earlier one.
    /// </summary>
    private UnityAction<string> currentCloseListener;


    void Start() {
        game = GameController.Instance;
    }

    /// <summary>
    /// s carries each message's strings: LostHealth reads s[0], and Objective reads s[0] and s[1].
    /// </summary>
    public void OpenGameMessageDelayed(string name, bool withButtons, UnityAction<string> closeListener, float timeout, float delay, string[] s) {
        StartCoroutine(Coroutine(name, withButtons, closeListener, timeout, delay, s));
    }

    IEnumerator Coroutine(string name, bool withButtons, UnityAction<string> closeListener, float timeout, float delay, string[] s) {
        yield return new WaitForSeconds(delay);
        OpenGameMessage(name, withButtons, closeListener, timeout, s);
    }

    public void OpenGameMessage(string name, bool withButtons, UnityAction<string> closeListener, float timeout, string[] s) {
        Debug.Log("OpenGameMessage " + name);
        game.PlaySound("Pop1");
        Canvas canvas = GetComponentInChildren<Canvas>();
        // Transform.Find with a plain name looks only at the Canvas's direct children.
        Transform panelTransform = canvas.transform.Find(name);
        GameObject panel = panelTransform != null ? panelTransform.gameObject : null;
        if (panel != null) {
            switch (name) {
                case "MissionCompleted":
                    game.AudioPlayer.StopMusic(0f, false);
                    game.PlaySound("ZombieTech");
                    missionCompleted(panel);
                    break;
                case "LostHealth":
                    game.PlaySound("Pop1");
                    lostHealth(panel, s[0]);
                    break;
                case "Objective":
                    game.PlaySound("Pop1");
                    objective(panel, s[0], s[1]);
                    break;
                case "FailedToDefend":
                case "CivilianDied":
                case "OutOfEnergy":
                case "OutOfHealth":
                case "ObjectiveTimeUp":
                case "MissionTimeUp":
                    game.PlaySound("Gong1");
                    break;
                case "ZombiesPrepare":
                    game.PlaySound("Queue");
                    break;
                case "AskRepairHouse":
                    insertRepairCost(panel, game.BarricadeRepairCost);
                    break;
                case "AskExtraRepair":
                    insertExtraRepairCost(panel, game.BarricadeRepairCost);
                    break;
                default:
                    game.PlaySound("Pop1");
                    break;
            }

            // fadeIn activates the panel and needs a CanvasGroup on it.
            StartCoroutine(fadeIn(panel, 0.3f));

            if (!withButtons) {
                // Messages without their own buttons get the close button 0.5 seconds later.
                Invoke("delayCloseButton", 0.5f);
            }
            if (closeListener != null) {
                currentCloseListener = closeListener;
            }

            // Timeout
            if (timeout > 0) Invoke("CloseGameMessage", timeout);
        } else {
            Debug.Log("GameMessage not found: " + name);
        }


    }

    private void delayCloseButton() {
        CloseButton.SetActive(true);
    }

    private void missionCompleted(GameObject panel) {
        Text text = panel.GetComponentInChildren<Text>();
        MissionStats stats = game.Mm.MissionStats;

        // The stats object is appended through its string conversion.
        text.text = game.Mm.GetCurrentMission().Name + " completed!\nCongratulations - you are a Zuvivor.\n\n" + stats;
    }

    private void lostHealth(GameObject panel, string percentagePoints) {
        Text text = panel.GetComponentInChildren<Text>();
        text.text = "You lost " + percentagePoints + "pp health fighting the Zombies";
    }

    private void insertRepairCost(GameObject panel, int cost) {
        Text text = panel.GetComponentInChildren<Text>();
        text.text = "Repair barricades around your Safe House before fighting the Zombies?\n Cost: " + cost + " zcash";
    }

    private void insertExtraRepairCost(GameObject panel, int cost) {
        Text text = panel.GetComponentInChildren<Text>();
        text.text = "Do you want to buy an extra repair of your safe house?\n Cost: " + cost + " zcash";
    }

    private void objective(GameObject panel, string prevName, string description) {
        Text text = panel.GetComponentInChildren<Text>();
        // An empty prevName means no objective has been completed yet.
        if (prevName == string.Empty) {
            text.text = "Your first objective is: " + description;
        } else {
            text.text = "Objective " + prevName + " completed\nYour next objective is: " + description;
        }
    }

    public void CloseButtonPressed() {
        CloseGameMessage();
    }

    public void QuitMissionOKButtonPressed() {
        CloseGameMessage();
        game.GotoScreen("MainMenu");
    }

    public void CloseGameMessage() {
        CloseGameMessage(string.Empty);
    }

    /// <summary>
    /// The action string is passed on to the close listener; for example, the login panel passes
    /// the chosen login method.
    /// </summary>
    public void CloseGameMessage(string action) {
        // A pending close button or timeout belongs to the messages closed here.
        CancelInvoke();
        game.PlaySound("Pop3");
        Canvas canvas = GetComponentInChildren<Canvas>();
        // Every active panel is closed, not just the one opened last.
        for (int i = 0; i < canvas.transform.childCount; i++) {
            GameObject panel = canvas.transform.GetChild(i).gameObject;
            if (panel.activeSelf) {
                if (panel.GetComponent<CanvasGroup>() != null) {
                    // The listener fires when the fade ends. If several panels close, only the
                    // first to finish calls it, because invokeCloseEvent clears it.
                    StartCoroutine(fadeOut(panel, 0.3f, action));
                } else {
                    panel.SetActive(false);
                    invokeCloseEvent(action);
                }
            }
        }
    }

    /// <summary>
    /// Any active child of the Canvas counts as an open message.
    /// </summary>
    public bool IsMessageActive() {
        Canvas canvas = GetComponentInChildren<Canvas>();
        for (int i = 0; i < canvas.transform.childCount; i++) {
            GameObject panel = canvas.transform.GetChild(i).gameObject;
            if (panel.activeSelf) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Alpha rises by deltaTime/seconds each frame. At 60 fps with 0.3 seconds, that is about 0.056
    /// a frame, so about 18 frames.
    /// </summary>
    IEnumerator fadeIn(GameObject panel, float seconds) {
        panel.SetActive(true);
        CanvasGroup group = panel.GetComponent<CanvasGroup>();
        group.alpha = 0;

        while (group.alpha < 1) {
            group.alpha += Time.deltaTime / seconds;
            yield return null;
        }
    }

    IEnumerator fadeOut(GameObject panel, float seconds, string action) {
        CanvasGroup group = panel.GetComponent<CanvasGroup>();
        // A panel that is not yet fully visible jumps to full opacity for one frame before fading
        // out.
        if (group.alpha < 1) {
            group.alpha = 1;
            yield return null;
        }

        while (group.alpha > 0) {
            group.alpha -= Time.deltaTime / seconds;
            yield return null;
        }
        panel.SetActive(false);
        invokeCloseEvent(action);
    }

    /// <summary>
    /// The listener is cleared before it is called, so it can open a new message with a new
    /// listener without that one being erased.
    /// </summary>
    private void invokeCloseEvent(string action) {
        if (currentCloseListener != null) {
            UnityAction<string> copyCurrentCloseListener = currentCloseListener;
            currentCloseListener = null;
            Debug.Log("invokeCloseEvent");
            copyCurrentCloseListener(action);
        }
    }
}

/// <summary>
/// UnityEvent with the same string action argument as the close listeners.
/// </summary>
public class CloseEvent : UnityEvent<string> {
}
