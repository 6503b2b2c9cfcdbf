/*
 * Every Billboard shares one static rotation, computed in Update by whichever instance first
 * claims first, and each applies it with its own correct offset in degrees. That rotation blends
 * the instance's starting rotation toward a look rotation along the camera position vector, fully
 * on Y and halfway on X and Z.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    public Vector3 correct = Vector3.zero;

    private float lerpX = 0.5f;
    private float lerpY = 1f;
    private float lerpZ = 0.5f;
    private Quaternion orig;

    private static Quaternion rotation;
    private static Billboard first;

    void OnEnable()
    {
        orig = transform.rotation;
        rotation = transform.rotation;
        // Enabling any instance resets the shared rotation and lets the next Update pick a new
        // first.
        first = null;
    }

    private void Update()
    {

        if (first == null)
        {
            first = this;
        }

        if (this == first && Camera.current != null)
        {
            Quaternion start = new Quaternion();
            start.SetLookRotation(Camera.current.transform.position);

            Vector3 goalRot = start.eulerAngles;

            float resultX = Mathf.LerpAngle(orig.eulerAngles.x, goalRot.x, lerpX);
            float resultY = Mathf.LerpAngle(orig.eulerAngles.y, goalRot.y, lerpY);
            float resultZ = Mathf.LerpAngle(orig.eulerAngles.z, goalRot.z, lerpZ);

            rotation = Quaternion.Euler(new Vector3(resultX, resultY, resultZ));
        }

        transform.rotation = rotation * Quaternion.Euler(correct);
    }
}
