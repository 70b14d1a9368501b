using UnityEngine;

namespace Syvebex
{
	[RequireComponent(typeof(Animation))]
	public class SimpleAnimationControl : MonoBehaviour
	{
		/// <summary>
		/// The reference is saved with the object but kept out of the inspector. Reset and
		/// OnValidate fill it in.
		/// </summary>
		[SerializeField, HideInInspector]
		Animation anim;

		[Header("Changing the animation clip or", order=0)]
		[Header("the normalised flag in play mode", order=1)]
		[Header("is not currently supported.", order=2)]
		[Space(25, order=3)]
		public float timeOffset = 0.0f;
		AnimationState animState;
		float prevTimeOffset;

		public float speed = 1.0f;
		public bool normalisedTimeOffset = true;
		public bool normalisedSpeed = true;

		void Reset()
		{
			this.anim = this.GetComponent<Animation>();
		}

		void OnValidate()
		{
			if (this.anim == null)
				this.anim = this.GetComponent<Animation>();

			//  Exit early if not in play mode.
			if (!Application.isPlaying)
				return;

			//  Exit early if there's not animation clip set.
			if (this.anim.clip == null)
				return;

			//  Apply the changes when in play mode if there's an active state.
			if (animState != null)
				Apply();
		}

		void Start()
		{
			//  Cache the animation component if necessary.
			if (this.anim == null)
				this.anim = this.GetComponent<Animation>();

			//  Exit early if there's not animation clip set.
			if (this.anim.clip == null)
				return;

			//  Grab the animation state from the animation component.
			animState = this.anim[this.anim.clip.name];

			//  Clear the previous time offset.
			prevTimeOffset = 0.0f;

			//  Apply the values.
			Apply();
		}

		void Apply()
		{
			if (normalisedTimeOffset)
				animState.normalizedTime += timeOffset - prevTimeOffset;
			else
				animState.time += timeOffset - prevTimeOffset;
			
			// Switching either normalised flag in play mode mixes units with prevTimeOffset.
			if (normalisedSpeed)
				animState.normalizedSpeed = speed;
			else
				animState.speed = speed;

			//  Update the previous time offset.
			prevTimeOffset = timeOffset;
		}

	}
}
