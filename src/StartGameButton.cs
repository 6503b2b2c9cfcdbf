using UnityEngine;
using UnityEngine.UI;

public class StartGameButton : MonoBehaviour {
    public Main main;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Swaps the menu for the map; both screens must be assigned on main.
    /// </summary>
    public void SetActiveFlag()
    {
        main.menuScreen.SetActive(false);
        main.mapScreen.SetActive(true);
    }
}
