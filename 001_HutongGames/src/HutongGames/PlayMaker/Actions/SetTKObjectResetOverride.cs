/*
 * Passes the resetOverride flag to LevelController.SetResetOverride and finishes immediately.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Resettable")]
	public class SetTKObjectResetOverride : FsmStateAction
	{
		[RequiredField]
		[Tooltip("New TK object reset override value")]
		public bool resetOverride;
		
		public override void OnEnter()
		{
			GameController.Instance.LevelController.SetResetOverride(resetOverride);
			
			Finish();
		}
	}
}
