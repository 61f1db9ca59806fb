// Stand-in for Unity's engine services: Time (a fixed step), Application (version and product
// name from the host's app.json, system language from the OS culture, OpenURL prints, Quit asks
// the host to end), Debug (prints to standard error while logEnabled), Screen, Input (no device
// input), SystemInfo and PlayerPrefs (a JSON file in the data folder).
//
// Settings (environment variables):
//   ALLEREN_DATA  the data folder: PlayerPrefs.json and persistentDataPath ("files") live there;
//                 default: <local application data>/Alleren
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>Game time that one frame advances, before timeScale.</summary>
		public const float Step = 0.05f;

		public static float deltaTime { get; private set; }

		public static float time { get; private set; }

		public static float timeScale { get; set; } = 1f;

		/// <summary>
		/// Each call adds one fixed Step times timeScale, whatever real time has passed. Unity's
		/// deltaTime measures the real time of the last frame.
		/// </summary>
		internal static void Advance()
		{
			deltaTime = Step * timeScale;
			time += deltaTime;
		}
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
	}

	public static class Application
	{
		static Dictionary<string, string> s_pSettings;

		static string Setting(string key)
		{
			if (s_pSettings == null)
			{
				string file = Path.Combine(AppContext.BaseDirectory, "app.json");
				s_pSettings = File.Exists(file)
					? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
					: new Dictionary<string, string>();
			}
			return s_pSettings.TryGetValue(key, out string v) ? v : string.Empty;
		}

		public static string version { get { return Setting("version"); } }

		public static string productName { get { return Setting("productName"); } }

		/// <summary>The data folder (setting ALLEREN_DATA).</summary>
		internal static string dataFolder
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("ALLEREN_DATA");
				if (string.IsNullOrEmpty(dir))
				{
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Alleren");
				}
				return dir;
			}
		}

		public static string persistentDataPath
		{
			get { return Directory.CreateDirectory(Path.Combine(dataFolder, "files")).FullName; }
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo c = CultureInfo.CurrentUICulture;
				switch (c.Name)
				{
					case "zh-CN": case "zh-SG": case "zh-Hans": return SystemLanguage.ChineseSimplified;
					case "zh-TW": case "zh-HK": case "zh-Hant": return SystemLanguage.ChineseTraditional;
				}
				string english = c.Parent == CultureInfo.InvariantCulture ? c.EnglishName : c.Parent.EnglishName;
				return Enum.TryParse(english.Split(' ')[0], out SystemLanguage lang) ? lang : SystemLanguage.Unknown;
			}
		}

		public static void OpenURL(string url)
		{
			Player.OpenedUrls.Add(url);
			Console.WriteLine("[open url] " + url);
		}

		public static void Quit() { Player.QuitRequested = true; }
	}

	public interface ILogger
	{
		bool logEnabled { get; set; }
	}

	public static class Debug
	{
		sealed class Logger : ILogger
		{
			public bool logEnabled { get; set; } = true;
		}

		public static ILogger logger { get; private set; } = new Logger();

		/// <summary>Messages logged so far (what the Reporter stand-in shows).</summary>
		internal static int LogCount { get; private set; }

		static void Write(string kind, object message)
		{
			LogCount++;
			if (logger.logEnabled) { Console.Error.WriteLine(kind + message); }
		}

		public static void Log(object message) { Write(string.Empty, message); }

		public static void LogWarning(object message) { Write("[warning] ", message); }

		public static void LogError(object message) { Write("[error] ", message); }

		/// <summary>
		/// This always writes and is not counted in LogCount, even with logEnabled false. In Unity,
		/// turning logEnabled off silences exceptions as well.
		/// </summary>
		public static void LogException(Exception exception) { Console.Error.WriteLine("[exception] " + exception); }

		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public static class Screen
	{
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;

		static bool Landscape { get { return orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight; } }

		/// <summary>
		/// The size is a fixed 750 by 1334, swapped for landscape, instead of the real display size
		/// Unity reports.
		/// </summary>
		public static int width { get { return Landscape ? 1334 : 750; } }

		public static int height { get { return Landscape ? 750 : 1334; } }
	}

	public enum KeyCode { None, G }

	/// <summary>No device input: the host taps by calling the game's handlers.</summary>
	public static class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static Vector3 acceleration { get { return Vector3.zero; } }

		public static bool GetMouseButtonDown(int button) { return false; }

		public static bool GetMouseButtonUp(int button) { return false; }

		public static bool GetKeyDown(KeyCode key) { return false; }

		public static float GetAxis(string axisName) { return 0f; }
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

		/// <summary>
		/// This is a fixed text built from the host's architecture, not the device model Unity
		/// reports.
		/// </summary>
		public static string deviceModel { get { return "Host " + RuntimeInformation.OSArchitecture; } }
	}

	/// <summary>Kept in PlayerPrefs.json in the data folder, written on every change.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_pValues;

		static string FilePath { get { return Path.Combine(Application.dataFolder, "PlayerPrefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (s_pValues == null)
				{
					s_pValues = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				}
				return s_pValues;
			}
		}

		static void Write()
		{
			Directory.CreateDirectory(Application.dataFolder);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out string v) ? v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			Write();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Write();
		}
	}
}
