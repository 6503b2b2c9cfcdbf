/*
 * Forwards pointer down, pointer up and drag events on this element to the CameraController on
 * root, looking that component up on every event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraButtonController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{

    public GameObject root;

    public void OnPointerDown(PointerEventData eventData)
    {
        root.GetComponent<CameraController>().ClickButtonDown();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        root.GetComponent<CameraController>().ClickButtonUp();
    }

    public void OnDrag(PointerEventData eventData)
    {
        root.GetComponent<CameraController>().Drag();
    }
}
