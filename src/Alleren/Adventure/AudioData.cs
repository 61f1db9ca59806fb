/*
 * Describes one sound command from the script as a kind (bgm, se, voice) plus a state (play,
 * pause, restart, stop). Execute carries it out by calling the matching SoundManager method. Sound
 * effects and voices hand over the whole object, so loop and time reach the manager. Bgm passes
 * only the file name and also records it in GameDatas.prev_bgm_file_name.
 */
using System;
using UnityEngine;

namespace Alleren.Adventure
{
	/// <summary>
	/// オーディオのデータ.
	/// </summary>
	public class AudioData : ScriptData
	{
		public string file_name = null;
		public AudioType audio_type;
		public AudioState audio_state;
		public bool loop;
		/// <summary>
		/// -1 when the tag gave no time.
		/// </summary>
		public int time;

		/// <summary>
		/// オーディオのデータ
		/// </summary>
		/// <param name="file_name">ファイル名.</param>
		/// <param name="audio_type">種類.</param>
		public AudioData(string file_name, AudioType audio_type, AudioState audio_state, bool loop, int time = -1)
		{
			TypeName = typeof(AudioData);
			// Removes every "audio/" from the name, so "audio/bgm01" is stored as "bgm01";
			// file_name must not be null here.
			file_name = file_name.Replace ("audio/", string.Empty);
			this.file_name = file_name;
			this.audio_type = audio_type;
			this.audio_state = audio_state;
			this.loop = loop;
			this.time = time;
		}

		public override string ToString ()
		{
			return string.Format ("audio data:file_name={0},audio_type={1},audio_state={2},loop={3},time={4},",file_name,audio_type,audio_state,loop,time);
		}

		/// <summary>
		/// Unhandled pairs, such as voice with pause, only log a warning.
		/// </summary>
		public void Execute(Alleren.Lib.SoundManager soundMng) {
			switch (audio_type) {
			case AudioType.se:
				switch (audio_state) {
				case AudioState.play:
					soundMng.PlaySe (this);
					break;
				case AudioState.pause:
					soundMng.PauseSe (this);
					break;
				case AudioState.restart:
					soundMng.RestartSe (this);
					break;
				case AudioState.stop:
					soundMng.StopSe (this);
					break;
				default:
					Debug.LogWarning ("audio_state is undefind...");
					break;
				}
				break;
			case AudioType.bgm:
				switch (audio_state) {
				case AudioState.play:
					soundMng.PlayBgm (file_name);
					// Remembered after play and cleared on stop; pause and restart leave it
					// unchanged.
					GameDataManager.GameDatas.prev_bgm_file_name = file_name;
					break;
				case AudioState.pause:
					soundMng.PauseBgm ();
					break;
				case AudioState.restart:
					soundMng.RestartBgm ();
					break;
				case AudioState.stop:
					soundMng.StopBgm ();
					GameDataManager.GameDatas.prev_bgm_file_name = string.Empty;
					break;
				default:
					Debug.LogWarning ("audio_state is undefind...");
					break;
				}
				break;
			case AudioType.voice:
				switch (audio_state) {
				case AudioState.play:
					soundMng.PlayVoice (this);
					break;
				default:
					Debug.LogWarning ("audio_state is undefind...");
					break;
				}
				break;
			default:
				Debug.LogWarning ("audio_type is undefind...");
				break;
			}
		}
		
		public enum AudioState
		{
			play = 0,
			pause = 1,
			restart = 2,
			stop = 3
		}
		
		public enum AudioType
		{
			bgm = 0,
			se = 1,
			voice = 2
		}
	}
}
