/*
 * Watches its trigger volume for TKInterativeObjects of desiredType and reports them only while
 * the player is grabbing a TK object. Matching colliders are listed on enter and dropped on exit.
 * Firing begins when a match is present and grabbing is true, sends stay notifications while both
 * hold, and stops when grabbing ends or the last match leaves. Each notification goes to the C#
 * delegate and, when set, as a named event to the PlayMaker FSM. Delegates receive the first
 * listed collider, not the one Unity reported.
 */
using UnityEngine;
using System.Collections.Generic;

public class Detector : MonoBehaviour
{
    public TKInterativeObject.ShapeType desiredType;

    public delegate void DetectorEvent(Collider other);

    public DetectorEvent OnDetectorEnter;
    public DetectorEvent OnDetectorExit;
    public DetectorEvent OnDetectorStay;

    public PlayMakerFSM eventReceiver;
    public string eventNameOnEnter;
    public string eventNameOnStay;
    public string eventNameOnExit;

    /// <summary>
    /// Mirrors triggerers.Count; only matching colliders change it.
    /// </summary>
    private int triggerersQty;
    private bool gotTriggerers, firing;
    private List<Collider> triggerers = new List<Collider>();
	private readonly HashSet<Collider> colliders = new HashSet<Collider>();
	public IEnumerable<Collider> currentTriggers {get { return colliders; }}

    public void Start()
    {
        triggerersQty = 0;
        firing = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        TKInterativeObject tKInterativeObject = other.GetComponent<TKInterativeObject>();
        if (tKInterativeObject == null) return;

        if (tKInterativeObject.type != desiredType) return;

        triggerers.Add(other);

        // Firing starts at once only for the first match; later matches join the list without a
        // new enter notification.
        if (++triggerersQty == 1 && GameController.Instance.PlayerController.IsGrabbingTKObject)
        {
            BeginFiring();
        }
    }

    /// <summary>
    /// Unity calls this for every collider in the trigger, matching or not, so while firing, one
    /// stay notification goes out per staying collider per physics step.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (firing)
        {
            if (GameController.Instance.PlayerController.IsGrabbingTKObject)
            {
                if (OnDetectorStay != null)
                {
                    OnDetectorStay(triggerers[0]);
                }
                if (eventReceiver != null && eventNameOnStay != null)
                {
                    eventReceiver.SendEvent(eventNameOnStay);
                }
                return;
            }
            else
            {
                StopFiring();
            }
        }
        else if (triggerersQty > 0 && GameController.Instance.PlayerController.IsGrabbingTKObject)
        {
            BeginFiring();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Colliders that did not match on enter are ignored here as well.
        if (!triggerers.Contains(other)) return;

        // StopFiring runs before Remove so that triggerers[0] still exists.
        if (triggerersQty == 1 && firing)
        {
            StopFiring();
        }

        triggerers.Remove(other);
        triggerersQty--;
    }

    private void BeginFiring()
    {
        firing = true;

        if (OnDetectorEnter != null)
        {
            OnDetectorEnter(triggerers[0]);
        }

        if (eventReceiver != null && eventNameOnEnter != null)
        {
            eventReceiver.SendEvent(eventNameOnEnter);
        }
    }

    private void StopFiring()
    {
        firing = false;

        if (OnDetectorExit != null)
        {
            OnDetectorExit(triggerers[0]);
        }

        if (eventReceiver != null && eventNameOnExit != null)
        {
            eventReceiver.SendEvent(eventNameOnExit);
        }
    }
}
