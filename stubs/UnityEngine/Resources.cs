// Stand-in for the Unity engine: Resources from folders on disk (text assets) and prefabs the driver registers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset(byte[] data) { this.data = data; }

		public byte[] bytes { get { return (byte[])data.Clone(); } }

		// UTF-8 (or the encoding its byte order mark names), without the mark.
		public string text
		{
			get
			{
				using (StreamReader r = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
					return r.ReadToEnd();
			}
		}

		public override string ToString() { return text; }
	}

	public static class Resources
	{
		internal static readonly List<string> roots = new List<string>();
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly string[] textExtensions = { ".txt", ".bytes" };

		// A registered prefab, else a text asset found under one of the roots; the same file gives
		// the same object until it is unloaded.
		public static Object Load(string path)
		{
			path = path.Replace('\\', '/').Trim('/');
			GameObject prefab;
			if (prefabs.TryGetValue(path, out prefab) && prefab != null) return prefab;
			foreach (string root in roots)
				foreach (string ext in textExtensions)
				{
					string file = FindFile(root, path + ext);
					if (file != null) return Cached(file, path, () => new TextAsset(File.ReadAllBytes(file)));
				}
			return null;
		}

		static Object Cached(string file, string path, Func<Object> load)
		{
			Object o;
			if (loaded.TryGetValue(file, out o) && o != null) return o;
			o = load();
			o.name = Path.GetFileName(path);
			loaded[file] = o;
			return o;
		}

		// The file at root/relative, with the names matched regardless of case.
		static string FindFile(string root, string relative)
		{
			string exact = Path.Combine(root, relative);
			if (File.Exists(exact)) return exact;
			string dir = root;
			string[] parts = relative.Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				if (!Directory.Exists(dir)) return null;
				string next = null;
				foreach (string e in Directory.EnumerateFileSystemEntries(dir))
					if (string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase)) { next = e; break; }
				if (next == null) return null;
				dir = next;
			}
			return File.Exists(dir) ? dir : null;
		}

		public static void UnloadAsset(Object assetToUnload) { Forget(assetToUnload); }

		internal static void Forget(Object asset)
		{
			List<string> keys = new List<string>();
			foreach (KeyValuePair<string, Object> p in loaded)
				if (ReferenceEquals(p.Value, asset)) keys.Add(p.Key);
			foreach (string k in keys) loaded.Remove(k);
		}

		// Done in the next frame.
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { doneFrame = Time.frameCount + 1 }; }

		internal static void ResetState()
		{
			roots.Clear();
			prefabs.Clear();
			loaded.Clear();
		}
	}
}
