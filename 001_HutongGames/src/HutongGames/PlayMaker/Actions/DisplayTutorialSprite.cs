/*
 * Shows a tutorial sprite only when input comes from the Gear VR controller input type, picking
 * the Oculus Go or Gear VR array and indexing it by the current language. Other input types just
 * finish.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.GUI)]
	[Tooltip("Display a Tutorial Image")]
	public class DisplayTutorialSprite : FsmStateAction
	{
		[Tooltip("Tutorial Images in order of Localisation (EN/ZN)")]
		public Sprite[] gearVRSprites;

		[Tooltip("Tutorial Images in order of Localisation (EN/ZN)")]
		public Sprite[] goSprites;

		public override void Reset()
		{
		}

		public override void OnEnter()
		{
			if (PlayerController.controlInputType == PlayerController.InputType.GearVRController)
			{
				// The language index selects the element, so each array needs one entry per
				// language, in the same order as the localisation data.
				Sprite tutorialSprite = OVRPoller.IsOculusGo ? goSprites[GameController.localisationData.CurrentLanguageIndex] : gearVRSprites[GameController.localisationData.CurrentLanguageIndex];
				GameController.TutorialDisplay.DisplayTutorial(tutorialSprite);
			}
			Finish();
		}

		/// <summary>
		/// Reports the first problem found: too few sprites in either array, then a null entry.
		/// </summary>
		public override string ErrorCheck()
		{
			if (gearVRSprites.Length < 2)
			{
				return "There should be at least 2 Gear VR tutorials! (One for each language)";
			}
			if (goSprites.Length < 2)
			{
				return "There should be at least 2 Oculus Go tutorials! (One for each language)";
			}
			for (int i = 0; i < gearVRSprites.Length; i++)
			{
				if (gearVRSprites[i] == null)
				{
					return "Sprite " + i + " cannot be null in DisplayTutorialSprite";
				}
			}
			for (int j = 0; j < goSprites.Length; j++)
			{
				if (goSprites[j] == null)
				{
					return "Sprite " + j + " cannot be null in DisplayTutorialSprite";
				}
			}
			return string.Empty;
		}
	}
}
