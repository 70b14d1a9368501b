/*
 * On each tap-down from the EventReceiverInput on the same object, this either plays clipData
 * forward or backward on animationTarget, or queues it on the level controller's track, and flips
 * toggle so the next tap goes the other way. Instances with no animation target join a shared
 * static list while enabled. A tap is ignored unless every listed instance can toggle.
 * OnEventToggle is raised after each accepted toggle.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class EventSendAnimator : MonoBehaviour
{
	[Tooltip("Animation target, null uses the LevelController with animation tracks")]
	public Animation	animationTarget = null;
	public string		track;
	public AnimationClip	clipData;
	/// <summary>
	/// HIDE THIS VAR!
	/// </summary>
	[HideInInspector]
	public bool			toggle = false;
	[HideInInspector]
	public bool			hasBeenSwitched = false;

	public Action OnEventToggle;

	#region privates
	/// <summary>
	/// Holds only instances that were enabled with a null animationTarget, so one level-root
	/// animation in progress blocks taps on all of them.
	/// </summary>
	static private List<EventSendAnimator> sListeners = new List<EventSendAnimator>();

	void OnEnable()
	{
		if (animationTarget == null) {
			sListeners.Add (this);
		}
	}

	void OnDisable()
	{
		sListeners.Remove (this);
	}
	
	void Start()
	{
		GetComponent<EventReceiverInput>().OnEventReceiveTapDown += OnEventInput;
	}
	
	void OnEventInput() 
	{
		if ( ! CanListnersToggle) {
			return;
		}

		if (animationTarget == null) {
			if ( CanToggle ) {
				StartCoroutine( OnPlayLevelRootAnimation () );

				if ( this.OnEventToggle != null ) {
					this.OnEventToggle() ;
				}
			}

		} else {
			AnimationState state = animationTarget[clipData.name];

			// When toggle is true the clip plays forward from time 0 at speed 1. Otherwise it
			// plays backward from its end (normalized time 1) at speed -1.
			state.speed         = (toggle) ? 1.0f : -1.0f;
			state.normalizedTime = (toggle) ? 0.0f :  1.0f;

			animationTarget.Play( clipData.name );

			toggle = ! toggle;

			if ( this.OnEventToggle != null ) {
				this.OnEventToggle() ;
			}

		}
	}

	IEnumerator OnPlayLevelRootAnimation()
	{
		// hasBeenSwitched is set here, after the frame ends, and cleared only by the completion
		// callback of the queued clip.
		yield return new WaitForEndOfFrame();
		hasBeenSwitched = true;

		// The current toggle is passed as the reverse flag before being flipped, so successive
		// taps alternate direction.
		PlayLevelRootAnimation (toggle, null);

		toggle = ! toggle ;
	}

	public void PlayLevelRootAnimation(  bool reverse, Action onComplete )
	{
		GameController.Instance.LevelController.ANQueueClip ( track, clipData, true, reverse , LevelController.ANType.Sequence, 0.0f, delegate () {
			hasBeenSwitched = false;

			if (onComplete != null) 
            {
				onComplete ();
			}
		});

	}
	#endregion

    private bool CanListnersToggle {
		get
        {
			foreach(var ea in sListeners)
            {
				if(!ea.CanToggle)
                {
					return false;
				}
			}
			return true;
		}
	}

	public bool CanToggle
    {
		get
        {
			return !hasBeenSwitched && GameController.Instance.LevelController.CanPuzzleReset;
		}
	}
}
