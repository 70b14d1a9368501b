/*
 * Finds a GameObject by name, by tag or by both, and stores from it the component of
 * storeComponent's Object Type, or null when nothing matches. It runs once on entry.
 */
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.GameObject)]
	[Tooltip("Finds a Game Object by Name and/or Tag and gets the component.")]
	public class FindGameObjectComponent : FsmStateAction
	{
		[Tooltip("The name of the GameObject to find. You can leave this empty if you specify a Tag.")]
		public FsmString objectName;

		[UIHint(UIHint.Tag)]
		[Tooltip("Find a GameObject with this tag. If Object Name is specified then both name and Tag must match.")]
		public FsmString withTag;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the component in an Object variable.\nNOTE: Set theObject variable's Object Type to get a component of that type. E.g., set Object Type to UnityEngine.AudioListener to get the AudioListener component on the camera.")]
		public FsmObject storeComponent;

		public override void Reset()
		{
			objectName = string.Empty;
			withTag = "Untagged";
			storeComponent = null;
		}

		public override void OnEnter()
		{
			// Finish is called first, but the rest of OnEnter still runs in this same call.
			Finish();
			UnityEngine.GameObject gameObject;
			// The default "Untagged" means no tag. An empty tag that is not None still takes the tag
			// path, and FindGameObjectWithTag may throw on an unknown tag.
			if (!withTag.IsNone && withTag.Value != "Untagged")
			{
				if (!string.IsNullOrEmpty(objectName.Value))
				{
					// With both name and tag, the tagged objects are scanned and the first whose
					// name matches exactly is used; no match leaves null.
					UnityEngine.GameObject[] array = UnityEngine.GameObject.FindGameObjectsWithTag(withTag.Value);
					gameObject = null;
					UnityEngine.GameObject[] array2 = array;
					foreach (UnityEngine.GameObject gameObject2 in array2)
					{
						if (gameObject2.name == objectName.Value)
						{
							gameObject = gameObject2;
							break;
						}
					}
				}
				else
				{
					gameObject = UnityEngine.GameObject.FindGameObjectWithTag(withTag.Value);
				}
			}
			else
			{
				// Name-only lookup; GameObject.Find returns only active objects.
				gameObject = UnityEngine.GameObject.Find(objectName.Value);
			}
			storeComponent.Value = ((gameObject == null) ? null : gameObject.GetComponent(storeComponent.ObjectType));
		}

		public override string ErrorCheck()
		{
			if (string.IsNullOrEmpty(objectName.Value) && string.IsNullOrEmpty(withTag.Value))
			{
				return "Specify Name, Tag, or both.";
			}
			// Null means no error; an error is reported only when both name and tag are empty.
			return null;
		}
	}
}
