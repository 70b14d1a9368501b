using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace Syvebex.Common
{
	/// <summary>
	/// A handy, built-in, cross-platform system for saving and loading persistent game data!
	/// </summary>

	// Initialisation
	public static partial class SaveLoad
	{
		/// <summary>
		/// Prepare and Flush add one to a slot, so -1 selects file 0, the metadata file, and slot n
		/// uses file n+1.
		/// </summary>
		private const int kMetadataSlot = -1;
		private static int retentions;
		private static int slotQty;
		/// <summary>
		/// These volatile fields carry a request's arguments to the worker thread. They are written
		/// before signalToThread is set.
		/// </summary>
		private static volatile ResultHandler handleResult;
		private static volatile Metadata[] metadata;
		private static volatile int slot;
		private static volatile object dataObject;
		private static volatile bool silent;
		private static volatile bool log;
		/// <summary>Override to change buffer size.</summary>
		public static volatile byte[] streamBuffer;
		public static volatile Stream outStream;

		/// <summary>
		/// Reference count. Each Retain needs a matching Release, and teardown happens only when
		/// the count returns to zero.
		/// </summary>
		public static bool initialised => retentions > 0;
		public static bool busy { get; private set; }
		public static readonly string folderName = "Save Data";
		private static string folderPath;
		private static string[] filePaths;
		private static volatile string title;
		private static volatile string subtitle;
		private static volatile string details;
		private static volatile Texture2D icon;
		private static volatile byte[] iconData;
		private static Thread thread;
		private static AutoResetEvent signalToThread;
		private static AutoResetEvent signalToDispatchRoutine;
		private static volatile Result threadFlags;
		private static BinaryReader[] fileReaders;
		private static BinaryWriter[] fileWriters;

		/// <summary>
		/// Put this on a scene object so that worker-thread results reach their handlers from the
		/// main thread every frame.
		/// </summary>
		public class DispatchRunner : MonoBehaviour
		{
			void Update()
			{
				SaveLoad.RunDispatch();
			}
		}

		/// <summary>
		/// Retain SaveLoad. Must be called before using SaveLoad, as this is where SaveLoad gets initialised.
		/// Call Release() to go around your intialising call, similar to disposable objects.
		/// </summary>
		/// <param name="slotQty">
		/// Number of save slots (1 to 10).
		/// </param>
		/// <param name="handleResultIn">
		/// Optional function to accept the result of the asynchronously-called subsystem.
		/// </param>
		/// <param name="unthreaded">
		/// Forces unthreaded operations.
		/// </param>
		/// <param name="silent">
		/// Silence debugging.
		/// </param>
		/// <param name="log">
		/// Log debugging.
		/// </param>
		/// <param name="basePath">
		/// For debugging (if path lengths are too long). When left null, default location is used.
		/// </param>
		public static Result Retain(int slotQty = 1, ResultHandler handleResultIn = null, bool unthreaded = false,
			bool silent = false, bool log = false, string basePath = null)
		{
			if (slotQty < 1 || slotQty > 10)
				throw new ArgumentOutOfRangeException("slotQtyIn");

			// DispatchRunner.Update does not run outside play mode, so the metadata result would
			// never be dispatched and SaveLoad would stay busy.
			if (!Application.isPlaying) unthreaded = true;

			// The count goes up before the check. Because of that, even these early returns need a
			// matching Release. Only the first retain initialises.
			if (retentions++ > 0 || busy)
				return Dispatch(Result.Init | Result.Success, handleResultIn);

			try
			{
				// Need to initialise Serializer as it's used by SaveLoad.
				Serializer.Retain(silent);
				// If this throws, the catch below calls Release, which undoes the retention and
				// the Serializer retain.
				SubInit(slotQty, basePath, unthreaded);
				SaveLoad.slotQty = slotQty;
				SaveLoad.streamBuffer = new byte[4096];

				if (!silent) Debug.Log("SaveLoad initialised.");

				// If mocking metadata failure, skip retrieving metadata to get a mock failure instead (handles MissingData too
				// as files won't exist yet).
				if (fakeMetadataFailure)
				{
					// Undoes the retention so initialised stays false and a later Retain tries
					// again.
					Release(false);
					return Dispatch(Result.Init | Result.Metadata | Result.Failure | Result.Subsystem, handleResultIn);
				}

				// Initial meatadata load.
				return SubInitMetadata(handleResultIn, unthreaded, silent, log);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);

				Release(silent);

				return Dispatch(Result.Init | Result.Metadata | Result.Failure | Result.Subsystem, handleResultIn);
			}
		}

		public static void Release(bool silent = false)
		{
			// Stops the count from going negative.
			if (retentions == 0)
			{
				Debug.LogError("SaveLoad over-released!");
				return;
			}

			if (--retentions > 0)
				return;

			metadata = null;
			SubRelease();
			Serializer.Release(silent);
			slotQty = 0;
			streamBuffer = null;
			busy = false;

			if (!silent) Debug.Log("SaveLoad cleaned up.");
		}

		public static void ResetMetadata()
		{
			ValidateUsage();
			// This only clears memory. Saved files are left alone, and every slot reads as not
			// existing.
			metadata = new Metadata[slotQty];
		}

		public static bool GetMetadata(ref Metadata metadataOut, int slot = 0)
		{
			ValidateUsage(slot);

			// Metadata is null while a threaded initial load is pending, or after it failed.
			if (metadata == null) return false;
			if (!metadata[slot].exists) return false;

			metadataOut = metadata[slot];

			return true;
		}

		public static bool DataSavedInSlot(int slot = 0)
		{
			try
			{
				ValidateUsage(slot);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return false;
			}

			return metadata != null && metadata[slot].exists;
		}
	}

	// Usage and utility
	public static partial class SaveLoad
	{
		#region ENUM: Result
		/// <summary>
		/// The result of an asynchronously (or synchronously in some instances) called subsystem. Check
		/// the return flags for potential corruption, pending operations or missing data.
		/// </summary>
		[Flags] public enum Result
		{
			/// <summary>
			/// Each value is its own bit so results can be combined. For example,
			/// Save|Failure|Subsystem is 8+128+512 = 648.
			/// </summary>
			None				= 0 << 0,
			Pending				= 1 << 0,
			Init				= 1 << 1,
			Metadata			= 1 << 2,
			Save				= 1 << 3,
			Load				= 1 << 4,
			Delete				= 1 << 5,
			Success				= 1 << 6,
			Failure				= 1 << 7,
			Busy				= 1 << 8,
			Subsystem			= 1 << 9,
			MissingData			= 1 << 10,
			CorruptedData		= 1 << 11,
			InsufficientSpace	= 1 << 12,
			Cancelled			= 1 << 13
		}
		#endregion

		#region DELEGATE: OnResult
		/// <summary>
		/// Create and subscribe to a function with this signature (a ResultHandler), to accept the result of an
		/// asynchronous call to SaveLoad's subsystem later on (once it's finished).
		/// </summary>
		public delegate void ResultHandler(Result result);
		#endregion

		#region PROPERTY: OneTime Fake<>Failure
		public static Func<bool> fakeMetadataFailureFunc;
		/// <summary>
		/// Each check calls the func again. A func that returns true only once gives a single faked
		/// failure.
		/// </summary>
		public static bool fakeMetadataFailure => fakeMetadataFailureFunc != null ? fakeMetadataFailureFunc() : false;

		public static Func<bool> fakeSaveFailureFunc;
		public static bool fakeSaveFailure => fakeSaveFailureFunc != null ? fakeSaveFailureFunc() : false;

		public static Func<bool> fakeSaveSuccessFunc;
		public static bool fakeSaveSuccess => fakeSaveSuccessFunc != null ? fakeSaveSuccessFunc() : false;

		public static Func<bool> fakeLoadFailureFunc;
		public static bool fakeLoadFailure => fakeLoadFailureFunc != null ? fakeLoadFailureFunc() : false;

		public static Func<bool> fakeMissingDataFunc;
		public static bool fakeMissingData => fakeMissingDataFunc != null ? fakeMissingDataFunc() : false;

		public static Func<bool> fakeDeleteFailureFunc;
		public static bool fakeDeleteFailure => fakeDeleteFailureFunc != null ? fakeDeleteFailureFunc() : false;
		#endregion

		#region FUNCTION: ValidateUsage
		/// <summary>
		/// Checks run in this order: initialised, then not busy, then slot in range 0 to slotQty-1.
		/// </summary>
		private static void ValidateUsage(int slot = 0)
		{
			if (!initialised)
				throw new InvalidOperationException("SaveLoad must be initialised before use.");

			if (busy)
				throw new InvalidOperationException("SaveLoad is busy.");

			if (slot < 0 || slot >= slotQty)
				throw new ArgumentOutOfRangeException("slot");
		}
		#endregion

		#region FUNCTION: Header management

		/// <summary>
		/// Used to store and retrieve data in save slots' headers.
		/// </summary>
		public struct DataHeader
		{
			/// <summary>
			/// Optional title (e.g.: "Awesome Game!").
			/// </summary>
			public string title;
			/// <summary>
			/// Optional subtitle (e.g.: "Act 3: Final Challenge").
			/// </summary>
			public string subtitle;
			/// <summary>
			/// Optional details (e.g.: "Big metadata").
			/// </summary>
			public string details;

			/// <summary>
			/// Optional Texture2D to set a thumbnail for a save (e.g.: A screenshot or funny meme!).
			/// Encoded to PNG when saving.
			/// </summary>
			[NonSerialized] public Texture2D icon;

			/// <summary>
			/// Internal icon data (PNG or JPG). Mainly used by the system internally, to spare the platform
			/// from constant decoding.
			/// </summary>
			[SerializeField] byte[] _iconData;

			public DataHeader(string title = null, string subtitle = null, string details = null, Texture2D icon = null)
			{
				this.title		= title;
				this.subtitle	= subtitle;
				this.details	= details;
				this.icon		= icon;
				_iconData		= null;
			}

			public void EncodeIcon()
			{
				// Called on the calling thread, so the worker thread only handles PNG bytes.
				_iconData = icon != null ? icon.EncodeToPNG() : null;
			}

			public void DecodeIcon()
			{
				if (_iconData == null)
				{
					icon = null;
					return;
				}

				// The 0x0 size is a placeholder. LoadImage resizes the texture to fit the image.
				icon = new Texture2D(0, 0);
				bool result = icon.LoadImage(_iconData);

				if (!result)
					throw new FormatException();
			}

			public byte[] iconData
			{
				get { return _iconData; }
				set { _iconData = value; }
			}
		}
		#endregion

		#region STRUCT: SlotMetadata
		/// <summary>
		/// Returned when loading metadata.
		/// Type is used to resolve whether or not there exists save data to load.
		/// </summary>
		public struct Metadata
		{
			/// <summary>
			/// default(Metadata) has exists false, so a new array means every slot is empty.
			/// </summary>
			public bool exists;
			public DataHeader header;
			public DateTime saveTime;
		}
		#endregion
	}

	// Savin' and loadin'
	public static partial class SaveLoad
	{
		#region FUNCTION: Save
		/// <summary>
		/// Saves the data object provided to an optionally specified slot.
		/// This function is non-blocking if SaveLoad was initialised as non-unthreaded.
		/// </summary>
		/// <param name="header">Header is stored in the metadata. Set header.icon to serialise an icon, or header.title to set a name etc. Automatically handles storing the save timestamp.</param>
		/// <param name="dataObject">Serialisable object to save, or a Stream object to save data you'd like to process and encrypt/encode yourself.</param>
		/// <param name="handleResult">Optional function to accept the result of the asynchronously-called subsystem.</param>
		/// <param name="slot">Optional slot to save to (0, if omitted).</param>
		/// <param name="unthreaded">Normally debug only. Forces use of unthreaded dispatch.</param>
		/// <param name="silent">Silence debugging.</param>
		/// <param name="log">Log debugging.</param>
		public static Result Save(DataHeader header, object dataObject, ResultHandler handleResult = null,
			int slot = 0, bool unthreaded = false, bool silent = false, bool log = false)
		{
			if (dataObject == null) throw new ArgumentNullException("dataObjectIn");
			ValidateUsage(slot);

			// The success fake is checked first, so it wins if both fakes are on.
			if (fakeSaveSuccess) return Dispatch(Result.Save | Result.Success, handleResult);
			if (fakeSaveFailure) return Dispatch(Result.Save | Result.Failure | Result.Subsystem, handleResult);
			
			// DispatchRunner.Update does not run outside play mode, so a threaded result would
			// never be dispatched.
			if (!Application.isPlaying) unthreaded = true;

			try
			{
				return SubSave(header, dataObject, handleResult, slot, unthreaded, silent, log);
			}
			catch (Exception exception)
			{
				// SendToThread may have set busy before the failure. Without clearing it, every
				// later call would be rejected.
				busy = false;
				Debug.LogException(exception);
				return Dispatch(Result.Save | Result.Failure | Result.Subsystem, handleResult);
			}
		}
		#endregion

		#region FUNCTION: Load
		/// <summary>
		/// Loads data (which can be retrieved with SaveLoad.GetAndClearLastLoadedObject()) from an
		/// optionally specified slot.
		/// </summary>
		/// <param name="handleResult">Optional callback to accept the result of the asynchronously-called subsystem.</param>
		/// <param name="outStream">Optional stream to copy the loaded data into.</param>
		public static Result Load(ResultHandler handleResult = null, int slot = 0, Stream outStream = null,
			bool unthreaded = false, bool silent = false, bool log = false)
		{
			ValidateUsage(slot);

			if (fakeMissingData) return Dispatch(Result.Load | Result.Failure | Result.MissingData, handleResult);
			if (fakeLoadFailure) return Dispatch(Result.Load | Result.Failure | Result.Subsystem, handleResult);

			if (!Application.isPlaying) unthreaded = true;

			try
			{
				return SubLoad(handleResult, slot, outStream, unthreaded, silent, log);
			}
			catch (Exception exception)
			{
				busy = false;
				Debug.LogException(exception);
				return Dispatch(Result.Load | Result.Failure | Result.Subsystem, handleResult);
			}
		}

		/// <summary>
		/// On a type mismatch the object is kept, so it can be fetched again with the right type.
		/// Stream saves load as byte[].
		/// </summary>
		public static T GetAndClearLastLoadedObject<T>() where T : class
		{
			if (dataObject == null)
				return null;

			T typedData = dataObject as T;

			if (typedData == null)
				return null;

			dataObject = null;

			return typedData;
		}
		#endregion

		#region FUNCTION: Delete
		public static Result Delete(ResultHandler handleResultIn = null, int slot = 0, bool unthreaded = false, bool silent = false, bool log = false)
		{
			ValidateUsage(slot);

			if (fakeDeleteFailure) return Dispatch(Result.Delete | Result.Failure | Result.Subsystem, handleResultIn);

			if (!Application.isPlaying) unthreaded = true;

			try
			{
				return SubDelete(handleResultIn, slot, unthreaded, silent, log);
			}
			catch (Exception exception)
			{
				busy = false;
				Debug.LogException(exception);
				return Dispatch(Result.Delete | Result.Failure | Result.Subsystem, handleResultIn);
			}
		}
		#endregion
	}

	// Utility extensions
	public static partial class SaveLoad
	{
		/// <summary>
		/// True if any of the given flags is set. Result.None adds no bits. For example,
		/// (Save|Failure).Is(Success, Failure) is true.
		/// </summary>
		public static bool Is(this Result result, Result check1, Result check2 = Result.None, Result check3 = Result.None) { return (result & (check1 | check2 | check3)) != 0; }

		public static bool ResultedIn(this Result result, Result check1, Result check2 = Result.None, Result check3 = Result.None) { return result.Is(check1, check2, check3); }

		public static bool Succeeded(this Result result) { return result.Is(Result.Success); }

		public static bool IsSuccess(this Result result) { return result.Is(Result.Success); }
		
		public static bool Failed(this Result result) { return result.Is(Result.Failure); }

		public static bool IsFailure(this Result result) { return result.Is(Result.Failure); }

		/// <summary>
		/// Any Failure that is not MissingData counts as corrupted, including Subsystem failures.
		/// </summary>
		public static bool IsCorrupted(this Result result) { return result.Is(Result.Failure) && !result.Is(Result.MissingData); }

		public static bool IsPending(this Result result) { return result.Is(Result.Pending); }

		public static bool IsNone(this Result result) { return result == Result.None; }

		/// <summary>
		/// Same test as Completed.
		/// </summary>
		public static bool Exists(this Result result) { return !result.IsPending() && !result.IsNone(); }

		public static bool DidNotComplete(this Result result) { return result.Is(Result.Pending); }

		public static bool WillCompleteLater(this Result result) { return result.Is(Result.Pending); }

		public static bool Completed(this Result result) { return !result.IsPending() && !result.IsNone(); }
	}

	// Threading & perform
	public static partial class SaveLoad
	{
		#region Utility Functions
		private static Result Dispatch(Result result, ResultHandler handleResult = null)
		{
			// A handler passed in the call takes priority. Otherwise the stored one is taken and
			// cleared so it fires only once.
			if (handleResult != null) handleResult(result);
			else if (SaveLoad.handleResult != null)
			{
				var handleResultOut = SaveLoad.handleResult;
				SaveLoad.handleResult = null;
				handleResultOut(result);
			}
			return result;
		}

		private static void SubInit(int slotQty, string basePath, bool unthreaded)
		{
			try
			{
				folderPath = Paths.Make(basePath, folderName);
				Directory.CreateDirectory(folderPath);

				// Index 0 is metadata and 1..slotQty are slots. For example, slotQty 3 gives Meta,
				// Slot1, Slot2, Slot3.
				filePaths			= new string[slotQty + 1];
				fileReaders			= new BinaryReader[filePaths.Length];
				fileWriters			= new BinaryWriter[filePaths.Length];
				filePaths[0]		= Paths.Make(folderPath, "Meta");
				
				int i = -1;
				while (++i < slotQty)
					filePaths[i + 1] = Paths.Make(folderPath, "Slot" + (i + 1));

				for (int n = 0; n < filePaths.Length; n++)
				{
					// The writer opens first with OpenOrCreate, so the file exists before the
					// reader's FileMode.Open. The share modes let both handles stay open together.
					fileWriters[n] = new BinaryWriter(new FileStream(filePaths[n], FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read));
					fileReaders[n] = new BinaryReader(new FileStream(filePaths[n], FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
				}

				if (!unthreaded)
				{
					signalToThread = new AutoResetEvent(false);
					signalToDispatchRoutine = new AutoResetEvent(false);
					thread = new Thread(Thread);
					// A background thread does not keep the process alive on exit.
					thread.IsBackground = true;
					thread.Start();
				}
			}
			catch (Exception exception)
			{
				// Closes any handles already opened before the exception is passed on.
				SubRelease();
				Debug.LogException(exception);
				throw exception;
			}
		}

		private static void SubRelease()
		{
			if (fileReaders != null)
				foreach (var reader in fileReaders)
					try { if (reader != null) reader.Close(); }
					catch (Exception exception) { Debug.LogException(exception); }

			if (fileWriters != null)
				foreach (var writer in fileWriters)
					try { if (writer != null) writer.Close(); }
					catch (Exception exception) { Debug.LogException(exception); }

			if (thread != null)
				thread.Abort();

			folderPath			= null;
			fileReaders			= null;
			fileWriters			= null;
			filePaths			= null;
			signalToThread		= null;
			signalToDispatchRoutine = null;
			thread				= null;
		}
		#endregion

		#region FUNCTION: SubInitMetadata
		private static Result SubInitMetadata(ResultHandler handleResultIn, bool unthreaded, bool silent, bool log)
		{
			// The unthreaded path decodes icons here. The threaded path decodes them in
			// RunDispatch on the main thread.
			if (unthreaded)
			{
				var result = ImmediateInitMetadata(silent, log);

				if (result.IsSuccess())
					try { DecodeAllIcons(); }
					catch {
						metadata = null;
						result = Result.Init | Result.Metadata | Result.Failure | Result.CorruptedData;
					}

				return Dispatch(result, handleResultIn);
			}
			else
				return SendToThread(Result.Metadata, handleResultIn, kMetadataSlot, silent, log);
		}
		#endregion

		#region FUNCTION: SubSave
		private static Result SubSave(DataHeader header, object dataObject, ResultHandler handleResult, int slot,
			bool unthreaded, bool silent, bool log)
		{
			header.EncodeIcon();

			if (unthreaded)
				return Dispatch(ImmediateSave(header.title, header.subtitle, header.details, header.icon,
					header.iconData, dataObject, slot, silent, log), handleResult);
			else
			{
				// The worker thread reads these after SendToThread signals it.
				title			= header.title;
				subtitle		= header.subtitle;
				details			= header.details;
				icon			= header.icon;
				iconData		= header.iconData;
				SaveLoad.dataObject = dataObject;
				return SendToThread(Result.Save, handleResult, slot, silent, log);
			}
		}
		#endregion

		#region FUNCTION: SubLoad
		private static Result SubLoad(ResultHandler handleResult, int slot, Stream outStream, bool unthreaded,
			bool silent, bool log)
		{
			if (unthreaded)
				return Dispatch(ImmediateLoad(slot, outStream, silent, log), handleResult);
			else
			{
				SaveLoad.outStream = outStream;
				return SendToThread(Result.Load, handleResult, slot, silent, log);
			}
		}
		#endregion

		#region FUNCTION: SubDelete
		private static Result SubDelete(ResultHandler handleResultIn, int slotIn, bool unthreaded,
			bool silent, bool log)
		{
			if (unthreaded)
				return Dispatch(ImmediateDelete(slotIn, silent, log), handleResultIn);
			else
				return SendToThread(Result.Delete, handleResultIn, slotIn, silent, log);
		}
		#endregion

		#region Thread Functions
		static BinaryReader PrepareReader(int slotIdx)
		{
			// Turns a slot into a file index, so -1 becomes the metadata file.
			slotIdx++;
			fileReaders[slotIdx].BaseStream.Position = 0;
			return fileReaders[slotIdx];
		}

		static BinaryWriter PrepareWriter(int slotIdx)
		{
			slotIdx++;
			fileWriters[slotIdx].Seek(0, SeekOrigin.Begin);
			return fileWriters[slotIdx];
		}

		static BinaryWriter FlushWriter(int slotIdx)
		{
			slotIdx++;
			// Truncates at the write position, so a shorter save leaves no bytes from an earlier,
			// longer one.
			fileWriters[slotIdx].BaseStream.SetLength(fileWriters[slotIdx].BaseStream.Position);
			fileWriters[slotIdx].Flush();
			return fileWriters[slotIdx];
		}

		private static void DecodeAllIcons()
		{
			int n = metadata.Length;
			while (--n >= 0)
			{
				// Metadata is a struct. The header is copied, decoded, then written back.
				var header = metadata[n].header;
				header.DecodeIcon();
				metadata[n].header = header;
			}
		}

		private static Result TryStartRead(BinaryReader fileReader, string path)
		{
			try
			{
				// An empty file counts as missing. SubInit creates files empty, so an unused slot
				// reports MissingData.
				return fileReader.BaseStream.Length > 0 ? Result.Success : Result.Failure | Result.MissingData;
			}
			catch (FileNotFoundException)
			{
				return Result.Failure | Result.MissingData;
			}
			catch (DirectoryNotFoundException)
			{
				return Result.Failure | Result.MissingData;
			}
			catch (IsolatedStorageException exception)
			{
				// The message prefix separates a missing file from other isolated-storage errors.
				return Result.Failure | (exception.Message.StartsWith("Could not find") ? Result.MissingData : Result.Subsystem);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				return Result.Failure | Result.Subsystem;
			}
		}
		#endregion

		#region Boosted Thread
		private static Result SendToThread(Result flags, ResultHandler handleResult, int slot, bool silent, bool log)
		{
			// Set first so ValidateUsage rejects new calls until RunDispatch clears it.
			busy = true;

			SaveLoad.handleResult		= handleResult;
			SaveLoad.slot				= slot;
			SaveLoad.silent				= silent;
			SaveLoad.log				= log;
			threadFlags					= flags;

			// Signals last, after every request field is written.
			signalToThread.Set();
			return flags | Result.Pending;
		}

		private static void SendToDispatch(Result result)
		{
			// threadFlags is reused to carry the result back to RunDispatch.
			threadFlags = result;
			signalToDispatchRoutine.Set();
		}

		private static void Thread()
		{
			while (true)
			{
				signalToThread.WaitOne();
				// Requests are single flags, so each case matches one exact value.
				switch (threadFlags)
				{
					case Result.Metadata:
						SendToDispatch(ImmediateInitMetadata(silent, log));
						break;
					case Result.Save:
						SendToDispatch(ImmediateSave(title, subtitle, details, icon, iconData, dataObject, slot, silent, log));
						break;
					case Result.Load:
						SendToDispatch(ImmediateLoad((int)slot, outStream, silent, log));
						break;
					case Result.Delete:
						SendToDispatch(ImmediateDelete(slot, silent, log));
						break;
				}
			}
		}
		#endregion

		#region THREADED FUNCTION: ImmediateInitMetadata
		private static Result ImmediateInitMetadata(bool silent, bool log)
		{
			var result = TryStartRead(fileReaders[0], filePaths[0]);

			// No metadata file means nothing has been saved yet. All slots start empty and this
			// counts as success.
			if (result.Is(Result.MissingData))
			{
				try { metadata = new Metadata[slotQty]; }
				catch { return Result.Metadata | Result.Failure | Result.Subsystem; }
				return Result.Metadata | Result.Success;
			}

			try
			{
				metadata = Serializer.DeserialiseFromReader<Metadata[]>(PrepareReader(kMetadataSlot), log);
				if (!silent) Debug.LogFormat("SaveLoad read from \"{0}\".", filePaths[0]);
			}
			catch
			{
				return Result.Metadata | Result.Failure | Result.Subsystem;
			}

			return Result.Metadata | Result.Success;
		}
		#endregion

		#region THREADED FUNCTION: ImmediateSave
		private static Result ImmediateSave(string title, string subtitle, string details,
			Texture2D icon, byte[] iconData, object dataObject, int slot, bool silent, bool log)
		{
			#region Serialise Data
			try
			{
				var nextDataWriter = PrepareWriter(slot);

				var dataAsStream = dataObject as Stream;

				if (dataAsStream != null)
				{
					// Marker byte: 0 means raw stream data, 1 means a serialised object.
					// ImmediateLoad reads it first.
					nextDataWriter.Write((byte)0);
					Misc.CopyTo(dataAsStream, nextDataWriter.BaseStream, streamBuffer);
				}
				else
				{
					nextDataWriter.Write((byte)1);
					Serializer.SerializeToWriter(dataObject, nextDataWriter, log);
				}

				FlushWriter(slot);
				if (!silent) Debug.LogFormat("SaveLoad wrote to \"{0}\".", filePaths[slot + 1]);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				return Result.Save | Result.Failure | Result.Subsystem;
			}
			#endregion

			#region Serialise Metadata
			// Metadata changes only after the data write succeeds.
			try
			{
				metadata[slot].exists			= true;
				metadata[slot].header.title		= title;
				metadata[slot].header.subtitle	= subtitle;
				metadata[slot].header.details	= details;
				metadata[slot].header.icon		= icon;
				metadata[slot].header.iconData	= iconData;
				metadata[slot].saveTime			= DateTime.Now;

				Serializer.SerializeToWriter(metadata, PrepareWriter(kMetadataSlot), log);
				FlushWriter(kMetadataSlot);
				if (!silent) Debug.LogFormat("SaveLoad wrote to \"{0}\".", filePaths[0]);
			}
			catch
			{
				return Result.Metadata | Result.Save | Result.Failure | Result.Subsystem;
			}
			#endregion

			return Result.Metadata | Result.Save | Result.Success;
		}
		#endregion

		#region THREADED FUNCTION: ImmediateLoad
		private static Result ImmediateLoad(int slot, Stream outStream, bool silent, bool log)
		{
			var result = TryStartRead(fileReaders[slot + 1], filePaths[slot + 1]);
			if (result.IsFailure()) return Result.Load | result;

			try
			{
				var nextDataReader	= PrepareReader(slot);

				// The marker byte is read first, so outStream gets only the payload.
				var dataIsStream	= nextDataReader.ReadByte() == 0;

				if (outStream != null)
				{
					Misc.CopyTo(nextDataReader.BaseStream, outStream, streamBuffer);
				}
				else if (dataIsStream)
				{
					// Minus one for the marker byte. For example, a 1025-byte file gives 1024
					// bytes.
					dataObject = nextDataReader.ReadBytes((int)nextDataReader.BaseStream.Length - 1);
				}
				else
				{
					dataObject = Serializer.DeserialiseFromReader<object>(nextDataReader, log);
				}

				if (!silent) Debug.LogFormat("SaveLoad read from \"{0}\".", filePaths[slot + 1]);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				return Result.Load | Result.Failure | Result.CorruptedData;
			}

			return Result.Load | Result.Success;
		}
		#endregion

		#region THREADED FUNCTION: ImmediateDelete
		private static Result ImmediateDelete(int slotIn, bool silent, bool log)
		{
			try
			{
				// Truncates the file to zero instead of removing it, so the open handles stay
				// valid and TryStartRead then reports MissingData.
				PrepareWriter(slotIn);
				FlushWriter(slotIn);
				if (!silent) Debug.LogFormat("SaveLoad deleted \"{0}\".", filePaths[slotIn + 1]);
			}
			catch (DirectoryNotFoundException)
			{
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				return Result.Delete | Result.Failure | Result.Subsystem;
			}

			try
			{
				// The slot is cleared even when the directory was missing.
				metadata[slotIn] = default(Metadata);

				var metadataWriter = PrepareWriter(kMetadataSlot);
				Serializer.SerializeToWriter(metadata, metadataWriter, log);
				FlushWriter(kMetadataSlot);
				if (!silent) Debug.LogFormat("SaveLoad wrote to \"{0}\".", filePaths[0]);
			}
			catch
			{
				return Result.Metadata | Result.Delete | Result.Failure | Result.Subsystem;
			}

			return Result.Metadata | Result.Delete | Result.Success;
		}
		#endregion

		#region Draining the Boosted Thread
		/// <summary>
		/// Hands the result of a threaded operation to its result handler on the calling thread.
		/// <para/>Call this regularly from the main thread, e.g. through a SaveLoad.DispatchRunner MonoBehaviour.
		/// </summary>
		public static void RunDispatch()
		{
			// WaitOne(0) polls without blocking. The auto-reset means each result is dispatched
			// only once.
			if (signalToDispatchRoutine == null || !signalToDispatchRoutine.WaitOne(0))
				return;

			var result = threadFlags;
			threadFlags = Result.None;
			busy = false;
			
			// Icons are decoded here, after the initial metadata load, because Texture2D is created
			// on the main thread.
			if (result == (Result.Metadata | Result.Success))
				try { DecodeAllIcons(); }
				catch {
					metadata = null;
					result = Result.Metadata | Result.Failure | Result.CorruptedData;
				}

			// No handler is passed, so the one stored by SendToThread receives the result.
			Dispatch(result);
		}
		#endregion
	}
}
