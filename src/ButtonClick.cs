/*
 * Registers a click listener on this object's Button that plays SoundName through GameController;
 * button fetches the component on each access.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonClick : MonoBehaviour
{

    public string SoundName = "Click1";

    GameController game;
    private Button button { get { return GetComponent<Button>(); } }

    // Use this for initialization
    void Start()
    {
        game = GameController.Instance;

        button.onClick.AddListener(new UnityEngine.Events.UnityAction(this.playSound));
    }

    private void playSound()
    {
        game.PlaySound(SoundName);
    }

}
