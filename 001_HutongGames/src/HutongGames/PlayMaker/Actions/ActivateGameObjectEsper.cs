/*
 * PlayMaker action that sets the active state of the owner-default target, optionally on its whole
 * hierarchy, once on entry or every frame. It remembers the last object it touched so that OnExit
 * can apply the opposite state when resetOnExit is on.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.GameObject)]
	[Tooltip("Activates/deactivates a Game Object. Use this to hide/show areas, or enable/disable many Behaviours at once.")]
	public class ActivateGameObjectEsper : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject to activate/deactivate.")]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		[Tooltip("Check to activate, uncheck to deactivate Game Object.")]
		public FsmBool activate;

		[Tooltip("Recursively activate/deactivate all children.")]
		public FsmBool recursive;

		[Tooltip("Reset the game objects when exiting this state. Useful if you want an object to be active only while this state is active.\nNote: Only applies to the last Game Object activated/deactivated (won't work if Game Object changes).")]
		public bool resetOnExit;

		[Tooltip("Repeat this action every frame. Useful if Activate changes over time.")]
		public bool everyFrame;

		[Tooltip("Notify The Level Controller That This Object Is Being Activated/Deactivated.")]
		public bool notifyLevelController;

		/// <summary>
		/// Set only when a target was found, so OnExit works on the most recent non-null target.
		/// </summary>
		private GameObject activatedGameObject;

		/// <summary>
		/// Defaults: activate and recurse into children, once, with no reset on exit.
		/// </summary>
		public override void Reset()
		{
			gameObject = null;
			activate = true;
			recursive = true;
			resetOnExit = false;
			everyFrame = false;
			notifyLevelController = true;
		}

		public override void OnEnter()
		{
			DoActivateGameObject();
			if (!everyFrame)
			{
				// Without everyFrame the action completes after one application.
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoActivateGameObject();
		}

		public override void OnExit()
		{
			if (!(activatedGameObject == null) && resetOnExit)
			{
				if (recursive.Value)
				{
					// Applies the inverse of activate rather than restoring each object's previous
					// state.
					SetActiveRecursively(activatedGameObject, !activate.Value);
				}
				else
				{
					activatedGameObject.SetActive(!activate.Value);
				}
			}
		}

		private void DoActivateGameObject()
		{
			GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(gameObject);
			if (!(ownerDefaultTarget == null))
			{
				if (recursive.Value)
				{
					SetActiveRecursively(ownerDefaultTarget, activate.Value);
				}
				else
				{
					ownerDefaultTarget.SetActive(activate.Value);
				}
				activatedGameObject = ownerDefaultTarget;
			}
		}

		/// <summary>
		/// Depth-first, parent before children; a foreach over a Transform yields its direct
		/// children.
		/// </summary>
		public void SetActiveRecursively(GameObject go, bool state)
		{
			go.SetActive(state);
			foreach (Transform item in go.transform)
			{
				SetActiveRecursively(item.gameObject, state);
			}
		}
	}
}
