// Stand-in for the Unity engine's Component, Behaviour, MonoBehaviour and Transform (every transform a RectTransform).
using System.Collections.Generic;
using EngineHost;

namespace UnityEngine
{
	public class Component : Object
	{
		internal bool awoken, started;

		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		internal void Switch(bool enabling)
		{
			if (!enabling)
			{
				Engine.Call(this, "OnDisable");
				return;
			}
			if (!awoken)
			{
				awoken = true;
				Engine.Call(this, "Awake");
			}
			Engine.Call(this, "OnEnable");
		}
	}

	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour
	{
		/// <summary>Calls the method after that many seconds of game time.</summary>
		public void Invoke(string methodName, float time) => Engine.Schedule(this, methodName, time);
	}

	public class Transform : Component
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 eulerAngles;

		public Transform parent { get => parentTransform; set => SetParent(value); }

		public Vector3 position
		{
			// World position is just the parent's position plus localPosition, ignoring the
			// parents' rotation and scale, unlike Unity, which applies both.
			get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
			set => localPosition = parentTransform == null ? value : value - parentTransform.position;
		}

		public int childCount => children.Count;

		public Transform GetChild(int index) => children[index];

		public void SetParent(Transform newParent)
		{
			bool was = gameObject.activeInHierarchy;
			parentTransform?.children.Remove(this);
			// localPosition is kept, so the world position moves with the new parent, unlike
			// Unity, whose SetParent and parent setter keep the world position by default.
			parentTransform = newParent;
			newParent?.children.Add(this);
			if (newParent == null && gameObject.scene)
				Engine.roots.Add(this.gameObject);
			else
				Engine.roots.Remove(this.gameObject);
			gameObject.Changed(was);
		}

		public void SetAsFirstSibling() => MoveTo(0);

		public void SetAsLastSibling() => MoveTo(parentTransform.children.Count - 1);

		void MoveTo(int index)
		{
			parentTransform.children.Remove(this);
			parentTransform.children.Insert(index, this);
		}

		/// <summary>Finds a descendant by a relative path such as "a/b", inactive ones included.</summary>
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				current = current.children.Find(child => child.name == part && !child.gameObject.destroyed);
				if (current == null)
					return null;
			}
			return current;
		}

		public Transform FindChild(string path) => Find(path);
	}

	public class RectTransform : Transform
	{
		public Rect rect;
	}
}
