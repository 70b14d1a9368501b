// J21 unthreaded: Syvebex.Common.SaveLoad slots, headers, restarts, fakes and results.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syvebex;
using Syvebex.Common;
using UnityEngine;
using Xunit;
using Result = Syvebex.Common.SaveLoad.Result;

// Tests that touch the engine's or the game's static state run alone, one at a time.
[CollectionDefinition(Name, DisableParallelization = true)]
public class EngineStatics
{
	/// <summary>
	/// Every test class marked with this name joins one collection, and the definition above stops
	/// its tests from running in parallel, so their changes to Application and SaveLoad statics
	/// never overlap.
	/// </summary>
	public const string Name = "Engine statics";
}

/// <summary>
/// xUnit makes a new instance for each test, so the constructor and Dispose surround every test
/// with its own save folder and restore the shared statics afterwards.
/// </summary>
[Collection(EngineStatics.Name)]
public class SaveLoadTests : IDisposable
{
	/// <summary>
	/// Saving Gold and reading Gold back shows that enum fields survive the round trip.
	/// </summary>
	public enum Kind { None, Gold }

	/// <summary>
	/// Holds an int, a string, a list, a SerialisableHashSet and an enum, so one round trip checks
	/// each kind of field.
	/// </summary>
	public class SaveData
	{
		public int level;
		public string name;
		public List<int> scores;
		public SerialisableHashSet<string> seen;
		public Kind kind;
	}

	/// <summary>
	/// Each instance gets a unique folder name, so files left by one test never appear in another.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "saveload-tests-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Read before the constructor changes it, so Dispose can put the previous value back.
	/// </summary>
	readonly string savedPath = Application.persistentDataPath;

	public SaveLoadTests()
	{
		// SaveLoad keeps its folder under persistentDataPath, as
		// CorruptedFiles_FailWithoutBreakingTheSlots shows by writing into it directly, so this
		// keeps each test's saves apart.
		Application.persistentDataPath = dir;
		// Outside play mode calls finish before they return, as the last step of
		// RetainAndRelease_CountAndGuardUsage checks.
		Application.isPlaying = false;
	}

	public void Dispose()
	{
		while (SaveLoad.initialised) SaveLoad.Release(true);
		// The loop above drops every outstanding retain, however many a test took; clearing the
		// fake hooks stops a hook left by a failing test from reaching the next one.
		SaveLoad.fakeMetadataFailureFunc = SaveLoad.fakeSaveFailureFunc = SaveLoad.fakeSaveSuccessFunc = null;
		SaveLoad.fakeLoadFailureFunc = SaveLoad.fakeMissingDataFunc = SaveLoad.fakeDeleteFailureFunc = null;
		Application.persistentDataPath = savedPath;
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	static Result Retain(SaveLoad.ResultHandler handler = null)
	{
		// Two slots, so slots 0 and 1 are valid and slot 2 is refused; counts of 0 and 11 throw.
		return SaveLoad.Retain(2, handler, unthreaded: true, silent: true);
	}

	static Result Save(object data, int slot = 0, string title = "Title")
	{
		// Subtitle and details are fixed, and tests read them back through GetMetadata.
		return SaveLoad.Save(new SaveLoad.DataHeader(title, "Act 1", "details"), data, slot: slot, silent: true);
	}

	static SaveData Sample()
	{
		return new SaveData { level = 3, name = "Ann", scores = new List<int> { 5, 8 },
			seen = new SerialisableHashSet<string>(new[] { "a", "b" }), kind = Kind.Gold };
	}

	[Fact]
	public void SaveLoadDelete_RoundTripsAnObjectWithItsHeader()
	{
		// The handler stores its result in got; since both match right after Retain returns, an
		// unthreaded handler runs before Retain returns.
		var got = Result.None;
		Assert.Equal(Result.Metadata | Result.Success, Retain(r => got = r));
		Assert.Equal(Result.Metadata | Result.Success, got);
		Assert.False(SaveLoad.DataSavedInSlot(1));

		// A save also reports Metadata because it stores the slot's header, which GetMetadata then
		// returns for slot 1 only.
		Assert.Equal(Result.Metadata | Result.Save | Result.Success, Save(Sample(), 1));
		var meta = default(SaveLoad.Metadata);
		Assert.True(SaveLoad.GetMetadata(ref meta, 1));
		Assert.Equal("Act 1", meta.header.subtitle);
		Assert.False(SaveLoad.DataSavedInSlot(0));

		Assert.Equal(Result.Load | Result.Success, SaveLoad.Load(slot: 1, silent: true));
		// Asking for the wrong type gives null but keeps the object, since the next call still
		// gets it; a successful get clears it, so the third call gives null.
		Assert.Null(SaveLoad.GetAndClearLastLoadedObject<string>());
		var loaded = SaveLoad.GetAndClearLastLoadedObject<SaveData>();
		Assert.Equal(3, loaded.level);
		Assert.Equal("Ann", loaded.name);
		Assert.Equal(new[] { 5, 8 }, loaded.scores);
		Assert.Equal(new[] { "a", "b" }, loaded.seen.OrderBy(s => s));
		Assert.Equal(Kind.Gold, loaded.kind);
		Assert.Null(SaveLoad.GetAndClearLastLoadedObject<SaveData>());

		// Delete reports Metadata too; afterwards loading the slot does not throw but reports
		// MissingData.
		Assert.Equal(Result.Metadata | Result.Delete | Result.Success, SaveLoad.Delete(slot: 1, silent: true));
		Assert.False(SaveLoad.DataSavedInSlot(1));
		Assert.Equal(Result.Load | Result.Failure | Result.MissingData, SaveLoad.Load(slot: 1, silent: true));
	}

	[Fact]
	public void Saves_SurviveARelease()
	{
		Retain();
		// before and after bracket the save, so the saveTime read back after the restart can be
		// range-checked.
		var before = DateTime.Now;
		Save(Sample());
		var after = DateTime.Now;
		// With one retain, one release shuts SaveLoad down, so the next Retain has to read the
		// header and data back from disk.
		SaveLoad.Release(true);
		Assert.False(SaveLoad.initialised);

		Assert.Equal(Result.Metadata | Result.Success, Retain());
		var meta = default(SaveLoad.Metadata);
		Assert.True(SaveLoad.GetMetadata(ref meta, 0));
		Assert.Equal("Title", meta.header.title);
		Assert.Equal("details", meta.header.details);
		Assert.InRange(meta.saveTime, before, after);
		Assert.False(SaveLoad.DataSavedInSlot(1));
		SaveLoad.Load(silent: true);
		Assert.Equal("Ann", SaveLoad.GetAndClearLastLoadedObject<SaveData>().name);
	}

	[Fact]
	public void Icons_SurviveARelease()
	{
		Retain();
		var header = new SaveLoad.DataHeader("Title", icon: new Texture2D(2, 3));
		// The data is the integer 1 and the slot is the default 0, so the icon belongs to slot 0,
		// not to the slot deleted next.
		Assert.Equal(Result.Metadata | Result.Save | Result.Success, SaveLoad.Save(header, 1, silent: true));
		// A delete rewrites every slot's header; slot 0 keeps its icon.
		Assert.Equal(Result.Metadata | Result.Delete | Result.Success, SaveLoad.Delete(slot: 1, silent: true));
		SaveLoad.Release(true);
		Assert.Equal(Result.Metadata | Result.Success, Retain());
		var meta = default(SaveLoad.Metadata);
		Assert.True(SaveLoad.GetMetadata(ref meta, 0));
		// Width and height after the restart show the icon was written to the files and decoded
		// again.
		Assert.Equal(2, meta.header.icon.width);
		Assert.Equal(3, meta.header.icon.height);
	}

	[Fact]
	public void Streams_SaveRawBytesAndAShorterSaveTruncates()
	{
		Retain();
		// If a shorter save did not truncate, loading after the second save would give 7, 8, 9
		// followed by bytes 4 to 100 from the first one.
		Save(new MemoryStream(Enumerable.Range(1, 100).Select(i => (byte)i).ToArray()));
		Save(new MemoryStream(new byte[] { 7, 8, 9 }));
		SaveLoad.Load(silent: true);
		// A stream save loads back as a byte array; passing outStream copies the same bytes into
		// it instead.
		Assert.Equal(new byte[] { 7, 8, 9 }, SaveLoad.GetAndClearLastLoadedObject<byte[]>());
		var copy = new MemoryStream();
		Assert.Equal(Result.Load | Result.Success, SaveLoad.Load(outStream: copy, silent: true));
		Assert.Equal(new byte[] { 7, 8, 9 }, copy.ToArray());
	}

	[Fact]
	public void RetainAndRelease_CountAndGuardUsage()
	{
		// Before any Retain, Save throws while DataSavedInSlot just answers false.
		Assert.Throws<InvalidOperationException>(() => Save(1));
		Assert.False(SaveLoad.DataSavedInSlot());
		Assert.Throws<ArgumentOutOfRangeException>(() => SaveLoad.Retain(0));
		Assert.Throws<ArgumentOutOfRangeException>(() => SaveLoad.Retain(11));
		Assert.False(SaveLoad.initialised);

		Retain();
		// A second Retain only raises the count and reports Init instead of Metadata.
		Assert.Equal(Result.Init | Result.Success, Retain());
		Assert.Throws<ArgumentOutOfRangeException>(() => SaveLoad.Load(slot: 2));
		Assert.Throws<ArgumentNullException>(() => Save(null));
		// Two retains were taken, so the first release keeps SaveLoad initialised; the third
		// release is an over-release, and it does not throw.
		SaveLoad.Release(true);
		Assert.True(SaveLoad.initialised);
		SaveLoad.Release(true);
		Assert.False(SaveLoad.initialised);
		SaveLoad.Release(true);
		Retain();
		Assert.True(SaveLoad.initialised);
		SaveLoad.Release(true);
		Assert.False(SaveLoad.initialised);

		// Outside play mode nothing dispatches a worker's result, so a threaded Retain runs unthreaded.
		Assert.Equal(Result.Metadata | Result.Success, SaveLoad.Retain(2, silent: true));
		Assert.False(SaveLoad.busy);
	}

	[Fact]
	public void FakeFailures_ReturnTheirResults()
	{
		var got = Result.None;
		// With metadata failing, Retain reports Init as well and leaves SaveLoad uninitialised, so
		// the next Retain starts over.
		SaveLoad.fakeMetadataFailureFunc = () => true;
		var failed = Result.Init | Result.Metadata | Result.Failure | Result.Subsystem;
		Assert.Equal(failed, Retain(r => got = r));
		Assert.Equal(failed, got);
		Assert.False(SaveLoad.initialised);
		SaveLoad.fakeMetadataFailureFunc = null;

		Retain();
		// With both save fakes set, success wins: the result has no Metadata flag and nothing is
		// written, since the slot stays empty.
		SaveLoad.fakeSaveSuccessFunc = () => true;
		SaveLoad.fakeSaveFailureFunc = () => true;
		Assert.Equal(Result.Save | Result.Success, Save(1));
		Assert.False(SaveLoad.DataSavedInSlot());
		SaveLoad.fakeSaveSuccessFunc = null;
		Assert.Equal(Result.Save | Result.Failure | Result.Subsystem, Save(1));
		SaveLoad.fakeSaveFailureFunc = null;
		// A real save, so the loads below have data once the fakes stop firing.
		Save(1);

		// Each fake answers true once and then false, so three loads see MissingData, then
		// Subsystem, then the real data; MissingData wins when both are true.
		bool missing = true, broken = true;
		SaveLoad.fakeMissingDataFunc = () => { var r = missing; missing = false; return r; };
		SaveLoad.fakeLoadFailureFunc = () => { var r = broken; broken = false; return r; };
		Assert.Equal(Result.Load | Result.Failure | Result.MissingData, SaveLoad.Load(silent: true));
		Assert.Equal(Result.Load | Result.Failure | Result.Subsystem, SaveLoad.Load(silent: true));
		Assert.Equal(Result.Load | Result.Success, SaveLoad.Load(silent: true));

		SaveLoad.fakeDeleteFailureFunc = () => true;
		// The faked delete failure leaves the slot's data in place.
		Assert.Equal(Result.Delete | Result.Failure | Result.Subsystem, SaveLoad.Delete(silent: true));
		Assert.True(SaveLoad.DataSavedInSlot());
	}

	[Fact]
	public void CorruptedFiles_FailWithoutBreakingTheSlots()
	{
		// Files are written into SaveLoad's folder before Retain, so Retain finds them there.
		var folder = Path.Combine(dir, SaveLoad.folderName);
		Directory.CreateDirectory(folder);
		// Slot1 holds slot 0's data, as the backup tests' file names show; metadata still loads,
		// and the default-slot load reports CorruptedData.
		File.WriteAllBytes(Path.Combine(folder, "Slot1"), new byte[] { 1, 0xFF });
		Assert.Equal(Result.Metadata | Result.Success, Retain());
		Assert.Equal(Result.Load | Result.Failure | Result.CorruptedData, SaveLoad.Load(silent: true));
		SaveLoad.Release(true);

		File.WriteAllBytes(Path.Combine(folder, "Meta"), new byte[] { 0xFF });
		// An unreadable Meta file fails Retain but leaves SaveLoad usable: GetMetadata returns
		// false instead of throwing, and ResetMetadata lets the next save store metadata again.
		Assert.Equal(Result.Metadata | Result.Failure | Result.Subsystem, Retain());
		var meta = default(SaveLoad.Metadata);
		Assert.False(SaveLoad.GetMetadata(ref meta));
		Assert.False(SaveLoad.DataSavedInSlot());
		SaveLoad.ResetMetadata();
		Assert.Equal(Result.Metadata | Result.Save | Result.Success, Save(1));
	}

	[Fact]
	public void ResultHelpers_ReadTheFlags()
	{
		var corrupt = Result.Save | Result.Failure | Result.Subsystem;
		var missing = Result.Load | Result.Failure | Result.MissingData;
		// A Subsystem failure counts as corrupted but MissingData does not; Is answers true when
		// any of the flags it is given is set.
		Assert.True(corrupt.IsCorrupted());
		Assert.False(missing.IsCorrupted());
		Assert.True(missing.Failed());
		Assert.False(missing.Succeeded());
		Assert.True((Result.Save | Result.Failure).Is(Result.Success, Result.Failure));
		Assert.False(corrupt.ResultedIn(Result.Load, Result.Success));
		Assert.True(missing.Completed());
		// Pending marks a result that has not completed.
		Assert.False((Result.Save | Result.Pending).Completed());
		Assert.False(Result.None.Exists());
	}
}
