/*
 * Plays background music, button sounds, scenario sound effects and voices on AudioSources that it
 * adds to its own object, loading each clip by Resources path. Awake creates the sources and sets
 * the static instance, so Instance is null until then. Initialize stops everything and resumes the
 * saved BGM. Start plays the game BGM only if nothing was started before it. Every volume passes
 * through volume(), which gives zero while the game is muted.
 */
using System.Collections.Generic;
using UnityEngine;
using Alleren.Adventure;

namespace Alleren.Lib
{
	/// <summary>
	/// Plays the BGM, sound effects and voices on AudioSources of its own object. Clips come from
	/// Resources: the button sounds and the next-story BGM from the paths NoahSystemManager names,
	/// a scenario's sounds by their file name in the folder of their kind (Sounds/Bgm, Sounds/Se,
	/// Sounds/Voice). Volumes follow GameData's bgm/se/voice volumes; a muted game plays at zero.
	/// </summary>
	public class SoundManager : MonoBehaviour
	{
		public enum eSe
		{
			Decide,
			Cancel,
			MESSE1,
			MESSE2,
		}

		public enum eBgm
		{
			NextStoryBgm,
		}

		private static SoundManager s_pInstance;

		private AudioSource m_pBgmSource;
		private AudioSource m_pSeSource;
		private AudioSource m_pVoiceSource;
		/// <summary>
		/// One source per scenario file name, created on first play and then kept. Different
		/// scenario sounds can overlap, and replaying a name restarts only that sound.
		/// </summary>
		private Dictionary<string, AudioSource> m_pScenarioSeList = new Dictionary<string, AudioSource>();
		/// <summary>
		/// The Time.time at which a scenario source must stop. Update removes an entry when it
		/// fires, and StopSe and Initialize also remove entries.
		/// </summary>
		private Dictionary<AudioSource, float> m_pSeStopTimeList = new Dictionary<AudioSource, float>();

		public static SoundManager Instance { get { return s_pInstance; } }

		void Awake()
		{
			s_pInstance = this;
			m_pBgmSource = gameObject.AddComponent<AudioSource>();
			// Only the BGM source is set to loop here; scenario sources set loop on each play in
			// playClip.
			m_pBgmSource.loop = true;
			m_pSeSource = gameObject.AddComponent<AudioSource>();
			m_pVoiceSource = gameObject.AddComponent<AudioSource>();
		}

		void Start()
		{
			// 何も流れていなければゲームBGM
			if (!m_pBgmSource.isPlaying && !m_pBgmSource.isPaused)
			{
				// A BGM started between Awake and Start is kept rather than replaced.
				playBgmClip(NoahSystemManager.GAME_BGM_PATH);
			}
		}

		/// <summary>
		/// Iterates over a copy of the stop times, because removing entries from a dictionary while
		/// enumerating it would throw.
		/// </summary>
		void Update()
		{
			// 時間指定のSEを止める
			foreach (KeyValuePair<AudioSource, float> pair in new List<KeyValuePair<AudioSource, float>>(m_pSeStopTimeList))
			{
				// For example, a sound played at Time.time 12 with a time of 3 stops in the first
				// frame at or after 15.
				if (Time.time >= pair.Value)
				{
					pair.Key.Stop();
					m_pSeStopTimeList.Remove(pair.Key);
				}
			}
		}

		/// <summary>
		/// アドベンチャー開始時の初期化: 音量を合わせ、前回のBGMを再開する
		/// </summary>
		public void Initialize()
		{
			// The button SE source is not stopped here; only BGM, scenario sounds, pending stop
			// times and voice are reset.
			StopBgm();
			foreach (AudioSource source in m_pScenarioSeList.Values) { source.Stop(); }
			m_pSeStopTimeList.Clear();
			m_pVoiceSource.Stop();

			GameData pGameData = GameDataManager.GameDatas;
			if (pGameData != null && !string.IsNullOrEmpty(pGameData.prev_bgm_file_name))
			{
				PlayBgm(pGameData.prev_bgm_file_name);
			}
		}

		//---------------------------------------------------------------- BGM

		public void PlayBgm(eBgm bgm)
		{
			// Plays the next-story BGM whatever value is passed; eBgm has no other member.
			playBgmClip(NoahSystemManager.NEXT_STORY_BGM_PATH);
		}

		public void PlayBgm(string fileName)
		{
			if (string.IsNullOrEmpty(fileName)) { return; }
			// For example, "bgm/title.ogg" plays the Resources clip "Sounds/Bgm/title".
			playBgmClip("Sounds/Bgm/" + clipName(fileName));
		}

		public void PauseBgm()
		{
			m_pBgmSource.Pause();
		}

		public void RestartBgm()
		{
			m_pBgmSource.UnPause();
		}

		public void StopBgm()
		{
			m_pBgmSource.Stop();
		}

		private void playBgmClip(string path)
		{
			// A missing clip only logs a warning and leaves the current BGM as it is.
			AudioClip clip = Resources.Load(path) as AudioClip;
			if (clip == null)
			{
				Debug.LogWarning("bgm is undefind... path=" + path);
				return;
			}
			// 同じ曲が流れていれば頭から鳴らし直さない
			if (m_pBgmSource.clip == clip && m_pBgmSource.isPlaying)
			{
				return;
			}
			m_pBgmSource.clip = clip;
			// Without game data the BGM plays at 0.5; mute still gives 0.
			m_pBgmSource.volume = volume(GameDataManager.GameDatas == null ? 0.5 : GameDataManager.GameDatas.bgm_volume);
			m_pBgmSource.Play();
		}

		//---------------------------------------------------------------- SE

		public void PlaySe(eSe se)
		{
			string path;
			switch (se)
			{
				case eSe.Decide: path = NoahSystemManager.DECIDE_BTN_SE_PATH; break;
				case eSe.Cancel: path = NoahSystemManager.CANCEL_BTN_SE_PATH; break;
				// Other values load by their enum name in lower case, so MESSE1 loads
				// "Sounds/Se/messe1". All button sounds share one source, so a new one cuts the
				// one still playing.
				default: path = "Sounds/Se/" + se.ToString().ToLower(); break;
			}
			playClip(m_pSeSource, path, false, seVolume);
		}

		public void PlaySe(AudioData data)
		{
			AudioSource source;
			// Keyed by the full file_name, so "a/x.ogg" and "b/x.ogg" get separate sources even
			// though both load "Sounds/Se/x".
			if (!m_pScenarioSeList.TryGetValue(data.file_name, out source))
			{
				source = gameObject.AddComponent<AudioSource>();
				m_pScenarioSeList.Add(data.file_name, source);
			}
			playClip(source, "Sounds/Se/" + clipName(data.file_name), data.loop, seVolume);
			// 時間指定があればその秒数で止める
			if (data.time > 0)
			{
				m_pSeStopTimeList[source] = Time.time + data.time;
			}
		}

		public void PauseSe(AudioData data)
		{
			foreach (AudioSource source in scenarioSe(data)) { source.Pause(); }
		}

		public void RestartSe(AudioData data)
		{
			foreach (AudioSource source in scenarioSe(data)) { source.UnPause(); }
		}

		public void StopSe(AudioData data)
		{
			foreach (AudioSource source in scenarioSe(data))
			{
				source.Stop();
				// Dropping the pending stop keeps a later play of this name from being cut off at
				// the old time.
				m_pSeStopTimeList.Remove(source);
			}
		}

		/// <summary>
		/// 名前付きならそのSE、名前なしなら全てのシナリオSE
		/// </summary>
		private List<AudioSource> scenarioSe(AudioData data)
		{
			// An empty file_name selects every scenario source. A name that has never been played
			// selects none, so pausing or stopping it does nothing.
			if (string.IsNullOrEmpty(data.file_name))
			{
				return new List<AudioSource>(m_pScenarioSeList.Values);
			}
			AudioSource source;
			return m_pScenarioSeList.TryGetValue(data.file_name, out source) ? new List<AudioSource> { source } : new List<AudioSource>();
		}

		//---------------------------------------------------------------- Voice

		public void PlayVoice(AudioData data)
		{
			// All voices share one source, so a new voice cuts the one still playing.
			playClip(m_pVoiceSource, "Sounds/Voice/" + clipName(data.file_name), false, volume(GameDataManager.GameDatas.voice_volume));
		}

		//---------------------------------------------------------------- Volume

		public void SetBgmVolume(float value)
		{
			m_pBgmSource.volume = volume(value);
		}

		public void SetSeVolume(float value)
		{
			m_pSeSource.volume = volume(value);
			// Scenario sources take the new volume too, including stopped or paused ones.
			foreach (AudioSource source in m_pScenarioSeList.Values) { source.volume = volume(value); }
		}

		public void SetVoiceVolume(float value)
		{
			m_pVoiceSource.volume = volume(value);
		}

		private float seVolume
		{
			get { return volume(GameDataManager.GameDatas == null ? 0.5 : GameDataManager.GameDatas.se_volume); }
		}

		/// <summary>
		/// ミュート中は0
		/// </summary>
		private float volume(double value)
		{
			// Mute overrides any level: while sound_mute is set, every volume set or played
			// through this method is 0.
			if (GameDataManager.GameDatas != null && GameDataManager.GameDatas.sound_mute)
			{
				return 0f;
			}
			return (float)value;
		}

		private void playClip(AudioSource source, string path, bool loop, float vol)
		{
			AudioClip clip = Resources.Load(path) as AudioClip;
			if (clip == null)
			{
				Debug.LogWarning("sound is undefind... path=" + path);
				return;
			}
			// Loop is set on every play because scenario sources are reused across plays with
			// different loop flags.
			source.clip = clip;
			source.loop = loop;
			source.volume = vol;
			source.Play();
		}

		/// <summary>
		/// "bgm/title.ogg" → "title"
		/// </summary>
		private static string clipName(string fileName)
		{
			// With no slash, the index is 0 and the whole string is kept. Only the last dot is
			// cut, so "voice/a.b.ogg" gives "a.b", and a name without a dot is returned as it is.
			string name = fileName.Substring(fileName.LastIndexOf('/') + 1);
			int dot = name.LastIndexOf('.');
			return dot == -1 ? name : name.Substring(0, dot);
		}
	}
}
