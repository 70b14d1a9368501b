// Stand-in for UnityEngine's rendering and display types (renderers, materials, textures, text, lights, gizmos): plain data, for this project's scripts.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public class Shader : Object {}

	public class Material : Object
	{
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		readonly Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();
		readonly HashSet<string> keywords = new HashSet<string>();
		internal Renderer instanceOwner;	// the renderer whose .material made this copy

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}
		public Material(Material source)
		{
			shader = source.shader;
			color = source.color;
			name = source.name;
			foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
			foreach (var kv in source.vectors) vectors[kv.Key] = kv.Value;
			foreach (var kv in source.matrices) matrices[kv.Key] = kv.Value;
			keywords.UnionWith(source.keywords);
		}

		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public Texture GetTexture(string name) { Texture t; return textures.TryGetValue(name, out t) ? t : null; }
		public void SetVector(string name, Vector4 value) { vectors[name] = value; }
		public Vector4 GetVector(string name) { Vector4 v; return vectors.TryGetValue(name, out v) ? v : Vector4.zero; }
		public void SetMatrix(string name, Matrix4x4 value) { matrices[name] = value; }
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[1];

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
		}

		// Reading material(s) gives this renderer its own copies of the shared materials, once.
		public Material material
		{
			get { return Instance(0); }
			set { sharedMaterial = value; }
		}
		public Material[] materials
		{
			get {
				var result = new Material[shared.Length];
				for (int i = 0; i < shared.Length; i++) result[i] = Instance(i);
				return result;
			}
		}

		Material Instance(int i)
		{
			if (i >= shared.Length) return null;
			Material m = shared[i];
			if (m == null || m.instanceOwner == this) return m;
			var copy = new Material(m) { name = m.name + " (Instance)", instanceOwner = this };
			shared[i] = copy;
			return copy;
		}
	}

	public class MeshRenderer : Renderer {}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	// Nothing is drawn here, so the line's points are not kept.
	public class LineRenderer : Renderer
	{
		public void SetPosition(int index, Vector3 position) {}
	}

	public class Mesh : Object {}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Texture : Object
	{
		protected Texture() {}
	}

	public class Texture2D : Texture
	{
		int[] argb;	// one 32-bit ARGB value a pixel, rows from the top

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			argb = new int[width * height];
		}

		public int width { get; private set; }
		public int height { get; private set; }

		public byte[] EncodeToPNG()
		{
			using (var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb)) {
				var data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				for (int y = 0; y < height; y++)
					Marshal.Copy(argb, y * width, data.Scan0 + y * data.Stride, width);
				bmp.UnlockBits(data);
				using (var stream = new MemoryStream()) {
					bmp.Save(stream, ImageFormat.Png);
					return stream.ToArray();
				}
			}
		}

		// Replaces the size and pixels with the decoded image; false (texture unchanged) when data is no image.
		public bool LoadImage(byte[] data)
		{
			Bitmap bmp;
			int w, h;
			try {
				bmp = new Bitmap(new MemoryStream(data));
				w = bmp.Width;	// Mono's GDI+ may only fail here on bad data
				h = bmp.Height;
			} catch (ArgumentException) {
				return false;
			}
			using (bmp) {
				var pixels = new int[w * h];
				var locked = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				for (int y = 0; y < h; y++)
					Marshal.Copy(locked.Scan0 + y * locked.Stride, pixels, y * w, w);
				bmp.UnlockBits(locked);
				width = w;
				height = h;
				argb = pixels;
			}
			return true;
		}
	}

	public class Sprite : Object {}

	public class Font : Object
	{
		public Material material { get; set; }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum TextAlignment { Left, Center, Right }

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
		public float characterSize { get; set; } = 1f;
		public float lineSpacing { get; set; } = 1f;
		public float offsetZ { get; set; }
		public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
		public TextAlignment alignment { get; set; } = TextAlignment.Left;
		public float tabSize { get; set; } = 4f;
		public bool richText { get; set; } = true;
		public Color color { get; set; } = Color.white;
	}

	public class GUIText : Behaviour
	{
		Material mat;

		public string text { get; set; } = "";
		public Material material
		{
			get { if (mat == null) mat = new Material((Shader)null); return mat; }
			set { mat = value; }
		}
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
	}

	// Editor drawing: nothing is drawn here.
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawCube(Vector3 center, Vector3 size) {}
		public static void DrawSphere(Vector3 center, float radius) {}
	}

	// Immediate-mode GUI: nothing is shown, so no button is ever clicked.
	public static class GUILayout
	{
		public static bool Button(string text) { return false; }
	}
}
