using UnityEngine;

public class CivilianController : MonoBehaviour, IHitReceiver
{
    Animator anim;


	// Use this for initialization
	void Start () 
    {
        anim = GetComponent<Animator>();
	}

	// Update is called once per frame
	void Update () 
    {
	}

    public void Hit()
    {
        // The Animator must contain a state with exactly this name.
        anim.Play("Zombie_Death_Back_Mid_1");
    }

}
