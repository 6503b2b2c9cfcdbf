/*
 * Eases this object's rotation around Y toward the device's magnetic compass heading, ignoring
 * heading changes of MinimumChange degrees or less.
 */
using UnityEngine;

public class CompasRotate : MonoBehaviour
{

    private float lastHeading;
    public float DelayMultiplier = 5.0f;
    public float MinimumChange = 15.0f;

    private bool isEnabled = true;

    // Use this for initialization
	void Start () 
    {
        Input.compass.enabled = true;
	}

    public void SetEnabled(bool value)
    {
        Debug.Log("CompasRotate.SetEnabled() " + value);

        this.isEnabled = value;

        // Disabling snaps the rotation back to identity, and Update then leaves it there.
        if (!this.isEnabled)
        {
            transform.rotation = Quaternion.identity;
        }
    }

	// Update is called once per frame
	void Update () 
    {
        if(isEnabled)
        {
            // Gives the shortest angular distance, 0 to 180, between the two headings; for
            // example, 350 and 10 give 180 - |340 - 180| = 20.
            float offset = 180 - Mathf.Abs(Mathf.Abs(Input.compass.magneticHeading - lastHeading) - 180);

            if (offset > MinimumChange || offset < -MinimumChange)
            {
                lastHeading = Input.compass.magneticHeading;
            }

            Quaternion target = Quaternion.Euler(0, lastHeading, 0);
            // A factor of deltaTime times DelayMultiplier moves part of the way each frame, so the
            // turn eases in.
            transform.rotation = Quaternion.Slerp(transform.rotation, target, Time.deltaTime * DelayMultiplier);
        }
    }
}
