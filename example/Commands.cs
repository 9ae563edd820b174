// The host's commands: what a player and the device do to the running game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EngineHost;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Commands
	{
		/// <summary>
		/// click PATH | wait SECONDS | send PATH METHOD [TEXT] | pause | resume | offline | online | screen [PATH]
		/// </summary>
		public static void Run(string line)
		{
			string[] words = line.Trim().Split(' ', 2);
			string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
			switch (words[0])
			{
				case "": break;
				case "click":
					GameObject target = Find(rest);
					if (!Engine.Click(target?.GetComponent<Button>()))
						Console.WriteLine("> nothing to click at " + rest);
					break;
				case "wait": Engine.Run(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
				case "send":
					string[] parts = rest.Split(' ', 3);
					GameObject receiver = Find(parts[0]);
					if (receiver == null)
						Console.WriteLine("> no object at " + parts[0]);
					else
						receiver.SendMessage(parts[1], parts.Length > 2 ? parts[2] : string.Empty);
					break;
				case "pause": Engine.Pause(true); break;
				case "resume": Engine.Pause(false); break;
				case "offline": Engine.Reachability = NetworkReachability.NotReachable; break;
				case "online": Engine.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork; break;
				case "screen": Console.Write(Screen(rest)); break;
				default: Console.WriteLine("> unknown command: " + line); break;
			}
		}

		/// <summary>
		/// The active object at a path such as "a/b/c"; "name[2]" picks the second active object of that name among its siblings.
		/// </summary>
		public static GameObject Find(string path)
		{
			IEnumerable<Transform> level = Engine.Scene().Where(g => g.transform.parent == null).Select(g => g.transform);
			Transform found = null;
			foreach (string part in path.Split('/'))
			{
				Match indexed = Regex.Match(part, @"^(.*)\[(\d+)\]$");
				string name = indexed.Success ? indexed.Groups[1].Value : part;
				int skip = indexed.Success ? int.Parse(indexed.Groups[2].Value) - 1 : 0;
				found = level.Where(t => t.name == name && t.gameObject.activeInHierarchy).Skip(skip).FirstOrDefault();
				if (found == null)
					return null;
				level = Enumerable.Range(0, found.childCount).Select(found.GetChild);
			}
			return found.gameObject;
		}

		/// <summary>
		/// The active objects on screen, indented by depth, with their texts and buttons. Panels moved off
		/// the screen are left out, unless their path is asked for.
		/// </summary>
		public static string Screen(string path = "")
		{
			var text = new System.Text.StringBuilder();
			if (string.IsNullOrEmpty(path))
				foreach (GameObject root in Engine.Scene().Where(g => g.transform.parent == null))
					Describe(root.transform, 0, true, text);
			else if (Find(path) != null)
				Describe(Find(path).transform, 0, false, text);
			return text.ToString();
		}

		static void Describe(Transform t, int depth, bool onScreen, System.Text.StringBuilder text)
		{
			if (!t.gameObject.activeInHierarchy || (onScreen && t.position.x > UnityEngine.Screen.width))
				return;
			text.Append(new string(' ', depth * 2)).Append(t.name);
			Text label = t.GetComponent<Text>();
			if (label != null && label.text != string.Empty)
				text.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
			Button button = t.GetComponent<Button>();
			if (button != null)
				text.Append(button.interactable ? " [button]" : " [button, disabled]");
			text.AppendLine();
			for (int i = 0; i < t.childCount; i++)
				Describe(t.GetChild(i), depth + 1, onScreen, text);
		}
	}
}
