/*
 * Pressing C sets a flag, and after the camera next renders, OnPostRender copies its target
 * texture into RenderResult and writes it as a PNG to filenamePath under Application.dataPath,
 * overwriting any file there.
 */
using UnityEngine;
using System.IO;

public class CameraCapture : MonoBehaviour
{
    public Texture2D RenderResult;

    private bool doCapture;
    public string filenamePath = "/Resources/equipment/CQ16.png";

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.C))
        {
            doCapture = true;
        }
    }

    void OnPostRender()
    {
        if (doCapture)
        {
            Debug.Log("CameraCapture");
            doCapture = false;

            Camera cam = GetComponent<Camera>();
            RenderTexture target = cam.targetTexture;

            // A camera that draws to the screen has no targetTexture, so nothing is saved even
            // though the flag is already cleared.
            if (target != null)
            {
                RenderResult = new Texture2D(target.width, target.height, TextureFormat.ARGB32, true);
                Rect rec = new Rect(0, 0, target.width, target.height);
                RenderResult.ReadPixels(rec, 0, 0, true);
                byte[] bytes = RenderResult.EncodeToPNG();

                Debug.Log("path: " + Application.dataPath + filenamePath);

                File.WriteAllBytes(Application.dataPath + filenamePath, bytes);
            }
        }
    }
}
