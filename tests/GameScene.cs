using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Starts the example's scene for a test: progress in a fresh folder (or a given one), then the frames until the
// main menu is up. Commands are the example's own. Stop loads an empty scene, so no scene object outlives its test.
static class GameScene
{
	static bool registered;

	public static string Start(string progressFolder = null)
	{
		progressFolder = progressFolder ?? Path.Combine(Path.GetTempPath(), "scene-tests-" + Guid.NewGuid().ToString("N"));
		Application.persistentDataPath = progressFolder;
		Register();
		Application.isPlaying = true;
		Application.LoadLevel(0);
		Run("wait 3");
		return progressFolder;
	}

	public static void Stop()
	{
		Register();
		Application.LoadLevel("Empty");
	}

	static void Register()
	{
		if (registered) return;
		registered = true;
		Scenes.Register();
		SceneRegistry.Register("Empty", () => {});
	}

	public static void Run(params string[] commands)
	{
		foreach (var c in commands) Commands.Run(c);
	}

	// Tap Grab, first gazing at a pose ("PITCH YAW") when one is given.
	public static void Tap(string pose = null)
	{
		if (pose != null) Run("head " + pose, "frames 2");
		Run("press Grab", "frames 2", "release Grab", "frames 2");
	}

	// Puzzle 1: lift the cube with Grab, turn to its slot and drop it there with a second Grab.
	public static void CubeIntoSlot()
	{
		Run("head 11.63 -30.96", "frames 5", "press Grab", "frames 10", "release Grab", "frames 2",
			"head 11.63 30.96", "wait 1", "press Grab", "frames 2", "release Grab", "wait 1");
	}

	// What the action printed: the game's log lines.
	public static string Captured(Action act)
	{
		var was = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		try { act(); } finally { Console.SetOut(was); }
		return log.ToString();
	}

	public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
	{
		Assert.True((expected - actual).magnitude <= tolerance, "expected " + V(expected) + ", got " + V(actual));
	}

	static string V(Vector3 v) { return v.x + ", " + v.y + ", " + v.z; }

	// The FSM's active state, "-" while it is off.
	public static string State(PlayMakerFSM fsm)
	{
		return fsm.enabled && fsm.Fsm.ActiveState != null ? fsm.Fsm.ActiveState.Name : "-";
	}
}
