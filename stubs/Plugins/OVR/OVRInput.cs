// Stand-in for the Oculus SDK's controller input (OVRInput); the device state comes from the host.
using System;
using UnityEngine;

public static class OVRInput
{
	public enum Controller
	{
		None,
		LTrackedRemote,
		RTrackedRemote
	}

	public enum Button
	{
		PrimaryIndexTrigger,
		PrimaryTouchpad,
		Back
	}

	public enum RawButton
	{
		Y
	}

	public enum Touch
	{
		PrimaryTouchpad
	}

	public enum Axis2D
	{
		PrimaryTouchpad
	}

	public static void Update() { throw new NotImplementedException(); }
	public static Controller GetActiveController() { throw new NotImplementedException(); }
	public static bool IsControllerConnected(Controller controller) { throw new NotImplementedException(); }
	public static bool Get(Button button, Controller controller) { throw new NotImplementedException(); }
	public static bool Get(Touch touch) { throw new NotImplementedException(); }
	public static Vector2 Get(Axis2D axis) { throw new NotImplementedException(); }
	public static bool GetDown(RawButton button) { throw new NotImplementedException(); }
	public static Quaternion GetLocalControllerRotation(Controller controller) { throw new NotImplementedException(); }
	public static Vector3 GetLocalControllerPosition(Controller controller) { throw new NotImplementedException(); }
}
