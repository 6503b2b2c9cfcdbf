using UnityEngine;

public class BarricadeController : MonoBehaviour
{
    /// <summary>
    /// How hard the barricade is to break. 
    /// </summary>
    public int Strength;

    public BarricadeDTO barricadeDTO;

    GameController game;

    void OnEnable()
    {
        game = GameController.Instance;
        Strength = game.barricadeStrength;
        barricadeDTO.strength = Strength;
    }

    /// <summary>
    /// This method is called when the barricade has been hit
    /// </summary>
    public void TakeHit()
    {
        // The hit value is added, so it has to be negative to wear the barricade down.
        barricadeDTO.strength += game.barricadeTakeHit;

        if (barricadeDTO.strength <= 0)
        {
            gameObject.SetActive(false);
            // Hidden once strength reaches zero, and clamped so the stored value never goes
            // negative.
            barricadeDTO.strength = 0;
        }
    }
}
