/*
 * Plays the named one-shot particle effect at the transform's current position, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	public class PlayParticleFX : FsmStateAction
	{
		public string particleType;

		public Transform transform;

		public override void OnEnter()
		{
			OneShotParticleSystemManager.inst.PlayAt(particleType, transform.position, true);
			Finish();
		}
	}
}
