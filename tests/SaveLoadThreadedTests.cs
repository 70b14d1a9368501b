// J21 threaded: SaveLoad's worker results dispatched by DispatchRunner on the player loop, icons, usage errors, and BackupFiles to a local FTP server.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Syvebex.Common;
using UnityEngine;
using Xunit;
using Result = Syvebex.Common.SaveLoad.Result;

/// <summary>
/// In the same collection as the unthreaded tests, so turning isPlaying on here never overlaps with
/// them.
/// </summary>
[Collection(EngineStatics.Name)]
public class SaveLoadThreadedTests : IDisposable
{
	public class Data
	{
		public string name;
		public List<int> scores;
	}

	readonly string dir = Path.Combine(Path.GetTempPath(), "saveload-threaded-" + Guid.NewGuid().ToString("N"));
	readonly string savedPath = Application.persistentDataPath;
	/// <summary>
	/// Carries the DispatchRunner that passes worker results on during frames; Dispose destroys it.
	/// </summary>
	readonly GameObject runner;
	readonly List<Result> results = new List<Result>();
	/// <summary>
	/// Id of the thread running the test, which Handle compares against to show results come back
	/// to this thread and not the worker's.
	/// </summary>
	readonly int mainThread = Thread.CurrentThread.ManagedThreadId;

	public SaveLoadThreadedTests()
	{
		Application.persistentDataPath = dir;
		// In play mode threaded calls go to the worker and return Pending, and their results reach
		// handlers only when PlayerLoop runs frames.
		Application.isPlaying = true;
		runner = new GameObject("SaveLoad");
		runner.AddComponent<SaveLoad.DispatchRunner>();
	}

	public void Dispose()
	{
		while (SaveLoad.initialised) SaveLoad.Release(true);
		// Destroyed before isPlaying is cleared, in the order the constructor set them up,
		// reversed.
		UnityEngine.Object.DestroyImmediate(runner);
		Application.isPlaying = false;
		Application.persistentDataPath = savedPath;
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	void Handle(Result result)
	{
		// Handle runs inside PlayerLoop.Frame, so this checks the runner passes results back on
		// the test's own thread.
		Assert.Equal(mainThread, Thread.CurrentThread.ManagedThreadId);
		results.Add(result);
	}

	// Checks the call was handed to the worker, then runs frames until its result reaches Handle.
	Result Await(Result started, Result request)
	{
		// started is the value the call returned at once; it must be the request flag plus
		// Pending, with SaveLoad busy and no result delivered yet.
		Assert.Equal(request | Result.Pending, started);
		Assert.True(SaveLoad.busy);
		Assert.Empty(results);
		var clock = Stopwatch.StartNew();
		while (results.Count == 0) {
			// A 20-second limit turns a result that never arrives into a failure instead of a
			// hang.
			Assert.True(clock.Elapsed.TotalSeconds < 20, "no result dispatched");
			// Each frame lets the runner deliver any finished result; the short sleep leaves time
			// for the worker.
			PlayerLoop.Frame();
			Thread.Sleep(1);
		}
		// Three extra frames give a second result the chance to arrive, so Assert.Single fails if
		// the handler is called twice.
		PlayerLoop.Frames(3);
		Assert.False(SaveLoad.busy);
		var result = Assert.Single(results);
		// Cleared so the next Await starts from an empty list.
		results.Clear();
		return result;
	}

	Result Retain()
	{
		// Threaded, unlike the unthreaded tests' Retain, so it goes through Await.
		return Await(SaveLoad.Retain(2, Handle, silent: true), Result.Metadata);
	}

	Result Save(object data, int slot, string title = "Title", Texture2D icon = null)
	{
		// The subtitle Act 2 tells these headers apart from the unthreaded tests' Act 1.
		return Await(SaveLoad.Save(new SaveLoad.DataHeader(title, "Act 2", "details", icon), data, Handle, slot, silent: true), Result.Save);
	}

	static SaveLoad.Metadata Meta(int slot)
	{
		var meta = default(SaveLoad.Metadata);
		// Fails the test if the slot has no metadata.
		Assert.True(SaveLoad.GetMetadata(ref meta, slot));
		return meta;
	}

	static Bitmap Picture()
	{
		// A 3 by 2 bitmap in 32-bit ARGB, filled from the six values in rows: i % 3 is the column
		// and i / 3 the row, so i = 4 lands at (1, 1).
		var bmp = new Bitmap(3, 2, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		int[] argb = { unchecked((int)0xFFFF0000), unchecked((int)0xFF00FF00), unchecked((int)0xFF0000FF), unchecked((int)0x80FFFFFF), 0, unchecked((int)0xFF123456) };
		for (int i = 0; i < argb.Length; i++)
			bmp.SetPixel(i % 3, i / 3, System.Drawing.Color.FromArgb(argb[i]));
		return bmp;
	}

	static byte[] Png(Bitmap bmp)
	{
		// PNG bytes, the form Texture2D.LoadImage decodes.
		using (var stream = new MemoryStream()) {
			bmp.Save(stream, ImageFormat.Png);
			return stream.ToArray();
		}
	}

	static void AssertSamePixels(Bitmap expected, Texture2D texture)
	{
		Assert.Equal(expected.Width, texture.width);
		Assert.Equal(expected.Height, texture.height);
		// The texture is encoded back to PNG and decoded by System.Drawing, so both sides compare
		// as ARGB integers pixel by pixel.
		using (var got = new Bitmap(new MemoryStream(texture.EncodeToPNG())))
			for (int y = 0; y < expected.Height; y++)
				for (int x = 0; x < expected.Width; x++)
					Assert.Equal(expected.GetPixel(x, y).ToArgb(), got.GetPixel(x, y).ToArgb());
	}

	[Fact]
	public void SaveAndLoad_RunOnTheWorkerAndReachTheirHandlersThroughTheRunner()
	{
		Assert.Equal(Result.Metadata | Result.Success, Retain());

		Assert.Equal(Result.Metadata | Result.Save | Result.Success, Save(new Data { name = "Ann", scores = new List<int> { 4, 9 } }, 1));
		Assert.True(SaveLoad.DataSavedInSlot(1));

		Assert.Equal(Result.Load | Result.Success, Await(SaveLoad.Load(Handle, 1, silent: true), Result.Load));
		var loaded = SaveLoad.GetAndClearLastLoadedObject<Data>();
		Assert.Equal("Ann", loaded.name);
		Assert.Equal(new[] { 4, 9 }, loaded.scores);

		var copy = new MemoryStream();
		// A stream saved to slot 0; loading with copy writes the same bytes into it.
		Save(new MemoryStream(new byte[] { 1, 2, 3 }), 0);
		Assert.Equal(Result.Load | Result.Success, Await(SaveLoad.Load(Handle, 0, copy, silent: true), Result.Load));
		Assert.Equal(new byte[] { 1, 2, 3 }, copy.ToArray());

		// Outside play mode the runner never updates, so calls complete at once.
		Application.isPlaying = false;
		// With isPlaying off the call returns the final result, and Handle has already been called
		// once, since Await left results empty.
		Assert.Equal(Result.Load | Result.Success, SaveLoad.Load(Handle, 1, silent: true));
		Assert.Equal(Result.Load | Result.Success, Assert.Single(results));
		Assert.False(SaveLoad.busy);
	}

	[Fact]
	public void Metadata_FollowsThreadedSavesAndDeletesAndIsKeptOnDisk()
	{
		Retain();
		// before and after bracket both saves for the saveTime checks, including the one after the
		// restart.
		var before = DateTime.Now;
		Save("first", 0, "One");
		Save("second", 1, "Two");
		var after = DateTime.Now;
		Assert.Equal("One", Meta(0).header.title);
		Assert.Equal("Act 2", Meta(1).header.subtitle);
		Assert.InRange(Meta(1).saveTime, before, after);

		Assert.Equal(Result.Metadata | Result.Delete | Result.Success, Await(SaveLoad.Delete(Handle, 0, silent: true), Result.Delete));
		var meta = default(SaveLoad.Metadata);
		// A deleted slot has no metadata, while slot 1's header is unchanged.
		Assert.False(SaveLoad.GetMetadata(ref meta, 0));
		Assert.False(SaveLoad.DataSavedInSlot(0));
		Assert.Equal("Two", Meta(1).header.title);

		// After the restart the deletion is still there, and loading slot 0 reports MissingData
		// through the worker.
		SaveLoad.Release(true);
		Assert.Equal(Result.Metadata | Result.Success, Retain());
		Assert.False(SaveLoad.DataSavedInSlot(0));
		Assert.Equal("Two", Meta(1).header.title);
		Assert.Equal("details", Meta(1).header.details);
		Assert.InRange(Meta(1).saveTime, before, after);
		Assert.Equal(Result.Load | Result.Failure | Result.MissingData, Await(SaveLoad.Load(Handle, 0, silent: true), Result.Load));
	}

	[Fact]
	public void Icons_StayAfterThreadedCallsAndRoundTripThroughTheFiles()
	{
		using (var picture = Picture()) {
			// LoadImage sizes the empty texture from the PNG, giving it the bitmap's 3 by 2.
			var icon = new Texture2D(0, 0);
			Assert.True(icon.LoadImage(Png(picture)));
			Retain();
			Save("with icon", 0, icon: icon);
			Save("without icon", 1);
			// ImmediateSave keeps the decoded icon in memory after a save, and its bytes for the next metadata write.
			Assert.Same(icon, Meta(0).header.icon);
			Assert.Null(Meta(1).header.icon);
			// A load leaves the stored icon object as it is.
			Await(SaveLoad.Load(Handle, 0, silent: true), Result.Load);
			Assert.Same(icon, Meta(0).header.icon);

			SaveLoad.Release(true);
			Retain();
			// After the restart the icon is a new texture decoded from the files, so pixels are
			// compared instead of identity.
			AssertSamePixels(picture, Meta(0).header.icon);
			Assert.Null(Meta(1).header.icon);
		}
	}

	[Fact]
	public void Usage_IsRefusedWhileBusyOrUninitialised()
	{
		// Before Retain, BackupFiles and GetMetadata throw, while DataSavedInSlot only answers
		// false.
		Assert.Throws<InvalidOperationException>(() => SaveLoad.BackupFiles());
		var meta = default(SaveLoad.Metadata);
		Assert.Throws<InvalidOperationException>(() => SaveLoad.GetMetadata(ref meta));

		// The threaded Retain sets initialised at once but stays busy until the worker has read
		// the metadata, and every other call below is refused meanwhile.
		var started = SaveLoad.Retain(2, Handle, silent: true);
		Assert.True(SaveLoad.initialised);
		var busy = Assert.Throws<InvalidOperationException>(() => SaveLoad.Save(new SaveLoad.DataHeader(), 1, silent: true));
		Assert.Equal("SaveLoad is busy.", busy.Message);
		Assert.Throws<InvalidOperationException>(() => SaveLoad.Load(silent: true));
		Assert.Throws<InvalidOperationException>(() => SaveLoad.Delete(silent: true));
		Assert.Throws<InvalidOperationException>(() => SaveLoad.GetMetadata(ref meta));
		Assert.Throws<InvalidOperationException>(() => SaveLoad.ResetMetadata());
		Assert.Throws<InvalidOperationException>(() => SaveLoad.BackupFiles());
		Assert.False(SaveLoad.DataSavedInSlot());

		// A retain while busy only counts; its handler gets its result at once.
		var nested = Result.None;
		// The nested handler is not Handle, so results stays empty for the Await below.
		Assert.Equal(Result.Init | Result.Success, SaveLoad.Retain(2, r => nested = r, silent: true));
		Assert.Equal(Result.Init | Result.Success, nested);

		Assert.Equal(Result.Metadata | Result.Success, Await(started, Result.Metadata));
		// Save(1, 0) saves the integer 1 to slot 0.
		Assert.Equal(Result.Metadata | Result.Save | Result.Success, Save(1, 0));
	}

	// With the metadata unreadable, a threaded save or delete writes its data file but reports the metadata
	// failure, and the worker takes the next call.
	[Fact]
	public void FailedMetadata_SaveAndDeleteFailAndTheWorkerCarriesOn()
	{
		var folder = Path.Combine(dir, SaveLoad.folderName);
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(Path.Combine(folder, "Meta"), new byte[] { 0xFF });
		// Retain reports the unreadable metadata yet SaveLoad stays initialised, so the save and
		// delete below are accepted.
		Assert.Equal(Result.Metadata | Result.Failure | Result.Subsystem, Retain());
		Assert.Equal(Result.Metadata | Result.Save | Result.Failure | Result.Subsystem, Save(1, 0));
		Assert.Equal(Result.Metadata | Result.Delete | Result.Failure | Result.Subsystem,
			Await(SaveLoad.Delete(Handle, 1, silent: true), Result.Delete));
		// Loading slot 0 works, so the failing save did write its data file.
		Assert.Equal(Result.Load | Result.Success, Await(SaveLoad.Load(Handle, 0, silent: true), Result.Load));
	}

	[Fact]
	public void Release_KeepsTheWorkerUntilTheLastAndIgnoresOverRelease()
	{
		Retain();
		// While the worker is idle, a second Retain returns Init and Success at once, not Pending.
		Assert.Equal(Result.Init | Result.Success, SaveLoad.Retain(2, silent: true));
		SaveLoad.Release(true);
		Assert.True(SaveLoad.initialised);
		// One retain is left, so the worker still takes saves.
		Assert.Equal(Result.Metadata | Result.Save | Result.Success, Save(1, 0));
		SaveLoad.Release(true);
		Assert.False(SaveLoad.initialised);

		var output = new StringWriter();
		var console = Console.Out;
		// Console.Out is redirected to capture what the extra release writes, and put back in
		// finally even if the release throws.
		Console.SetOut(output);
		try { SaveLoad.Release(true); }
		finally { Console.SetOut(console); }
		Assert.Contains("SaveLoad over-released!", output.ToString());
		// Over-releasing writes its warning but no text containing Serializer.
		Assert.DoesNotContain("Serializer", output.ToString());

		Assert.Equal(Result.Metadata | Result.Success, Retain());
		// Slot 0's data from the save above is still found after the restart.
		Assert.True(SaveLoad.DataSavedInSlot(0));
	}
}

// Anonymous, writable FTP server (Debian's python3-pyftpdlib) on a free 127.0.0.1 port, serving a temporary folder.
public sealed class FtpServer : IDisposable
{
	/// <summary>
	/// Folder the server serves; it is deleted when the fixture is disposed.
	/// </summary>
	public readonly string root = Path.Combine(Path.GetTempPath(), "saveload-ftp-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Chosen once per fixture, and tests build ftp addresses from it.
	/// </summary>
	public readonly int port = FreePort();
	readonly Process process;
	/// <summary>
	/// Collects the server's stdout and stderr for the startup error; the lock is needed because
	/// the output events fire on other threads.
	/// </summary>
	readonly StringBuilder log = new StringBuilder();

	public FtpServer()
	{
		Directory.CreateDirectory(root);
		// The arguments set the bind address, the port, write access and the served folder.
		var start = new ProcessStartInfo("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d \"{1}\"", port, root)) {
			UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
		};
		process = Process.Start(start);
		process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
		process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();

		var clock = Stopwatch.StartNew();
		while (true) {
			try {
				// The first successful TCP connect means the server is listening, and the
				// constructor returns.
				using (new TcpClient("127.0.0.1", port)) return;
			} catch (SocketException) {
				if (process.HasExited || clock.Elapsed.TotalSeconds > 20) {
					// Dispose stops the process and removes the folder before the exception, which
					// carries the collected log.
					Dispose();
					lock (log) throw new InvalidOperationException("FTP server did not start (apt-get install -y python3-pyftpdlib):\n" + log);
				}
				Thread.Sleep(50);
			}
		}
	}

	public static int FreePort()
	{
		// Port 0 lets the system pick a free loopback port, which is read back and released.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public void Dispose()
	{
		// WaitForExit ensures the process has ended before its folder is deleted.
		if (!process.HasExited) process.Kill();
		process.WaitForExit();
		if (Directory.Exists(root)) Directory.Delete(root, true);
	}
}

[Collection(EngineStatics.Name)]
public class SaveLoadBackupTests : IClassFixture<FtpServer>, IDisposable
{
	readonly FtpServer ftp;
	readonly string dir = Path.Combine(Path.GetTempPath(), "saveload-backup-" + Guid.NewGuid().ToString("N"));
	readonly string savedPath = Application.persistentDataPath;
	/// <summary>
	/// The base address is static, so it is saved here and restored in Dispose.
	/// </summary>
	readonly string savedBase = SaveLoad.backupBasePath;

	public SaveLoadBackupTests(FtpServer ftp)
	{
		this.ftp = ftp;
		Application.persistentDataPath = dir;
		// Out of play mode, so BackupFiles has finished when it returns.
		Application.isPlaying = false;
	}

	public void Dispose()
	{
		while (SaveLoad.initialised) SaveLoad.Release(true);
		SaveLoad.backupBasePath = savedBase;
		Application.persistentDataPath = savedPath;
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	static void Save(object data, int slot)
	{
		// Unthreaded save with a title only; data and slot vary per test.
		SaveLoad.Save(new SaveLoad.DataHeader("Title"), data, slot: slot, silent: true);
	}

	// Checks the one batch folder under the base holds a copy of every save file, and removes it.
	void AssertOneCopy(string basePath, DateTime before, DateTime after)
	{
		string batch = Assert.Single(Directory.GetDirectories(basePath));
		// The batch folder name holds a day-month time stamp, the device name and the device model
		// in brackets.
		var name = Regex.Match(Path.GetFileName(batch), @"^(\d\d-\d\d \d\d-\d\d-\d\d) \((.*)\) \((.*)\)$");
		Assert.True(name.Success, batch);
		var time = DateTime.ParseExact(name.Groups[1].Value, "dd-MM HH-mm-ss", CultureInfo.InvariantCulture);
		// The name keeps only whole seconds, so the lower bound is rounded down: a before of
		// 12:00:05.7 becomes 12:00:05.
		Assert.InRange(time, before.AddTicks(-(before.Ticks % TimeSpan.TicksPerSecond)), after);
		Assert.Equal(SystemInfo.deviceName, name.Groups[2].Value);
		Assert.Equal(SystemInfo.deviceModel, name.Groups[3].Value);

		string local = Path.Combine(dir, SaveLoad.folderName);
		// All three files are expected even at the first backup, when only slot 0 has been saved.
		Assert.Equal(new[] { "Meta", "Slot1", "Slot2" }, Directory.GetFiles(batch).Select(Path.GetFileName).OrderBy(f => f));
		foreach (var file in Directory.GetFiles(batch))
			Assert.Equal(File.ReadAllBytes(Path.Combine(local, Path.GetFileName(file))), File.ReadAllBytes(file));
		// Removing the batch lets the next call find a single folder again.
		Directory.Delete(batch, true);
	}

	[Fact]
	public void BackupFiles_UploadsEverySaveFileIntoANewFolderUnderTheSetAddress()
	{
		// The backups folder lies under the server's root, which is where AssertOneCopy looks.
		SaveLoad.backupBasePath = string.Format("ftp://127.0.0.1:{0}/backups", ftp.port);
		SaveLoad.Retain(2, unthreaded: true, silent: true);
		Save("first", 0);

		var before = DateTime.Now;
		SaveLoad.BackupFiles();
		AssertOneCopy(Path.Combine(ftp.root, "backups"), before, DateTime.Now);

		// The base folder exists by now; the next backup still gets a folder of its own.
		Save(new MemoryStream(new byte[] { 5, 6 }), 1);
		before = DateTime.Now;
		SaveLoad.BackupFiles();
		AssertOneCopy(Path.Combine(ftp.root, "backups"), before, DateTime.Now);
	}

	[Fact]
	public void BackupFiles_LogsAndCarriesOnWhenTheServerIsUnreachable()
	{
		// Nothing listens on a fresh free port, so every upload fails.
		SaveLoad.backupBasePath = string.Format("ftp://127.0.0.1:{0}/backups", FtpServer.FreePort());
		SaveLoad.Retain(1, unthreaded: true, silent: true);
		Save(1, 0);

		var output = new StringWriter();
		var console = Console.Out;
		Console.SetOut(output);
		try { SaveLoad.BackupFiles(); }
		finally { Console.SetOut(console); }
		// Each failed copy only logs a warning; the backup still reports completion and the local
		// save is untouched.
		Assert.Contains("[Warning] Could not copy", output.ToString());
		Assert.Contains("SaveLoad files backup complete!", output.ToString());
		Assert.True(SaveLoad.DataSavedInSlot(0));
	}
}
