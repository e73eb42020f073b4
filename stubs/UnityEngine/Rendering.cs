// Stand-in for the Unity engine: renderers, materials, shaders and text meshes that keep what is set (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool enabledFlag = true;
		Material[] mats = new Material[0];
		// The local box of the missing mesh: a unit cube.
		internal Bounds meshBounds = new Bounds(Vector3.zero, Vector3.one);

		public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }

		public Bounds bounds { get { return Collider.ToWorld(meshBounds, transform.localToWorldMatrix); } }

		// Like Unity, the first read gives this renderer its own copy of the shared material.
		Material Instance(int i)
		{
			Material m = mats[i];
			if (m == null || m.owner == this) return m;
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			copy.owner = this;
			mats[i] = copy;
			return copy;
		}

		public Material material
		{
			get
			{
				if (mats.Length == 0) mats = new[] { new Material(Shader.Find("Diffuse")) { owner = this } };
				return Instance(0);
			}
			set { sharedMaterial = value; }
		}

		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set
			{
				if (mats.Length == 0) mats = new Material[1];
				mats[0] = value;
			}
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < mats.Length; i++) Instance(i);
				return (Material[])mats.Clone();
			}
			set { mats = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])mats.Clone(); }
			set { mats = value == null ? new Material[0] : (Material[])value.Clone(); }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class LineRenderer : Renderer
	{
		internal Vector3[] positions = new Vector3[2];
		internal float startWidth = 1f, endWidth = 1f;

		public bool useWorldSpace { get; set; } = true;

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= positions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			positions[index] = position;
		}

		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
	}

	public class Material : Object
	{
		[NonSerialized] internal Renderer owner;
		Shader shaderValue;
		int queue = -1;
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		// From ShaderLab source: the shader is the one the source names.
		public Material(string contents)
		{
			// Only the shader name is read from the source, so no property, pass or queue in it
			// takes effect; Unity compiles the whole ShaderLab text into a new shader.
			Match m = Regex.Match(contents ?? "", "Shader\\s*\"([^\"]*)\"");
			shaderValue = Shader.Find(m.Success ? m.Groups[1].Value : "");
		}

		public Material(Shader shader) { shaderValue = shader; }

		public Material(Material source)
		{
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public int renderQueue
		{
			get { return queue >= 0 ? queue : shaderValue != null ? shaderValue.renderQueue : 2000; }
			set { queue = value; }
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		// An unset colour reads as white.
		public Color GetColor(string propertyName)
		{
			Color c;
			return colors.TryGetValue(propertyName, out c) ? c : Color.white;
		}
		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return textures.TryGetValue(propertyName, out t) ? t : null;
		}
		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }

		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 v;
			return offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
		}
		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }

		public Vector2 GetTextureScale(string propertyName)
		{
			Vector2 v;
			return scales.TryGetValue(propertyName, out v) ? v : new Vector2(1f, 1f);
		}
		public void SetTextureScale(string propertyName, Vector2 scale) { scales[propertyName] = scale; }

		void CopyPropertiesFromMaterial(Material mat)
		{
			shaderValue = mat.shaderValue;
			queue = mat.queue;
			foreach (KeyValuePair<string, Color> p in mat.colors) colors[p.Key] = p.Value;
			foreach (KeyValuePair<string, Texture> p in mat.textures) textures[p.Key] = p.Value;
			foreach (KeyValuePair<string, Vector2> p in mat.offsets) offsets[p.Key] = p.Value;
			foreach (KeyValuePair<string, Vector2> p in mat.scales) scales[p.Key] = p.Value;
		}

		// Nothing is drawn; the pass is always there.
		public bool SetPass(int pass) { return true; }

		internal override Object CloneAsset()
		{
			Material m = new Material(this);
			m.name = name + "(Clone)";
			return m;
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		Shader(string name) { this.name = name; }

		// Every name is found and supported.
		public static Shader Find(string name)
		{
			Shader s;
			// Unity gives null for a name it has no shader for, but here any name yields a shader,
			// made on first request and kept until it is destroyed or the state is reset.
			if (!shaders.TryGetValue(name, out s) || s.destroyed) shaders[name] = s = new Shader(name);
			return s;
		}

		internal static void ResetState() { shaders.Clear(); }

		public bool isSupported { get { return true; } }
		/// <summary>
		/// This is fixed at 2000 for every shader, so a material with no renderQueue of its own
		/// reads 2000; in Unity it is the queue the shader's tags set, such as 3000 for
		/// Transparent.
		/// </summary>
		public int renderQueue { get { return 2000; } }
	}

	public sealed class Font : Object
	{
	}

	public enum FontStyle
	{
	}

	public enum TextAnchor
	{
		MiddleCenter = 4
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "Hello World";
		public Color color { get; set; } = Color.white;
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
	}

	// Records what is drawn between Begin and End, per frame, for the driver to read.
	public static class GL
	{
		public const int QUADS = 7;
		public const int LINES = 1;

		internal static readonly List<StandInDriver.GLBatch> batches = new List<StandInDriver.GLBatch>();
		static StandInDriver.GLBatch current;
		static Color currentColor = UnityEngine.Color.white;
		static string matrix = "";
		static readonly Stack<string> saved = new Stack<string>();

		public static void Begin(int mode) { current = new StandInDriver.GLBatch { mode = mode, matrix = matrix }; }

		public static void End()
		{
			if (current != null) batches.Add(current);
			current = null;
		}

		public static void Color(Color c) { currentColor = c; }

		public static void Vertex3(float x, float y, float z) { Vertex(new Vector3(x, y, z)); }

		public static void Vertex(Vector3 v)
		{
			if (current == null) return;
			current.vertices.Add(v);
			current.colors.Add(currentColor);
		}

		public static void PushMatrix() { saved.Push(matrix); }
		public static void PopMatrix() { matrix = saved.Count > 0 ? saved.Pop() : ""; }
		public static void LoadOrtho() { matrix = "ortho"; }
		public static void LoadPixelMatrix() { matrix = "pixel"; }

		internal static void ResetState()
		{
			batches.Clear();
			current = null;
			currentColor = UnityEngine.Color.white;
			matrix = "";
			saved.Clear();
		}
	}
}
