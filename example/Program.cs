// The start: registers the scenes, runs the player loop and reads typed commands, one a line (see the README, "Start").
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Runs until standard input ends or a line reads quit. Commands.Run parses each line and runs
	/// its action straight away, so any frames a command steps through are done before the next
	/// line is read.
	/// </summary>
	public static void Main()
	{
		Start();
		string line;
		while ((line = Console.ReadLine()) != null) {
			// With redirected input the typed text is not echoed, so it is written back with a ">
			// " prefix. This keeps each command in the output just above what it printed.
			if (Console.IsInputRedirected) Console.WriteLine("> " + line);
			if (!Commands.Run(line)) break;
		}
	}

	/// <summary>
	/// The scenes must be registered before LoadLevel(0) asks for one, so Register comes first.
	/// </summary>
	public static void Start()
	{
		Scenes.Register();
		Application.isPlaying = true;
		Application.LoadLevel(0);
	}
}

public static class Commands
{
	// Runs one command; false after quit.
	public static bool Run(string line)
	{
		// Splitting on spaces and tabs drops empty entries, so "press  key  Space" gives the three
		// words press, key and Space. A blank line, or one whose first word starts with #, is
		// skipped and the loop goes on.
		var w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return true;
		if (w[0] == "quit") return false;
		Action act;
		// Only parsing is guarded; an exception thrown while the action runs is not caught here. A
		// missing argument (IndexOutOfRange), a bad number (Format or Overflow) or an unknown enum
		// name (Argument) gives null, and the line is then echoed with "? " like an unknown
		// command.
		try {
			act = Parse(w);
		} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException) {
			act = null;
		}
		if (act == null) Console.WriteLine("? " + line);
		else act();
		return true;
	}

	/// <summary>
	/// Every argument is parsed here, before anything runs, and the returned closure only applies
	/// the parsed values. So a bad argument never leaves a command half done. Null means the first
	/// word is not a command.
	/// </summary>
	static Action Parse(string[] w)
	{
		switch (w[0]) {
			case "frames": { var n = int.Parse(w[1]); return () => PlayerLoop.Frames(n); }
			// Seconds become a whole number of fixed frames. With a deltaTime of 0.02, "wait 1.5"
			// gives 1.5 / 0.02 = 75 frames.
			case "wait": { var n = (int)Math.Round(Number(w[1]) / PlayerLoop.deltaTime); return () => PlayerLoop.Frames(n); }
			// The first number is pitch and the second is yaw, with no roll. "head 10 90" tilts
			// the view 10 degrees down and turns it to face +X.
			case "head": { var pose = Quaternion.Euler(Number(w[1]), Number(w[2]), 0f); return () => Head(pose); }
			case "press": return Button(w, true);
			case "release": return Button(w, false);
			// The last word is the value and all the words between the command and the value form
			// the name. So "axis Mouse X 0.5" sets "Mouse X" to 0.5, while "axis 0.5" leaves an
			// empty name, makes Rest throw, and the line is rejected.
			case "axis": { var name = Rest(w, 1, w.Length - 1); var v = Number(w[w.Length - 1]); return () => Input.SetAxis(name, v); }
			case "show": return Show;
		}
		return null;
	}

	/// <summary>
	/// Invariant culture means "0.5" parses the same way whatever the machine's locale.
	/// </summary>
	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	// The HMD drives the head: the parent of PlayerController, which gazes along the parent's forward.
	static void Head(Quaternion pose)
	{
		var gc = GameController.Instance;
		// Before Main has loaded there is no GameController, and the pose is dropped rather than
		// kept for later.
		if (gc == null || gc.PlayerController == null) Console.WriteLine("no head yet");
		else gc.PlayerController.transform.parent.localRotation = pose;
	}

	// press|release NAME (a button), or key NAME, mouse N, ovr NAME.
	static Action Button(string[] w, bool down)
	{
		// The second word picks a device. Any other word begins a button name, so "press Fire1"
		// sets the input button Fire1.
		switch (w[1]) {
			case "key": { var k = (KeyCode)Enum.Parse(typeof(KeyCode), w[2]); return () => Input.SetKey(k, down); }
			case "mouse": { var b = int.Parse(w[2]); return () => Input.SetMouseButton(b, down); }
			case "ovr": { var b = (OVRInput.Button)Enum.Parse(typeof(OVRInput.Button), w[2]); return () => OVRInput.SetButton(b, down); }
		}
		var name = Rest(w, 1, w.Length);
		return () => Input.SetButton(name, down);
	}

	// Words from..to-1 joined, for names with spaces such as "Mouse X".
	static string Rest(string[] w, int from, int to)
	{
		// An empty span throws FormatException, which Run turns into a "? " reply instead of using
		// an empty name.
		if (to <= from) throw new FormatException();
		return string.Join(" ", w, from, to - from);
	}

	static void Show()
	{
		Console.WriteLine("texts:");
		foreach (var t in UnityEngine.Object.FindObjectsOfType<TextMesh>()) {
			var r = t.GetComponent<Renderer>();
			// A text is listed only if it has text and an enabled renderer, and, when it has a
			// material, an alpha above zero. Newlines are trimmed or escaped so that each text
			// stays on one output line.
			if (string.IsNullOrEmpty(t.text) || r == null || !r.enabled) continue;
			if (r.sharedMaterial != null && r.sharedMaterial.color.a <= 0f) continue;
			Console.WriteLine("  \"" + t.text.Trim('\n').Replace("\n", "\\n") + "\" (" + Path(t.transform) + ")");
		}
		var gc = GameController.Instance;
		if (gc == null) return;
		var fade = gc.CameraFader.GetComponent<Renderer>();
		// The fade prints its material's alpha to two places, or off when the renderer is disabled
		// or has no material.
		Console.WriteLine("fade: " + (fade.enabled && fade.sharedMaterial != null ? fade.sharedMaterial.color.a.ToString("0.00", CultureInfo.InvariantCulture) : "off"));
		var lit = UnityEngine.Object.FindObjectsOfType<Highlighter>().Where(h => h.highlighted).Select(h => h.name);
		Console.WriteLine("highlighted: " + (lit.Any() ? string.Join(", ", lit) : "-"));
		var held = gc.PlayerController.TKObject;
		Console.WriteLine("held: " + (held != null ? held.name : "-"));
		var puzzles = gc.LevelController != null ? gc.LevelController.puzzleFSMs : null;
		// The puzzle FSM is looked up only when PuzzleIndex falls inside puzzleFSMs, so an index
		// of -1 prints "-".
		var puzzle = puzzles != null && gc.PuzzleIndex >= 0 && gc.PuzzleIndex < puzzles.Length ? puzzles[gc.PuzzleIndex] : null;
		Console.WriteLine("puzzle: " + gc.PuzzleIndex + ", level: " + State(gc.LevelFSM) + ", puzzle FSM: " + State(puzzle));
		Console.WriteLine("paused: " + (gc.paused ? "yes" : "no"));
	}

	static string State(PlayMakerFSM fsm)
	{
		// Prints "-" when the FSM is missing or disabled, or has no active state.
		return fsm == null || !fsm.enabled || fsm.Fsm.ActiveState == null ? "-" : fsm.Fsm.ActiveState.Name;
	}

	static string Path(Transform t)
	{
		// Builds the path root first by recursion, for example
		// "P_GlobalControllers/CameraController/SubtitleContainer".
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}
}
