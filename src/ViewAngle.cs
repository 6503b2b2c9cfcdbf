/*
 * Polls device orientation each frame and sets this object's camera field of view to one of two
 * inspector values whenever landscape starts or ends.
 */
using UnityEngine;

public class ViewAngle : MonoBehaviour {

    private Camera camera;

    /// <summary>
    /// Starts false, so the portrait value is first applied only after a landscape turn.
    /// </summary>
    private bool isLandscape = false;

    public float landscapeFieldOfView = 18.0f;

    public float portraitFieldOfView = 26.0f;

    void Start () {
        camera = GetComponent<Camera>();
    }

    void Update () {

        if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft ||
            Input.deviceOrientation == DeviceOrientation.LandscapeRight)
        {
            if (!isLandscape)
            {
                Debug.Log("Landscape");

                camera.fieldOfView = landscapeFieldOfView;

                isLandscape = true;
            }
        }
        else
        {
            // Any non-landscape orientation, including face up or unknown, counts as portrait.
            if (isLandscape)
            {
                Debug.Log("Portrait");

                camera.fieldOfView = portraitFieldOfView;

                isLandscape = false;
            }
        }
    }
}
