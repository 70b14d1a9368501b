/*
 * At start, activates this object on platforms in enabledOn and deactivates it on platforms in
 * disabledOn, unless debugUsePCOculus is set.
 */
using UnityEngine;

public class PlatformSpecificGameObject : MonoBehaviour
{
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
			if (Application.platform == runtimePlatform)
			{
				base.gameObject.SetActive(true);
			}
		}
		// Checked after enabledOn, so a platform in both lists ends up inactive.
		array = disabledOn;
		foreach (RuntimePlatform runtimePlatform2 in array)
		{
			if (Application.platform == runtimePlatform2)
			{
				base.gameObject.SetActive(false);
			}
		}
	}

	private void Awake()
	{
	}
}
