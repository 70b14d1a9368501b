/*
 * Static platform and controller checks; no instance state is used.
 */
using UnityEngine;

public class Platform : MonoBehaviour
{
	public static bool IsGearVrControllerEnabled
	{
		get
		{
			// True when the active controller is either the right or the left tracked remote.
			if (OVRInput.GetActiveController() != OVRInput.Controller.RTrackedRemote)
			{
				return OVRInput.GetActiveController() == OVRInput.Controller.LTrackedRemote;
			}
			return true;
		}
	}

	public static bool IsWindowsPlatform
	{
		get
		{
			// Covers both the Windows editor and the Windows player.
			if (Application.platform != RuntimePlatform.WindowsEditor)
			{
				return Application.platform == RuntimePlatform.WindowsPlayer;
			}
			return true;
		}
	}

	public static bool IsWindowsEditor
	{
		get
		{
			return Application.platform == RuntimePlatform.WindowsEditor;
		}
	}

	public static bool IsOculusModeEnabled
	{
		get
		{
			// Follows GameController's debugUsePCOculus flag directly.
			if (GameController.Instance.debugUsePCOculus)
			{
				return true;
			}
			return false;
		}
	}

	public static bool IsAndroidPlatform
	{
		get
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				return true;
			}
			return false;
		}
	}
}
