using System;
using UnityEngine;

public class
ControllerDisconnectHandler
:	MonoBehaviour
{
	public					ControllerDisconnectHandler() {}

	private void
	Awake()
	{
		if (warningMessage != null)
			warningRenderers = warningMessage.GetComponentsInChildren<MeshRenderer>(true);

		// Starting from the current state means the state at startup raises no event or warning.
		// Only later changes do.
		lastControllerConnected = ControllerConnected;
	}

	private void
	Update()
	{
		// Checks once every kQueryRate seconds instead of every frame. The timer starts at zero,
		// so the first check runs on the first frame.
		timeTillNextCheck -= Time.deltaTime;
		if (timeTillNextCheck < 0)
		{
			timeTillNextCheck = kQueryRate;

			var controllerConnected = ControllerConnected;
			if (lastControllerConnected != controllerConnected)
			{
				if (controllerConnected)
				{
					if (OnEventControllerConnect != null)
						OnEventControllerConnect();

					// turn off warning message if there is one
					if (warningMessage != null)
						SetWarningMessageEnabled(false);
				}
				else if (!controllerConnected)
				{
					if (OnEventControllerDisconnect != null)
						OnEventControllerDisconnect();

					// turn on warning message if there is one
					if (warningMessage != null)
						SetWarningMessageEnabled(true);
				}
			}

			lastControllerConnected = controllerConnected;
		}
	}

	public bool
	ControllerConnected
	{
		get
		{
			string[] controllerNames = Input.GetJoystickNames();
			int controllers = controllerNames.Length;
			// A disconnected pad keeps its slot as an empty string, so only named slots count. For
			// example, {"", "Pad"} gives 1.
			foreach (string controllerName in controllerNames)
			{
				if (string.IsNullOrEmpty(controllerName))
				{
					// Unity reports how many slots are being used.
					// Controllers can be disconnected, but their slot is set to an empty string
					controllers = Mathf.Max(--controllers, 0);
				}
			}

			return (controllers > 0);
        }
    }

	public void
	SetWarningMessageEnabled(bool enabled)
	{
		foreach (var mr in warningRenderers)
			mr.enabled = enabled;
	}

	private static float	kQueryRate = 1.0f;

	public Action			OnEventControllerConnect;
	public Action			OnEventControllerDisconnect;
	public GameObject		warningMessage;

	private MeshRenderer[]	warningRenderers;
	private float			timeTillNextCheck;
	private bool			lastControllerConnected = true;
}
