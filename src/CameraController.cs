using UnityEngine;

using System.Collections.Generic;


/// <summary>
/// The camera view: a tap shoots at the middle of the view, a drag turns the camera.
/// </summary>
public class CameraController : MonoBehaviour {

    public Camera ViewCamera;
    public GameObject RedCover;
    /// <summary>
    /// Degrees turned per pixel of sideways drag.
    /// </summary>
    public float DragSpeed = 0.2f;

    private GameController game;
    private bool isDragged;
    private Vector3 lastPointer;
    private HashSet<ZombieController> attackers = new HashSet<ZombieController>();
    private HashSet<ZombieController> killed = new HashSet<ZombieController>();


    void OnEnable() {
        game = GameController.Instance;
    }

    void Update() {
        // Zombies removed after a wave or a mission no longer attack.
        if (attackers.RemoveWhere(zombie => zombie == null) > 0) {
            RedCover.SetActive(attackers.Count > 0);
        }
    }

    public void ClickButtonDown() {
        isDragged = false;
        lastPointer = Input.mousePosition;
    }

    public void ClickButtonUp() {
        if (!isDragged) {
            shoot();
        }
    }

    public void Drag() {
        isDragged = true;
        Vector3 pointer = Input.mousePosition;
        ViewCamera.transform.Rotate(new Vector3(0, (pointer.x - lastPointer.x) * DragSpeed, 0));
        lastPointer = pointer;
    }

    /// <summary>
    /// A zombie counts as killed once; a dead one is not hit again.
    /// </summary>
    private void shoot() {
        game.Mm.ShotFired();
        RaycastHit hit;
        if (Physics.Raycast(ViewCamera.transform.position, ViewCamera.transform.forward, out hit)) {
            IHitReceiver receiver = hit.collider.GetComponent<IHitReceiver>();
            ZombieController zombie = receiver as ZombieController;
            if (zombie != null) {
                if (!killed.Add(zombie)) {
                    return;
                }
                game.Mm.ZombieKilled();
            }
            if (receiver != null) {
                receiver.Hit();
            }
        }
    }

    /// <summary>
    /// The red cover stays on while at least one zombie attacks.
    /// </summary>
    public void RedCoverOn(bool on, ZombieController zombie) {
        if (on) {
            attackers.Add(zombie);
        } else {
            attackers.Remove(zombie);
        }
        RedCover.SetActive(attackers.Count > 0);
    }
}
