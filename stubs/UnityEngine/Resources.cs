// Stand-in for the Unity engine's Resources and assets: files under Resources/ beside the game's assembly, prefabs in a plain text format of this stand-in's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	/// <summary>Blank placeholder art: only its name.</summary>
	public class Sprite : Object { }

	public class AudioClip : Object
	{
		public AudioClip(string name) { this.name = name; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>.xml and .txt give a TextAsset, .png a Sprite, .prefab a GameObject that is not in the scene; null when there is no such file.</summary>
		public static Object Load(string path)
		{
			if (loaded.TryGetValue(path, out Object asset))
				return asset;
			foreach (string file in Directory.Exists(Path.Combine(Folder, Path.GetDirectoryName(path))) ? Directory.GetFiles(Path.Combine(Folder, Path.GetDirectoryName(path)), Path.GetFileName(path) + ".*") : new string[0])
			{
				switch (Path.GetExtension(file))
				{
					case ".xml":
					case ".txt": asset = new TextAsset { text = File.ReadAllText(file) }; break;
					case ".png": asset = new Sprite(); break;
					case ".prefab": asset = Prefab.Read(File.ReadAllLines(file)); break;
					default: continue;
				}
				asset.name = Path.GetFileName(path);
				loaded[path] = asset;
				return asset;
			}
			return null;
		}

		public static void UnloadUnusedAssets() { }
	}

	/// <summary>
	/// Reads a prefab file: one line per object, indented by tabs under its parent, "[inactive]" after an object that starts off;
	/// "+Type" adds a component to the object above it, and "field=value" lines under a component set its inspector fields.
	/// A value for an asset field is a path under Resources.
	/// </summary>
	static class Prefab
	{
		internal static GameObject Read(string[] lines)
		{
			var objects = new List<GameObject>();
			Component component = null;
			foreach (string raw in lines)
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				int depth = raw.Length - raw.TrimStart('\t').Length;
				if (line.StartsWith("+"))
				{
					string typeName = line.Substring(1);
					Type type = Type.GetType(typeName + ", Assembly-CSharp") ?? typeof(Object).Assembly.GetType("UnityEngine." + typeName) ?? typeof(Object).Assembly.GetType("UnityEngine.UI." + typeName);
					GameObject owner = objects[depth - 1];
					component = typeof(Transform).IsAssignableFrom(type) ? owner.transform : owner.Attach((Component)Activator.CreateInstance(type));
				}
				else if (line.Contains("="))
				{
					int at = line.IndexOf('=');
					Set(component, line.Substring(0, at).Trim(), line.Substring(at + 1).Trim());
				}
				else
				{
					bool inactive = line.EndsWith("[inactive]");
					var go = new GameObject(line.Replace("[inactive]", string.Empty).Trim(), false);
					go.SetActive(!inactive);
					if (depth > 0)
						go.transform.SetParent(objects[depth - 1].transform);
					objects.RemoveRange(depth, objects.Count - depth);
					objects.Add(go);
					component = null;
				}
			}
			return objects[0];
		}

		static void Set(Component component, string name, string text)
		{
			FieldInfo field = component.GetType().GetField(name);
			field.SetValue(component, Parse(field.FieldType, text));
		}

		static object Parse(Type type, string text)
		{
			float[] n = type == typeof(string) ? null : Array.ConvertAll(text.Split(','), s => float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : 0);
			if (type == typeof(string)) return text.Replace("\\n", "\n");
			if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
			if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
			if (type == typeof(Rect)) return new Rect(0, 0, n[0], n[1]);
			if (type.IsEnum) return Enum.Parse(type, text);
			if (typeof(Object).IsAssignableFrom(type)) return Resources.Load(text);
			return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
