/*
 * Makes the player drop the object held by telekinesis as soon as it enters this trigger; other
 * colliders and interactive objects that are not held are ignored.
 */
using UnityEngine;

public class TKDropTrigger : MonoBehaviour 
{
    void OnTriggerEnter(Collider collider) {
        TKInterativeObject tkio = collider.GetComponent<TKInterativeObject>();
        if (tkio == null) {
            return;
        }

        if (tkio == GameController.Instance.PlayerController.TKObjectInteractive) {
            GameController.Instance.PlayerController.DropTKObject();
        }
    }
}
