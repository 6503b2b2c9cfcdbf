/*
 * Swaps the shader of this object's Image material for one found by name.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlurShader : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        gameObject.GetComponent<Image>().material.shader = Shader.Find("Hidden/NewImageEffectShader");
    }
}
