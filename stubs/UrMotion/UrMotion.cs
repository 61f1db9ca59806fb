// Stand-in for the UrMotion library: the motion chain that DebugMenuCtr builds. Values are
// sequences (IEnumerator<float>) advanced once a frame: Source.Constant(v) gives v forever;
// Velocity.AccelByRatio(v0, ratios) gives a position integrated from a velocity that starts at v0
// units a second and is multiplied by the next ratio every frame; FilterSyntax.Offset adds a
// constant. MotionP(go) moves go; Circular places it at (r cos a, r sin a) from its start, with r
// from the radius sequence and a = the start angle (VelocitySyntax.Angle, in degrees) plus the
// speed sequence (in radians).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UrMotion
{
	public sealed class MotionP
	{
		internal MotionRunner Runner;
	}

	public class MotionRunner : MonoBehaviour
	{
		internal IEnumerator<float> Radius;
		internal IEnumerator<float> Speed;
		internal float StartAngle;

		void Update()
		{
			if (Radius == null || Speed == null) { return; }
			Radius.MoveNext();
			Speed.MoveNext();
			float a = StartAngle * Mathf.PI / 180f + Speed.Current;
			transform.localPosition = new Vector3(Radius.Current * Mathf.Cos(a), Radius.Current * Mathf.Sin(a));
		}
	}

	public static class Source
	{
		public static IEnumerator<float> Constant(float value)
		{
			while (true) { yield return value; }
		}
	}

	public static class Velocity
	{
		public static IEnumerator<float> AccelByRatio(float velocity, IEnumerator<float> ratio)
		{
			float position = 0f;
			while (true)
			{
				position += velocity * Time.deltaTime;
				yield return position;
				ratio.MoveNext();
				velocity *= ratio.Current;
			}
		}
	}

	public static class FilterSyntax
	{
		public static IEnumerator<T> Offset<T, TOffset>(IEnumerator<T> source, TOffset offset)
		{
			while (source.MoveNext())
			{
				yield return (T)(object)(Convert.ToSingle(source.Current) + Convert.ToSingle(offset));
			}
		}
	}

	public static class MotionPSyntax
	{
		public static MotionP MotionP(GameObject target)
		{
			MotionRunner old = target.GetComponent<MotionRunner>();
			if (old != null) { UnityEngine.Object.Destroy(old); }
			return new MotionP { Runner = target.AddComponent<MotionRunner>() };
		}
	}

	public static class MovementSyntax
	{
		public static MotionP Circular<TRadius, TSpeed>(MotionP motion, TRadius radius, TSpeed speed)
		{
			motion.Runner.Radius = (IEnumerator<float>)radius;
			motion.Runner.Speed = (IEnumerator<float>)speed;
			return motion;
		}
	}

	public static class VelocitySyntax
	{
		public static MotionP Angle<T>(MotionP motion, T degrees)
		{
			motion.Runner.StartAngle = Convert.ToSingle(degrees);
			return motion;
		}
	}
}
