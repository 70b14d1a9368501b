/*
 * At start, enables the listed behaviours on platforms in enabledOn or disables them on platforms
 * in disabledOn. It does nothing when GameController's debugUsePCOculus is set.
 */
using UnityEngine;

public class PlatformSpecificBehaviours : MonoBehaviour
{
	public Behaviour[] behaviours;

	public RuntimePlatform[] enabledOn;

	public RuntimePlatform[] disabledOn;

	private void Start()
	{
		if (GameController.Instance.debugUsePCOculus)
		{
			return;
		}
		RuntimePlatform[] array = enabledOn;
		foreach (RuntimePlatform runtimePlatform in array)
		{
			// A match in enabledOn wins and returns, so disabledOn is not checked for that
			// platform.
			if (runtimePlatform == Application.platform)
			{
				Behaviour[] array2 = behaviours;
				foreach (Behaviour behaviour in array2)
				{
					if (behaviour != null)
					{
						behaviour.enabled = true;
					}
				}
				return;
			}
		}
		// Platforms in neither list leave the behaviours as they are.
		array = disabledOn;
		foreach (RuntimePlatform runtimePlatform2 in array)
		{
			// A WindowsEditor entry is ignored while Oculus mode is on; null behaviours are
			// skipped.
			if (runtimePlatform2 != RuntimePlatform.WindowsEditor || !Platform.IsOculusModeEnabled)
			{
				if (runtimePlatform2 != Application.platform)
				{
					continue;
				}
				Behaviour[] array3 = behaviours;
				foreach (Behaviour behaviour2 in array3)
				{
					if (behaviour2 != null)
					{
						behaviour2.enabled = false;
					}
				}
				return;
			}
		}
	}
}
