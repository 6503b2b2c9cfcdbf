/*
 * After detonate is called, waits waitdetonate seconds, spawns the explosion at this object's
 * pose, then destroys this object.
 */
using UnityEngine;
using System.Collections;

public class remotebomb : MonoBehaviour {

public Transform explosion;
public float waitdetonate = 0.8F;

public void detonate () {
		StartCoroutine(explode(waitdetonate));
	}

	IEnumerator explode (float waittime)
	{
		yield return new WaitForSeconds(waittime);
			Instantiate(explosion,transform.position,transform.rotation);
			Destroy(gameObject);
	
	}
}
