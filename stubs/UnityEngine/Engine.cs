// Stand-in for UnityEngine's host services (Debug, Time, Application, Input, Screen, PlayerPrefs, Resources, coroutines, attributes) for this project's scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class Debug
	{
		static void Write(string level, object message) { Console.WriteLine(level + message); }
		public static void Log(object message) { Write("[Log] ", message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Write("[Warning] ", message); }
		public static void LogError(object message) { Write("[Error] ", message); }
		public static void LogException(Exception exception) { Write("[Exception] ", exception); }
		/// <summary>
		/// Draws nothing here; Unity draws the ray as a line in the Scene view while in the Editor.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir) {}
		/// <summary>
		/// Does nothing here; Unity pauses play mode in the Editor.
		/// </summary>
		public static void Break() {}
	}

	public static class Time
	{
		static float frameDelta;
		internal static bool inFixedStep;

		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta * timeScale; } }
		/// <summary>
		/// Unlike Unity, which smooths the frame time, this returns the same value as deltaTime.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		/// <summary>
		/// Stays at the frame's time inside a fixed step; Unity's Time.time returns fixedTime
		/// there.
		/// </summary>
		public static float time { get; private set; }
		public static float fixedTime { get; internal set; }
		/// <summary>
		/// Sums the deltas given to BeginFrame instead of reading the wall clock as Unity does.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static float timeScale { get; set; } = 1f;

		internal static void BeginFrame(float delta)
		{
			frameDelta = delta;
			time += delta * timeScale;
			realtimeSinceStartup += delta;
		}
	}

	public enum RuntimePlatform { WindowsEditor, WindowsPlayer, Android }

	public static class Application
	{
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
		public static bool isPlaying { get; set; }
		/// <summary>
		/// Only stored here; Unity uses it to cap the frame rate.
		/// </summary>
		public static int targetFrameRate { get; set; }
		/// <summary>
		/// Settable here and defaulting to a local application data folder; in Unity it is
		/// read-only and set by the engine.
		/// </summary>
		public static string persistentDataPath { get; set; } = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PuzzleGame");
		public static string loadedLevelName { get { return SceneLoader.loadedName; } }
		public static void LoadLevel(string name) { LoadLevel(SceneLoader.IndexOf(name)); }
		public static void LoadLevel(int index) { SceneLoader.Request(index); }
		public static AsyncOperation LoadLevelAsync(string name) { return LoadLevelAsync(SceneLoader.IndexOf(name)); }
		public static AsyncOperation LoadLevelAsync(int index) { return SceneLoader.Request(index); }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Gives the operating system's version string, not the device model that Unity reports.
		/// </summary>
		public static string deviceModel { get { return Environment.OSVersion.ToString(); } }
		public static string deviceName { get { return Environment.MachineName; } }
	}

	public static class Screen
	{
		/// <summary>
		/// Only stored here; Unity hides and locks the real cursor when this is set.
		/// </summary>
		public static bool lockCursor { get; set; }
	}

	public enum KeyCode { None = 0, Space = 32, Escape = 27, F = 102, JoystickButton7 = 337 }

	// The host sets the state; Down/Up edges last the one frame after the change.
	public static class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<string> held = new HashSet<string>(), now = new HashSet<string>(), before = new HashSet<string>();
		static string[] joystickNames = new string[0];

		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		public static void SetButton(string buttonName, bool down) { Set("button:" + buttonName, down); }
		public static void SetKey(KeyCode key, bool down) { Set("key:" + key, down); }
		public static void SetMouseButton(int button, bool down) { Set("mouse:" + button, down); }
		public static void SetJoystickNames(params string[] names) { joystickNames = names; }
		static void Set(string id, bool down) { if (down) held.Add(id); else held.Remove(id); }

		internal static void BeginFrame()
		{
			before.Clear(); before.UnionWith(now);
			now.Clear(); now.UnionWith(held);
		}
		static bool Held(string id) { return now.Contains(id); }
		static bool Down(string id) { return now.Contains(id) && !before.Contains(id); }
		static bool Up(string id) { return !now.Contains(id) && before.Contains(id); }

		/// <summary>
		/// Names never set read as 0 here, and buttons never set read as not held; Unity throws for
		/// names missing from the Input Manager. GetAxis is unsmoothed here, like GetAxisRaw, while
		/// Unity smooths keyboard axes.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
		public static bool GetButton(string buttonName) { return Held("button:" + buttonName); }
		public static bool GetButtonDown(string buttonName) { return Down("button:" + buttonName); }
		public static bool GetButtonUp(string buttonName) { return Up("button:" + buttonName); }
		public static bool GetKey(KeyCode key) { return Held("key:" + key); }
		public static bool GetKeyDown(KeyCode key) { return Down("key:" + key); }
		public static bool GetKeyUp(KeyCode key) { return Up("key:" + key); }
		public static bool GetMouseButton(int button) { return Held("mouse:" + button); }
		public static bool GetMouseButtonDown(int button) { return Down("mouse:" + button); }
		public static bool GetMouseButtonUp(int button) { return Up("mouse:" + button); }
		public static string[] GetJoystickNames() { return joystickNames; }
	}

	// Kept in a file under Application.persistentDataPath, written on every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, int> ints;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, int> Ints
		{
			get {
				if (ints == null || loadedFrom != FilePath) {
					loadedFrom = FilePath;
					ints = new Dictionary<string, int>();
					if (File.Exists(FilePath))
						foreach (var line in File.ReadAllLines(FilePath)) {
							int tab = line.LastIndexOf('\t');
							if (tab > 0) ints[line.Substring(0, tab)] = int.Parse(line.Substring(tab + 1));
						}
				}
				return ints;
			}
		}

		public static bool HasKey(string key) { return Ints.ContainsKey(key); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { int v; return Ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Ints[key] = value; Save(); }
		public static void DeleteAll() { Ints.Clear(); Save(); }
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, Ints.Select(p => p.Key + "\t" + p.Value).ToArray());
		}
	}

	// Loads from the Resources folder beside the program: text files as TextAsset, images as Texture2D, and a JSON file as
	// an object of the type its "$type" names (or the type asked for), its object fields given as resource paths.
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object obj;
			if (!loaded.TryGetValue(path, out obj)) {
				obj = LoadFile(path, systemTypeInstance);
				if (obj != null) loaded[path] = obj;
			}
			return systemTypeInstance.IsInstanceOfType(obj) ? obj : null;
		}

		static Object LoadFile(string path, Type type)
		{
			var full = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path);
			var dir = Path.GetDirectoryName(full);
			var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
			if (file == null) return null;
			Object obj;
			switch (Path.GetExtension(file).ToLowerInvariant()) {
				case ".png": case ".jpg":
					var tex = new Texture2D(2, 2);
					tex.LoadImage(File.ReadAllBytes(file));
					obj = tex;
					break;
				case ".json":
					var json = JObject.Parse(File.ReadAllText(file));
					var typeName = (string)json["$type"];
					var t = typeName == null ? type : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(x => x != null);
					json.Remove("$type");
					obj = (Object)Activator.CreateInstance(t, true);
					var serializer = new JsonSerializer();
					serializer.Converters.Add(new ResourcePathConverter());
					serializer.Populate(json.CreateReader(), obj);
					break;
				default:
					obj = new TextAsset(File.ReadAllText(file));
					break;
			}
			obj.name = Path.GetFileName(path);
			return obj;
		}

		class ResourcePathConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return reader.Value == null ? null : Load((string)reader.Value, objectType);
			}
			public override bool CanWrite { get { return false; } }
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
		}
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// Needs a new() constraint that Unity's does not, and only calls the constructor; Unity
		/// also runs the object's Awake and OnEnable.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public class YieldInstruction {}
	public sealed class WaitForSeconds : YieldInstruction
	{
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
		internal readonly float seconds;
	}
	public sealed class WaitForFixedUpdate : YieldInstruction {}
	public sealed class WaitForEndOfFrame : YieldInstruction {}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	[AttributeUsage(AttributeTargets.Field)] public abstract class PropertyAttribute : Attribute { public int order { get; set; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute {}
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute {}
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : PropertyAttribute
	{
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
		public readonly string tooltip;
	}
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : PropertyAttribute
	{
		public HeaderAttribute(string header) { this.header = header; }
		public readonly string header;
	}
	[AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : PropertyAttribute
	{
		public SpaceAttribute(float height) { this.height = height; }
		public readonly float height;
	}
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : PropertyAttribute
	{
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
		public readonly float min, max;
	}
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public Type m_Type0;
	}
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute {}
	[AttributeUsage(AttributeTargets.Class)] public sealed class SelectionBaseAttribute : Attribute {}
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute
	{
		public ContextMenu(string itemName) { menuItem = itemName; }
		public readonly string menuItem;
	}
}

namespace UnityEngine.SceneManagement
{
	// The scenes the host registers: a name, its build index (the order of registration) and the code that builds it.
	public static class SceneRegistry
	{
		internal static readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, Action>> scenes =
			new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, Action>>();

		public static void Register(string name, Action build)
		{
			scenes.Add(new System.Collections.Generic.KeyValuePair<string, Action>(name, build));
		}
	}
}
