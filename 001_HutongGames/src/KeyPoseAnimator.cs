/*
 * Tweens this object's local position and rotation to a stored pose through LeanTween, one
 * animation at a time. AnimateToPose raises a running-animation counter. The position tween's
 * completion callback or Stop lowers it again. When the counter returns to zero, rigidbodies made
 * kinematic at the start are restored. OnAnimationComplete receives the pose index only when the
 * tween finishes, not after Stop.
 */
using UnityEngine;
using System;

using System.Collections.Generic;



public class KeyPoseAnimator : MonoBehaviour
{
	[Serializable]
    public class Pose
	{
    	public Vector3		position = Vector3.zero;
    	public Quaternion	rotation = Quaternion.identity;
    	public float		time = 1.0f;
    	public LeanTweenType 	easeType = LeanTweenType.easeInOutSine;
    	public AnimationCurve	easeCurve = new AnimationCurve();
	}

	private int _numConcurrentAnims;
	
    private int _keyPoseIndexCurrent;

	private int	_tweenIndexPosition;
	private int	_tweenIndexRotation;
	
	//Kinematic rigidbodies while animating so they don't collide and clip.
	[HideInInspector]
	public bool setRigidbodiesAsKinematicOnAnimate = false;
	private ToggleRigidbodiesKinematic toggleRigidbodiesKinematic;

    [HideInInspector]
    public List<Pose> poses = new List<Pose>();	

    public Action<int>   OnAnimationComplete;

    void Start()
    {
		if (setRigidbodiesAsKinematicOnAnimate)
        {
			toggleRigidbodiesKinematic = GetComponent<ToggleRigidbodiesKinematic>();
		}

	}

	/// <summary>
	/// Returns false and changes nothing for an out-of-range index, for an inactive object, or
	/// while another animation runs. For example, with 3 poses, index 3 or -1 is rejected.
	/// </summary>
	public bool AnimateToPose(int index)
    {
        if (index < 0 || index >= poses.Count)
        {
            Debug.LogWarning("KeyPoseAnimator index '" + index + "' out of bounds!");
            return false;
        }

		if (!gameObject.activeInHierarchy) {
			Debug.LogWarning ("KeyPoseAnimator cannot run on inactive object.");
			return false;
		}

		if (_numConcurrentAnims > 0)
		{
			Debug.LogWarning("KeyPoseAnimator only supports 1 animation at a time.");
			return false;
		}

        Pose pose = poses[index];

        _keyPoseIndexCurrent = index;

		// Looks the component up again, covering the case where the flag was set after Start ran.
		if (setRigidbodiesAsKinematicOnAnimate && toggleRigidbodiesKinematic == null) {
            toggleRigidbodiesKinematic = GetComponent<ToggleRigidbodiesKinematic>();
		}

		// _AnimationFinished restores the bodies when the count drops back to zero.
		if(_numConcurrentAnims == 0 && toggleRigidbodiesKinematic != null && setRigidbodiesAsKinematicOnAnimate)
		{
			toggleRigidbodiesKinematic.SetKinematic(true);
		}

		_numConcurrentAnims++;
			
		// Only the position tween carries the completion callback and the index. The rotation
		// tween uses the same duration.
		if(pose.easeType == LeanTweenType.animationCurve)
        {
			LTDescr descrPosition = LeanTween.moveLocal(gameObject, pose.position, pose.time).setEase(pose.easeCurve).setOnComplete(_OnAnimationComplete).setOnCompleteParam(index);
			LTDescr descrRotation = LeanTween.rotateLocal(gameObject, pose.rotation.eulerAngles, pose.time).setEase(pose.easeCurve);

			// The ids are kept so that Stop cancels exactly these two tweens.
			_tweenIndexPosition = descrPosition.id;
			_tweenIndexRotation = descrRotation.id;
        }
        else
        {
			LTDescr descrPosition = LeanTween.moveLocal(gameObject, pose.position, pose.time).setEase(pose.easeType).setOnComplete(_OnAnimationComplete).setOnCompleteParam(index);
			LTDescr descrRotation = LeanTween.rotateLocal(gameObject, pose.rotation.eulerAngles, pose.time).setEase(pose.easeType);

			//Store tween indices
			_tweenIndexPosition = descrPosition.id;
			_tweenIndexRotation = descrRotation.id;
        }

		return true;
    }

	/// <summary>
	/// Calls _AnimationFinished itself so the counter drops and rigidbodies are restored even
	/// though the tweens were cut short. OnAnimationComplete is not raised here.
	/// </summary>
	public void Stop()
    {
		//Cancel any currently running tweens.
		if (_numConcurrentAnims > 0) {
			LeanTween.cancel (gameObject, _tweenIndexPosition);
			LeanTween.cancel (gameObject, _tweenIndexRotation);
			
			_AnimationFinished ();
		}
	}

	/// <summary>
	/// The index arrives boxed through setOnCompleteParam and is unboxed back to int.
	/// </summary>
	private void _OnAnimationComplete(object index)
    {
		_AnimationFinished ();

		if (OnAnimationComplete != null) {
			OnAnimationComplete((int)index);
		}
	}

	void _AnimationFinished()
    {
		_numConcurrentAnims--;
		
		if (_numConcurrentAnims == 0 && toggleRigidbodiesKinematic != null)
        {
			toggleRigidbodiesKinematic.SetKinematic (false);
		}
	}
	
    public int KeyPoseIndex
    {
        get
        {
            return _keyPoseIndexCurrent;
        }
    }
}
