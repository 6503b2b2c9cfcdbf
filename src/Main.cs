using UnityEngine;
using UnityEngine.UI;

public class Main : MonoBehaviour
{
    public GameObject menuScreen;
    public GameObject mapScreen;

    /// <summary>
    /// The app opens on the menu, with the map screen hidden.
    /// </summary>
    void Start()
    {
        menuScreen.SetActive(true);
        mapScreen.SetActive(false);
    }

// Update is called once per frame
void Update()
    {
        
    }
}
