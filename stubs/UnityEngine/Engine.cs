// Stand-in for UnityEngine's host services (Debug, Time, Application, Input, Screen, PlayerPrefs, Resources, coroutines, attributes) for this project's scripts.
using System;
using System.Collections;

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
		public static void DrawRay(Vector3 start, Vector3 dir) {}
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) {}
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) {}
		public static void Break() {}
	}

	public static class Time
	{
		public static float deltaTime { get { throw new NotImplementedException(); } }
		public static float smoothDeltaTime { get { throw new NotImplementedException(); } }
		public static float fixedDeltaTime { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public static float time { get { throw new NotImplementedException(); } }
		public static float fixedTime { get { throw new NotImplementedException(); } }
		public static float realtimeSinceStartup { get { throw new NotImplementedException(); } }
		public static float timeScale { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	}

	public enum RuntimePlatform { WindowsEditor, WindowsPlayer, Android }

	public static class Application
	{
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
		public static bool isPlaying { get; set; }
		public static int targetFrameRate { get; set; }
		public static string persistentDataPath { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public static string loadedLevelName { get { throw new NotImplementedException(); } }
		public static void LoadLevel(string name) { throw new NotImplementedException(); }
		public static void LoadLevel(int index) { throw new NotImplementedException(); }
		public static AsyncOperation LoadLevelAsync(string name) { throw new NotImplementedException(); }
		public static AsyncOperation LoadLevelAsync(int index) { throw new NotImplementedException(); }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return Environment.OSVersion.ToString(); } }
		public static string deviceName { get { return Environment.MachineName; } }
	}

	public static class Screen
	{
		public static bool lockCursor { get; set; }
	}

	public enum KeyCode { None = 0, Space = 32, Escape = 27, F = 102, JoystickButton7 = 337 }

	public static class Input
	{
		public static float GetAxis(string axisName) { throw new NotImplementedException(); }
		public static float GetAxisRaw(string axisName) { throw new NotImplementedException(); }
		public static bool GetButton(string buttonName) { throw new NotImplementedException(); }
		public static bool GetButtonDown(string buttonName) { throw new NotImplementedException(); }
		public static bool GetButtonUp(string buttonName) { throw new NotImplementedException(); }
		public static bool GetKey(KeyCode key) { throw new NotImplementedException(); }
		public static bool GetKeyDown(KeyCode key) { throw new NotImplementedException(); }
		public static bool GetKeyUp(KeyCode key) { throw new NotImplementedException(); }
		public static bool GetMouseButton(int button) { throw new NotImplementedException(); }
		public static bool GetMouseButtonDown(int button) { throw new NotImplementedException(); }
		public static bool GetMouseButtonUp(int button) { throw new NotImplementedException(); }
		public static string[] GetJoystickNames() { throw new NotImplementedException(); }
	}

	public static class PlayerPrefs
	{
		public static bool HasKey(string key) { throw new NotImplementedException(); }
		public static int GetInt(string key) { throw new NotImplementedException(); }
		public static int GetInt(string key, int defaultValue) { throw new NotImplementedException(); }
		public static void SetInt(string key, int value) { throw new NotImplementedException(); }
		public static void DeleteAll() { throw new NotImplementedException(); }
		public static void Save() { throw new NotImplementedException(); }
	}

	public static class Resources
	{
		public static Object Load(string path) { throw new NotImplementedException(); }
		public static Object Load(string path, Type systemTypeInstance) { throw new NotImplementedException(); }
	}

	public class ScriptableObject : Object
	{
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
	public sealed class Coroutine : YieldInstruction {}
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
		public float progress { get { return isDone ? 1f : 0f; } }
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
