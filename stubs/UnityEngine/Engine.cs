// Stand-in for the Unity player loop: the host's side of the engine (frames, pause, clicks, network), kept apart from Unity's API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace EngineHost
{
	public static class Engine
	{
		/// <summary>Game time of one frame, in seconds.</summary>
		public const float FrameTime = 0.02f;

		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Object> doomed = new List<Object>();
		static readonly List<Action> answers = new List<Action>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly List<(MonoBehaviour target, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
		static float time;

		/// <summary>Raised once a frame with its game time, after Update.</summary>
		internal static event Action<float> Ticked;

		public static NetworkReachability Reachability
		{
			get => Application.internetReachability;
			set => Application.internetReachability = value;
		}

		/// <summary>Runs one frame: services' answers, Start, Update, tweens, invokes, OnGUI, then destroys.</summary>
		public static void Step()
		{
			Time.deltaTime = FrameTime * Time.timeScale;
			time += Time.deltaTime;

			Action[] arrived = answers.ToArray();
			answers.Clear();
			foreach (Action answer in arrived)
				Guard(answer);

			List<Component> live = Live();
			while (live.Any(c => !c.started))
			{
				foreach (Component c in live.Where(c => !c.started))
				{
					c.started = true;
					Call(c, "Start");
				}
				live = Live();
			}
			foreach (Component c in live)
				if (IsLive(c))
					Call(c, "Update");

			float delta = Time.deltaTime;
			Guard(() => Ticked?.Invoke(delta));

			foreach (var due in invokes.Where(i => i.time <= time).ToArray())
			{
				invokes.Remove(due);
				if (!due.target.destroyed)
					Call(due.target, due.method);
			}

			foreach (Component c in Live())
				Call(c, "OnGUI");

			while (doomed.Count > 0)
			{
				Object obj = doomed[0];
				doomed.RemoveAt(0);
				Remove(obj);
			}
		}

		/// <summary>Runs frames for that many seconds of game time.</summary>
		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds / FrameTime);
			for (int i = 0; i < frames; i++)
				Step();
		}

		/// <summary>Delivers OnApplicationPause to every component in the scene.</summary>
		public static void Pause(bool paused)
		{
			foreach (Component c in Live())
				Call(c, "OnApplicationPause", paused);
		}

		/// <summary>Clicks the button as a player would: only an active, interactable one answers.</summary>
		public static bool Click(Button button)
		{
			if (button == null || !button.gameObject.activeInHierarchy || !button.interactable)
				return false;
			Guard(button.onClick.Invoke);
			return true;
		}

		/// <summary>Every active object of the scene, root first.</summary>
		public static IEnumerable<GameObject> Scene() => roots.ToArray().SelectMany(r => r.Hierarchy()).Where(g => g.activeInHierarchy);

		/// <summary>Hands a service's answer to the next frame, as a reply over the network arrives.</summary>
		internal static void Later(Action answer) => answers.Add(answer);

		internal static void Schedule(MonoBehaviour target, string method, float delay) => invokes.Add((target, method, time + delay));

		static List<Component> Live() => Scene().SelectMany(g => g.components).Where(IsLive).ToList();

		static bool IsLive(Component c) => !c.destroyed && c.gameObject.scene && c.gameObject.activeInHierarchy;

		static void Remove(Object obj)
		{
			if (obj.destroyed)
				return;
			if (obj is GameObject go)
			{
				bool was = go.activeInHierarchy && go.scene;
				foreach (GameObject part in go.Hierarchy().ToArray())
					foreach (Component c in part.components.ToArray())
					{
						if (was && part.activeInHierarchy)
							Call(c, "OnDisable");
						if (c.awoken)
							Call(c, "OnDestroy");
						c.destroyed = true;
					}
				foreach (GameObject part in go.Hierarchy().ToArray())
					part.destroyed = true;
				go.transform.parent?.children.Remove(go.transform);
				roots.Remove(go);
			}
			else if (obj is Component c)
			{
				if (IsLive(c))
					Call(c, "OnDisable");
				if (c.awoken)
					Call(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
		}

		/// <summary>Calls a method of that name, public or private, with those arguments, when the object has one.</summary>
		internal static void Call(object target, string method, params object[] args)
		{
			var key = (target.GetType(), method, args.Length);
			if (!methods.TryGetValue(key, out MethodInfo info))
				methods[key] = info = key.Item1.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
			if (info != null)
				Guard(() => info.Invoke(target, args));
		}

		/// <summary>An exception in a script is logged and the game runs on, as in Unity.</summary>
		static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null)
					e = e.InnerException;
				Debug.Log(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
			}
		}
	}
}
