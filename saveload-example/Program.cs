// Example of the save system (Syvebex.Common.SaveLoad), threaded, on the engine stand-in's player loop.
// Usage: saveload-example [backup address, e.g. ftp://127.0.0.1:2121/backups]
using System;
using System.Collections.Generic;
using System.Threading;
using Syvebex.Common;
using UnityEngine;
using Result = Syvebex.Common.SaveLoad.Result;

/// <summary>
/// The game state handed to SaveLoad.Save and later read back with
/// GetAndClearLastLoadedObject&lt;Progress&gt;.
/// </summary>
public class Progress
{
	public string player;
	public int chapter;
	public List<string> solved;
}

public static class Program
{
	/// <summary>
	/// The result that Done delivered. Wait treats Result.None as "nothing delivered yet" and sets
	/// it back to None after each wait, so async calls must be awaited one at a time.
	/// </summary>
	static Result last;

	static void Done(Result result) { last = result; }

	// Runs frames until the DispatchRunner hands the pending result to Done.
	static Result Wait(Result started)
	{
		while (started.IsPending() && last == Result.None) {
			PlayerLoop.Frame();
			Thread.Sleep(1);
		}
		// If the call never went pending, its own return value is the outcome; otherwise the
		// outcome is the result that Done received.
		var result = started.IsPending() ? last : started;
		last = Result.None;
		Console.WriteLine("-> " + result);
		return result;
	}

	static void ShowSlot(int slot)
	{
		var meta = default(SaveLoad.Metadata);
		if (!SaveLoad.GetMetadata(ref meta, slot)) {
			Console.WriteLine("slot {0}: empty", slot);
			return;
		}
		var h = meta.header;
		// For slot 0 this prints icon 16x8, decoded from disk after the reopen.
		Console.WriteLine("slot {0}: \"{1}\" / \"{2}\" / \"{3}\", saved {4:yyyy-MM-dd HH:mm:ss}, icon {5}", slot, h.title, h.subtitle,
			h.details, meta.saveTime, h.icon != null ? h.icon.width + "x" + h.icon.height : "none");
	}

	public static void Main(string[] args)
	{
		// The optional backup address must be set before anything else; BackupFiles at the end
		// runs only when it was given.
		if (args.Length > 0) SaveLoad.backupBasePath = args[0];
		Application.isPlaying = true;
		// The runner is created before the first Retain, so pending results have a component to
		// deliver them during the frames that Wait runs.
		new GameObject("SaveLoad").AddComponent<SaveLoad.DispatchRunner>();
		Console.WriteLine("Save folder: " + Paths.Make(null, SaveLoad.folderName));

		Wait(SaveLoad.Retain(2, Done));
		var progress = new Progress { player = "Ann", chapter = 3, solved = new List<string> { "1:1", "1:2", "2:1" } };
		// Slot 0 gets a full header with an icon. Slot 1 gets only two header strings and is
		// deleted below, so ShowSlot(1) takes the empty branch.
		Wait(SaveLoad.Save(new SaveLoad.DataHeader("Hutong", "Chapter 3", "3 puzzles solved", new Texture2D(16, 8)), progress, Done, 0));
		Wait(SaveLoad.Save(new SaveLoad.DataHeader("Hutong", "Chapter 1"), new Progress { player = "Bo", chapter = 1 }, Done, 1));

		// Reopening reads the headers back from disk and decodes the icons.
		SaveLoad.Release();
		Wait(SaveLoad.Retain(2, Done));

		Wait(SaveLoad.Load(Done, 0));
		// Load reports only its outcome to Done; the object itself is fetched here, typed as
		// Progress.
		var loaded = SaveLoad.GetAndClearLastLoadedObject<Progress>();
		Console.WriteLine("loaded: {0}, chapter {1}, solved {2}", loaded.player, loaded.chapter, string.Join(" ", loaded.solved));

		Wait(SaveLoad.Delete(Done, 1));
		ShowSlot(0);
		ShowSlot(1);

		if (args.Length > 0) SaveLoad.BackupFiles();
		SaveLoad.Release();
	}
}
