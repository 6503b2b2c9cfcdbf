/*
 * Pushes the rigidbody along its local forward axis every frame, and removes the rocket on any
 * collision or after waitTime seconds; only a collision spawns an explosion.
 */
using UnityEngine;

public class rocket : MonoBehaviour {

public GameObject explosion;
public float speed = 100.0F;
public float waitTime = 5.0F;

void Start (){
		Destroy (gameObject,waitTime);
	
	}

	// Update is called once per frame
	void Update () {
		GetComponent<Rigidbody>().AddRelativeForce(0,0,speed);
	}

	void OnCollisionEnter (){
		Instantiate(explosion,transform.position,Quaternion.identity);
		Destroy (gameObject);
	}
}
