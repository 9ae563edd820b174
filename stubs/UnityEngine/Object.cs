// Stand-in for the Unity engine's UnityEngine.Object and GameObject: names, scene objects, components, instantiation and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using EngineHost;

namespace UnityEngine
{
	/// <summary>
	/// Has no == overload, so a destroyed object does not compare equal to null here, unlike Unity,
	/// where it does.
	/// </summary>
	public class Object
	{
		string objectName = string.Empty;
		internal bool destroyed;

		public virtual string name { get => objectName; set => objectName = value; }

		public override string ToString() => name + " (" + GetType().FullName + ")";

		/// <summary>Copies the hierarchy with its components' public fields; references into the copy are pointed at the copy.</summary>
		public static T Instantiate<T>(T original) where T : Object
		{
			// Only a GameObject or a component can be copied; any other Object, such as a
			// TextAsset, fails the cast, unlike Unity, which instantiates any Object.
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = Clone(source, map);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component)
					CopyFields(pair.Key, pair.Value, map);
			copy.EnterScene();
			return (T)map[original];
		}

		static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name, false);
			copy.SetActive(source.active);
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components)
				if (!(c is Transform))
					map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
			foreach (Transform child in source.transform.children)
				Clone(child.gameObject, map).transform.SetParent(copy.transform);
			return copy;
		}

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			// Only public fields are copied, so private fields and properties keep their
			// constructor values, unlike Unity, which also copies private fields marked
			// SerializeField.
			foreach (FieldInfo field in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
				if (!field.IsInitOnly)
					field.SetValue(to, Remap(field.GetValue(from), map));
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o)
				return map.TryGetValue(o, out Object copy) ? copy : o;
			if (value is Array array)
			{
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list)
			{
				var copy = (IList)Activator.CreateInstance(list.GetType());
				foreach (object item in list)
					copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}

		/// <summary>Acts at the end of the frame, as in Unity.</summary>
		public static void Destroy(Object obj)
		{
			if (obj != null)
				Engine.doomed.Add(obj);
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool scene;
		internal bool active = true;

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			scene = inScene;
			transform = (Transform)Attach(new RectTransform());
			if (scene)
				Engine.roots.Add(this);
		}

		public Transform transform { get; }

		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (active == value)
				return;
			bool was = activeInHierarchy;
			active = value;
			Changed(was);
		}

		/// <summary>Runs Awake, OnEnable or OnDisable where a change left this hierarchy switched on or off in the scene.</summary>
		internal void Changed(bool wasActive)
		{
			if (scene && wasActive != activeInHierarchy)
				Notify(activeInHierarchy);
		}

		void Notify(bool enabling)
		{
			foreach (Component c in components.ToArray())
				c.Switch(enabling);
			foreach (Transform child in transform.children.ToArray())
				if (child.gameObject.active)
					child.gameObject.Notify(enabling);
		}

		internal void EnterScene()
		{
			SetScene(true);
			Engine.roots.Add(this);
			if (activeInHierarchy)
				Notify(true);
		}

		void SetScene(bool value)
		{
			scene = value;
			foreach (Transform child in transform.children)
				child.gameObject.SetScene(value);
		}

		internal Component Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public Component AddComponent(Type type)
		{
			Component component = Attach((Component)Activator.CreateInstance(type));
			if (scene && activeInHierarchy)
				component.Switch(true);
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T found && !c.destroyed)
					return found;
			return default;
		}

		/// <summary>Finds an active scene object by name, or by a path such as "a/b/c" from a root object.</summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject root in Engine.roots.ToArray())
			{
				Transform found = null;
				if (root.name == parts[0])
					found = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
				else if (parts.Length == 1 && !name.StartsWith("/"))
					found = Search(root.transform, name);
				if (found != null && found.gameObject.activeInHierarchy && !found.gameObject.destroyed)
					return found.gameObject;
			}
			return null;
		}

		static Transform Search(Transform parent, string name)
		{
			foreach (Transform child in parent.children)
			{
				if (child.name == name && child.gameObject.activeInHierarchy)
					return child;
				Transform found = Search(child, name);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>Calls the method of that name on every component of this object that has one.</summary>
		public void SendMessage(string methodName, object value)
		{
			// A component with no such method is skipped in silence, unlike Unity, whose default
			// RequireReceiver option logs an error when nothing receives the message.
			foreach (Component c in components.ToArray())
				Engine.Call(c, methodName, value);
		}

		internal IEnumerable<GameObject> Hierarchy()
		{
			yield return this;
			foreach (Transform child in transform.children.ToArray())
				foreach (GameObject go in child.gameObject.Hierarchy())
					yield return go;
		}
	}
}
