/*
 * PlayMaker action that sets the enabled flag of the MonoBehaviour held in the behaviour variable
 * to enable, then finishes in the same frame.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.GameObject)] 
	[Tooltip("Finds a Game Object by Name and/or Tag and gets the component.")]
	public class SetComponentEnabled : FsmStateAction
	{
		public FsmObject behaviour;
		public bool enable;

		public override void Reset() {
			behaviour = null;
		}

		public override void OnEnter() {
			(behaviour.Value as MonoBehaviour).enabled = enable;
			Finish();
		}
	}
}
