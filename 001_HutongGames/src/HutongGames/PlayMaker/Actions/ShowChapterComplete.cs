/*
 * Activates the chapter-complete sequence and finishes when its ActionOnDisable raises
 * OnEventDisable. The handler is removed before it is added, so entering the state again never
 * subscribes it twice.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	public class ShowChapterComplete : FsmStateAction
	{
		public override void OnEnter()
		{
			GameController.Instance.SequenceChapterComplete.GetComponent<ActionOnDisable>().OnEventDisable -= OnComplete;
			GameController.Instance.SequenceChapterComplete.GetComponent<ActionOnDisable>().OnEventDisable += OnComplete;
			GameController.Instance.SequenceChapterComplete.SetActive(true);
		}

		void OnComplete() {
			Finish();
		}
	}
}
