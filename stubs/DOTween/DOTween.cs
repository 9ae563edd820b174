// Stand-in for the DOTween tweening library: scale tweens, shakes and delayed calls, run on the engine's frames.
using System;
using System.Collections.Generic;
using EngineHost;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
	public enum Ease { Linear, OutQuad }

	public delegate void TweenCallback();

	public class Tween
	{
		static readonly List<Tween> running = new List<Tween>();

		internal Ease ease = Ease.OutQuad;
		internal float delay, duration;
		internal bool unscaled;
		internal Object target;
		internal Action begin;
		internal Action<float> apply;
		float elapsed;
		bool begun;

		static Tween() => Engine.Ticked += Tick;

		internal Tween() => running.Add(this);

		static void Tick(float delta)
		{
			foreach (Tween tween in running.ToArray())
				try
				{
					if ((tween.target != null && tween.target.destroyed) || tween.Advance(tween.unscaled ? Engine.FrameTime : delta))
						running.Remove(tween);
				}
				catch (Exception e)
				{
					running.Remove(tween);
					Debug.Log(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
				}
		}

		bool Advance(float delta)
		{
			elapsed += delta;
			if (elapsed < delay)
				return false;
			if (!begun)
			{
				begun = true;
				begin?.Invoke();
			}
			float t = duration <= 0 ? 1 : Math.Min(1, (elapsed - delay) / duration);
			apply(ease == Ease.OutQuad ? t * (2 - t) : t);
			return t >= 1;
		}
	}

	public class Tweener : Tween { }

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			Vector3 from = target.localScale, to = new Vector3(endValue, endValue, endValue);
			return new Tweener { target = target, duration = duration, begin = () => from = target.localScale, apply = t => target.localScale = from + (to - from) * t };
		}

		public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true)
		{
			Vector3 rest = target.localScale;
			// Randomness here only shrinks each axis's step by up to randomness/180 of it, so the
			// shake never changes direction; DOTween uses randomness to vary the shake's
			// direction.
			float spread = Math.Min(1, Math.Abs(randomness) / 180);
			Func<float> jitter = () => 1 - UnityEngine.Random.Range(0f, spread);
			return new Tweener { target = target, duration = duration, ease = Ease.Linear, begin = () => rest = target.localScale, apply = t =>
			{
				float k = t >= 1 ? 0 : strength * (fadeOut ? 1 - t : 1) * (float)Math.Sin(t * Math.Max(1, vibrato) * Math.PI);
				target.localScale = rest + new Vector3(jitter(), jitter(), jitter()) * k;
			} };
		}
	}

	public static class DOVirtual
	{
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) =>
			new Tween { delay = delay, unscaled = ignoreTimeScale, apply = t => callback?.Invoke() };
	}
}
