// Stand-in for Unity's UI package (UnityEngine.UI) and the UnityAction delegate of UnityEngine.Events.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text = string.Empty;
	}

	public class Image : MonoBehaviour
	{
		public Sprite sprite;
	}

	public class Button : MonoBehaviour
	{
		public class ButtonClickedEvent
		{
			readonly List<UnityAction> listeners = new List<UnityAction>();

			public void AddListener(UnityAction call) => listeners.Add(call);

			public void RemoveAllListeners() => listeners.Clear();

			public void Invoke()
			{
				foreach (UnityAction call in listeners.ToArray())
					call();
			}
		}

		public bool interactable = true;

		/// <summary>A property, so that an instantiated copy starts with no listeners.</summary>
		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	}

	public class GridLayoutGroup : MonoBehaviour
	{
		public Vector2 cellSize { get; set; }
	}
}
