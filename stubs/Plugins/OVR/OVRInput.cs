// Stand-in for the Oculus SDK's controller input (OVRInput); the device state comes from the host.
using System.Collections.Generic;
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

	static Controller active = Controller.None;
	static readonly HashSet<Controller> connected = new HashSet<Controller>();
	static readonly HashSet<(Button, Controller)> buttons = new HashSet<(Button, Controller)>();
	static readonly HashSet<RawButton> rawButtons = new HashSet<RawButton>();
	static readonly HashSet<RawButton> rawLastFrame = new HashSet<RawButton>();
	static readonly HashSet<RawButton> rawDown = new HashSet<RawButton>();
	static readonly HashSet<Touch> touches = new HashSet<Touch>();
	static readonly Dictionary<Axis2D, Vector2> axes = new Dictionary<Axis2D, Vector2>();
	static readonly Dictionary<Controller, Vector3> positions = new Dictionary<Controller, Vector3>();
	static readonly Dictionary<Controller, Quaternion> rotations = new Dictionary<Controller, Quaternion>();

	static OVRInput()
	{
		PlayerLoop.FrameStarted += TakeEdges;
	}

	// Down lasts the one frame in which the button is held and was not held the frame before.
	static void TakeEdges()
	{
		rawDown.Clear();
		foreach (RawButton b in rawButtons)
			if (!rawLastFrame.Contains(b))
				rawDown.Add(b);
		rawLastFrame.Clear();
		rawLastFrame.UnionWith(rawButtons);
	}

	// Host setters. A button set without a controller goes to the controller active at the time.
	public static void SetActiveController(Controller controller) { active = controller; }
	public static void SetControllerConnected(Controller controller, bool isConnected)
	{
		if (isConnected) connected.Add(controller); else connected.Remove(controller);
	}
	public static void SetButton(Button button, bool pressed, Controller? controller = null)
	{
		var key = (button, controller ?? active);
		if (pressed) buttons.Add(key); else buttons.Remove(key);
	}
	public static void SetRawButton(RawButton button, bool pressed)
	{
		if (pressed) rawButtons.Add(button); else rawButtons.Remove(button);
	}
	public static void SetTouch(Touch touch, bool touched)
	{
		if (touched) touches.Add(touch); else touches.Remove(touch);
	}
	public static void SetAxis2D(Axis2D axis, Vector2 value) { axes[axis] = value; }
	public static void SetLocalControllerPose(Controller controller, Vector3 position, Quaternion rotation)
	{
		positions[controller] = position;
		rotations[controller] = rotation;
	}

	// The edges are taken once a frame by the player loop, so the game's own call changes nothing.
	public static void Update() { }

	public static Controller GetActiveController() { return active; }
	public static bool IsControllerConnected(Controller controller) { return connected.Contains(controller); }
	public static bool Get(Button button, Controller controller) { return buttons.Contains((button, controller)); }
	public static bool Get(Touch touch) { return touches.Contains(touch); }
	public static Vector2 Get(Axis2D axis) { Vector2 v; return axes.TryGetValue(axis, out v) ? v : Vector2.zero; }
	public static bool GetDown(RawButton button) { return rawDown.Contains(button); }
	public static Quaternion GetLocalControllerRotation(Controller controller) { Quaternion q; return rotations.TryGetValue(controller, out q) ? q : Quaternion.identity; }
	public static Vector3 GetLocalControllerPosition(Controller controller) { Vector3 p; return positions.TryGetValue(controller, out p) ? p : Vector3.zero; }
}
