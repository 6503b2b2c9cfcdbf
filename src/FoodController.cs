/*
 * Plays a reaction once the object is hit. Hit sets a flag that Update checks every frame. With an
 * Animator it plays "opened_closed", otherwise it spins the object about Y.
 */
using UnityEngine;

public class FoodController : MonoBehaviour, IHitReceiver
{
    public Animator anim;
    private bool isHit;

    private float speed;
    private float accelerate = 0.5f;

    private void Start()
    {
        speed = 0;
    }

    private void Update()
    {
        if(isHit)
        {
            if(anim != null)
            {
                anim.Play("opened_closed");
            }
            else
            {
                gameObject.transform.Rotate(new Vector3(0f, speed, 0f));
                // Each frame adds 0.5 to the spin step, so the eleventh frame after Hit turns the
                // object by 5 degrees.
                speed += accelerate;
            }            
        }
    }

    public void Hit()
    {
        isHit = true;
        // Resetting speed restarts the spin from rest when Hit is called again.
        speed = 0;
    }
}
