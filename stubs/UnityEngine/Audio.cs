// Stand-in for the Unity engine's AudioSource: says on standard output what starts playing.
using System;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public float pitch = 1;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
			Console.WriteLine("[AudioSource] " + name + " plays " + (clip == null ? "nothing" : clip.name) + " at volume " + volume);
		}

		public void PlayOneShot(AudioClip oneShot)
		{
			Console.WriteLine("[AudioSource] " + name + " plays once " + (oneShot == null ? "nothing" : oneShot.name) + " at volume " + volume + ", pitch " + pitch.ToString("0.00"));
		}
	}
}
