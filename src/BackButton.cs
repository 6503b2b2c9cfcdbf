using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BackButton : MonoBehaviour
{

    public Main main;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Returns to the menu; the two screens are always toggled together, as in Main.Start.
    /// </summary>
    public void SetActiveFlag()
    {
        main.menuScreen.SetActive(true);
        main.mapScreen.SetActive(false);
    }
}
