// Stand-in for the Reporter in-game log viewer: collects every Debug.Log line and "draws" them into shown.
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour
{
	readonly List<string> logged = new List<string>();
	public List<string> shown = new List<string>();

	void OnEnable() => Debug.Logged += Collect;

	void OnDisable() => Debug.Logged -= Collect;

	void Collect(string line) => logged.Add(line);

	public void OnGUIDraw()
	{
		shown.Clear();
		shown.AddRange(logged);
	}
}
