/*
 * Slides this object toward gameObjectMoveTo with iTween when a telekinesis-interactive object of
 * the desired shape is in its trigger, and back to originalPosition when one leaves. With
 * suppression on, the object the player is holding does not count until it is released. animatedIn
 * makes each tween start only when the state changes, and iTween.Stop cancels any tween still
 * running.
 */
using UnityEngine;

public class TKAnimateOnRelease : MonoBehaviour 
{
    public GameObject originalPosition;
    public GameObject gameObjectMoveTo;

    public TKInterativeObject.ShapeType desiredType;

    /// <summary>
    /// Seconds each move takes.
    /// </summary>
    public float movementTime = 0.5f;
    public bool suppressWhenObjectTKd = true;

    bool animatedIn;

    // Use this for initialization
    void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	   
	}

    void AnimateForward() {
        if (animatedIn)
            return;

        iTween.Stop(gameObject);
        iTween.MoveTo(gameObject, gameObjectMoveTo.transform.position, movementTime);
        animatedIn = true;
    }

    void AnimateReverse() {
        if (!animatedIn)
            return;

        iTween.Stop(gameObject);
        iTween.MoveTo(gameObject, originalPosition.transform.position, movementTime);
        animatedIn = false;
    }

    void OnTriggerEnter(Collider other) {
        if (!IsColliderDetectable(other))
            return;

        if(suppressWhenObjectTKd) {
            if (!IsColliderGrabbedWithTK(other))
                AnimateForward();
        } else {
            AnimateForward();
        }
    }

    void OnTriggerStay(Collider other) {
        if (!IsColliderDetectable(other))
            return;

        // This runs every physics step, so grabbing the object inside sends this back and
        // releasing it sends it forward again.
        if (suppressWhenObjectTKd) {
            if (IsColliderGrabbedWithTK(other)) {
                AnimateReverse();
            }
            if (!IsColliderGrabbedWithTK(other)) {
                AnimateForward();
            }
        } else {
            AnimateForward();
        }
    }

    void OnTriggerExit(Collider other) {
        if (!IsColliderDetectable(other))
            return;

        AnimateReverse();
    }

    /// <summary>
    /// This finds the component on every call, with no caching.
    /// </summary>
    bool IsColliderDetectable(Collider collider) {
        TKInterativeObject tko = collider.GetComponent<TKInterativeObject>();
        if (tko == null) {
            return false;
        }

        if (desiredType != TKInterativeObject.ShapeType.Any && tko.type != desiredType) {
            return false;
        }

        return true;
    }

    bool IsColliderGrabbedWithTK(Collider collider) {
        if (!GameController.Instance.PlayerController.IsGrabbingTKObject)
            return false;

        return collider.gameObject == GameController.Instance.PlayerController.TKObject;
    }
}
