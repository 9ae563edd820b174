// The host: builds the game's scene, as Unity loads it, then plays the commands read from standard input.
using System;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Scene.Build(args);
			string line;
			while ((line = Console.ReadLine()) != null)
				Commands.Run(line);
			PlayerPrefs.Save();
		}
	}
}
