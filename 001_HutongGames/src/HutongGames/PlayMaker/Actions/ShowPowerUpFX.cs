/*
 * Plays the named animation on the blackout quad and a one-shot particle effect at the world
 * origin, then finishes immediately.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	public class ShowPowerUpFX : FsmStateAction
	{
		public string animationName;

		public override void OnEnter()
		{
			GameController.Instance.BlackoutQuad.Play(animationName);
			OneShotParticleSystemManager.inst.Play("FX_TK_PowerUnlock", Vector3.zero, Quaternion.identity, Vector3.one);
			Finish();
		}
	}
}
