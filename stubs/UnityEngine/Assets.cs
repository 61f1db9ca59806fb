// Stand-in for Unity's assets and the components that play them: Texture/Texture2D (keeps the
// image bytes and reads the size from the PNG or JPEG header), AudioClip, AudioSource (state
// only: clip, playing, paused, volume, loop), Font, Material, Animator/Animation (take what is
// set; animations end at once), ParticleSystem, Camera and Physics (no hits), BoxCollider and GUI
// (OnGUI draws nothing; a Button returns true once when the host was told to tap its text).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public virtual int width { get; set; }

		public virtual int height { get; set; }

		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		byte[] m_pData = new byte[0];

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>Keeps the bytes and takes the size from the PNG or JPEG header.</summary>
		public bool LoadImage(byte[] data)
		{
			m_pData = data ?? new byte[0];
			if (m_pData.Length >= 24 && m_pData[0] == 0x89 && m_pData[1] == 'P')
			{
				width = BigEndian(m_pData, 16);
				height = BigEndian(m_pData, 20);
				return true;
			}
			for (int i = 2; i + 8 < m_pData.Length && m_pData[0] == 0xFF && m_pData[1] == 0xD8;)
			{
				if (m_pData[i] != 0xFF) { break; }
				byte marker = m_pData[i + 1];
				int len = (m_pData[i + 2] << 8) | m_pData[i + 3];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					height = (m_pData[i + 5] << 8) | m_pData[i + 6];
					width = (m_pData[i + 7] << 8) | m_pData[i + 8];
					return true;
				}
				i += 2 + len;
			}
			return m_pData.Length > 0;
		}

		static int BigEndian(byte[] b, int at) { return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3]; }

		public byte[] EncodeToPNG() { return m_pData; }

		public byte[] EncodeToJPG() { return m_pData; }

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}

	public class AudioClip : Object
	{
		public AudioClip(string name) { this.name = name; }
	}

	public class Font : Object
	{
		public Font(string name) { this.name = name; }
	}

	public class Material : Object
	{
		public Material(string name) { this.name = name; }

		public Texture mainTexture { get; set; }

		public void SetFloat(string name, float value) { }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public bool loop { get; set; }

		public bool isPlaying { get; private set; }

		public bool isPaused { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
			isPaused = false;
		}

		public void Pause()
		{
			if (isPlaying) { isPaused = true; isPlaying = false; }
		}

		public void UnPause()
		{
			if (isPaused) { isPaused = false; isPlaying = true; }
		}

		public void Stop()
		{
			isPlaying = false;
			isPaused = false;
		}
	}

	public struct AnimatorStateInfo { }

	public class Animator : Behaviour
	{
		public void SetBool(string name, bool value) { }

		public void SetTrigger(string name) { }
	}

	public class Animation : Behaviour
	{
		/// <summary>Animations end at once.</summary>
		public bool isPlaying { get { return false; } }

		public bool Play() { return true; }
	}

	public class ParticleSystem : Component
	{
		public bool IsAlive() { return false; }
	}

	public class Collider : Component { }

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; }
	}

	public struct Ray { }

	public struct RaycastHit
	{
		public Collider collider { get { return null; } }
	}

	public class Camera : Behaviour
	{
		public static Camera main { get { return null; } }

		public Ray ScreenPointToRay(Vector3 position) { return new Ray(); }
	}

	public static class Physics
	{
		/// <summary>Nothing is ever hit.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			return false;
		}
	}

	public static class GUI
	{
		static string s_pTap;

		/// <summary>The button and label texts drawn in the last frame.</summary>
		public static List<string> Drawn { get; private set; } = new List<string>();

		/// <summary>The next GUI.Button drawn with this text returns true, once.</summary>
		public static void Tap(string text) { s_pTap = text; }

		internal static void BeginFrame() { Drawn = new List<string>(); }

		public static void Box(Rect position, string text) { Drawn.Add("[box] " + text); }

		public static void Label(Rect position, string text) { Drawn.Add("[label] " + text); }

		public static bool Button(Rect position, string text)
		{
			Drawn.Add("[button] " + text);
			if (s_pTap != text) { return false; }
			s_pTap = null;
			return true;
		}
	}
}
