/*
 * Loads adventure background and character images from files under Application.persistentDataPath
 * into UITexture widgets, and also holds a small Unix-time helper. BgTexLoad and CharaTexLoad
 * record each successfully shown file name in GameDataManager.GameDatas, and ReLoadImage reads
 * those names back to restore both images when the scenario screen reloads. A missing image file
 * is reported to the server through a ServerRequest on a new GameObject. When the app is paused,
 * the current scenario progress and stamina values are sent to the server the same way.
 */
using UnityEngine;
using System;
using System.IO;

namespace Alleren.Adventure{
public class ImageLoad : MonoBehaviour
{

	/// <summary>
	/// Sends the missing path together with the app, user, language, OS and version under the
	/// tutorial_traking API; nothing here waits for or checks the reply.
	/// </summary>
	private void NotImageErrorPush(string Path)
	{
		var obj = new GameObject("Image_Error");
		var handle = obj.AddComponent<ServerRequest>();
		var param = new WWWForm();
		param.AddField("tracking_id",Path);
		param.AddField("app_id",GameDataManager.GameDatas.app_number);
		param.AddField("uid", GameDataManager.GameDatas.user_id);
		param.AddField("language", GameDataManager.GameDatas.select_lang);
		param.AddField("os",SystemInfo.operatingSystem);
		param.AddField("version", Application.version);
		handle.SetParam(ServerRequest.eApi.tutorial_traking, param, true, true, false, false, 0);
	}

	/// <summary>
	/// Converts between DateTime and whole seconds since 1970-01-01; for example 1970-01-01
	/// 00:01:30 gives 90, and 90 gives that DateTime back, with any fractional second dropped by
	/// the long cast.
	/// </summary>
	public static class TimeUtil
	{
		private static DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);

		public static long GetUnixTime(DateTime dateTime)
		{
			return (long)(dateTime - UnixEpoch).TotalSeconds;
		}

		public static DateTime GetDateTime(long unixTime)
		{
			return UnixEpoch.AddSeconds(unixTime);
		}
	}
	
	/// <summary>
	/// Returns the whole file as one array; FileMode.Open throws if the file is absent, so
	/// BgTexLoad and CharaTexLoad check File.Exists before calling it.
	/// </summary>
	private byte[] LoadBytes(string path)
	{
		FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open);
		BinaryReader bin = new BinaryReader(fs);
		byte[] result = bin.ReadBytes((int)bin.BaseStream.Length);
		bin.Close(); 
		return result;
	}

	//シナリオ画面Reload時の画像の呼び出し
	public void ReLoadImage(UITexture Bg,UITexture Chara)
	{
		// A null or empty stored name means nothing was loaded or the last load failed, so that
		// image is left unchanged; the 0x0 texture is resized by LoadImage to the decoded image.
		if (GameDataManager.GameDatas.prev_bg_file_name != null && GameDataManager.GameDatas.prev_bg_file_name != string.Empty)
		{
			Debug.Log("シナリオの続きからの背景 : " + GameDataManager.GameDatas.prev_bg_file_name);
			var bgTex = new Texture2D(0, 0);
			bgTex.LoadImage (this.LoadBytes (Application.persistentDataPath + 
			                                 "/resource/texture/adventure/background/" + 
			                                 GameDataManager.GameDatas.prev_bg_file_name));

			Bg.mainTexture = bgTex;
			bgTex.name = "ReLoadBg";
		}

		if (GameDataManager.GameDatas.prev_chara_file_name != null && GameDataManager.GameDatas.prev_chara_file_name != string.Empty)
		{
			var charaTex = new Texture2D(0, 0);
			Debug.Log("シナリオの続きからの立ち絵 : " + GameDataManager.GameDatas.prev_chara_file_name);
			charaTex.LoadImage (this.LoadBytes (Application.persistentDataPath + 
			                                    "/resource/texture/adventure/character/" + 
			                                    GameDataManager.GameDatas.prev_chara_file_name));

			Chara.mainTexture = charaTex;
			charaTex.name = "ReLoadChara";
		}
	}
	
	//背景差分を読み込むメソッド
	public void BgTexLoad(string m_BgFilePath,UITexture BackgroundTex,Texture BlackGroundTex){
		
		// The widget's name doubles as a record of the file it shows, so passing the same path
		// again skips all disk work; a failure renames it to "Black", so a later call with a real
		// path loads again.
		if (BackgroundTex.name != m_BgFilePath)
		{
			var bgTex = new Texture2D (0, 0);
//通常の処理
			if(!Directory.Exists(Application.persistentDataPath + 
				                     "/resource/texture/adventure/background/" + 
				                     m_BgFilePath))
			{
				if(File.Exists (Application.persistentDataPath + 
					                "/resource/texture/adventure/background/" + 
					                m_BgFilePath))
				{		
					bgTex.LoadImage (this.LoadBytes (Application.persistentDataPath + 
					                                 "/resource/texture/adventure/background/" + 
					                                 m_BgFilePath));
					bgTex.name = m_BgFilePath;
				
					BackgroundTex.mainTexture = bgTex;
					BackgroundTex.name = m_BgFilePath;
					GameDataManager.GameDatas.prev_bg_file_name = m_BgFilePath;
				}
//ファイルが見つからなければ、エラー用の真っ黒画像を表示
				else{
					BackgroundTex.mainTexture = BlackGroundTex;
					BackgroundTex.name = "Black";
					// Only a missing file is reported; the directory case above sends nothing.
					NotImageErrorPush(m_BgFilePath);
					m_BgFilePath = "";
					// Clearing the stored name makes ReLoadImage skip the background on the next
					// reload.
					GameDataManager.GameDatas.prev_bg_file_name = "";
				}
			}
			else{
				BackgroundTex.mainTexture = BlackGroundTex;
				BackgroundTex.name = "Black";
				m_BgFilePath = "";
				GameDataManager.GameDatas.prev_bg_file_name = "";
			}
			// Runs in every branch, including the black ones where the new texture was never
			// assigned to the widget.
			bgTex.Apply (true, true);
		}
	}

	//立ち絵画像を読み込むメソッド
	public void CharaTexLoad(string m_CharaFilePath,UITexture CharacterImage){

		// Same name-as-record check as BgTexLoad; "NoneFile" marks a missing file and "None" a
		// directory path, and either differs from any real path so a retry reloads.
		if (CharacterImage.name != m_CharaFilePath)
		{
			var charaTex = new Texture2D (0, 0);


			if (!Directory.Exists (Application.persistentDataPath + 
				    "/resource/texture/adventure/character/" + 
				    m_CharaFilePath)) {
			
				if(File.Exists (Application.persistentDataPath + 
					"/resource/texture/adventure/character/" + 
					m_CharaFilePath))
				{
			
					charaTex.LoadImage (this.LoadBytes (Application.persistentDataPath + 
					                                    "/resource/texture/adventure/character/" + 
					                                    m_CharaFilePath));

			
					charaTex.name = m_CharaFilePath;
					CharacterImage.mainTexture = charaTex;
					CharacterImage.name = m_CharaFilePath;
					GameDataManager.GameDatas.prev_chara_file_name = m_CharaFilePath;
				}
				else{
					// A null texture leaves the portrait empty rather than black.
					CharacterImage.mainTexture = null;
					CharacterImage.name = "NoneFile";
					NotImageErrorPush(m_CharaFilePath);
					m_CharaFilePath = "";
					GameDataManager.GameDatas.prev_chara_file_name = "";
				}
			} 
			else {
				CharacterImage.mainTexture = null;
				CharacterImage.name = "None";
				m_CharaFilePath = "";
				GameDataManager.GameDatas.prev_chara_file_name = "";
			}
			charaTex.Apply (true, true);
		}
	}

	/// <summary>
	/// Unity calls this with true when the app goes to the background; only that case sends
	/// progress.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus)
		{
			var param = new WWWForm();
			GameData data = GameDataManager.GameDatas;
			
			var obj = new GameObject ("user_route_update");
			var handle = obj.AddComponent <ServerRequest>();
			
			if (!data.extra_scenario_on) {

				// Route 7 or 8 is rewritten to 4 in the shared GameData itself, so the change also
				// holds after the app resumes.
				if(data.route_id == "7"||
				   data.route_id == "8")
				{
					data.route_id = "4";
				}
				
				param.AddField("app_id",GameDataManager.GameDatas.app_number);
				param.AddField ("route_id", data.route_id);
				param.AddField ("chapter_id", data.chapter_index);
				param.AddField ("scenario_id", data.scenario_id);
				param.AddField ("line", data.scenario_progress_cnt.ToString ());
				// The receipt field is sent only when a receipt is stored.
				if(data.purchase_receipt != null)
				{
					param.AddField ("purchase_receipt", data.purchase_receipt);
				}
				param.AddField ("heart", data.tap_stamina);
				param.AddField ("extra_heart", data.extra_tap_stamina);
				param.AddField ("enjoyment", data.special_branch);
				param.AddField("uid", GameDataManager.GameDatas.user_id);
				param.AddField("language", data.select_lang);
				param.AddField("os", SystemInfo.operatingSystem);
				param.AddField("version", Application.version);
				
			} else {
				
				// In an extra scenario the saved main-story position fills scenario_id and line,
				// and the current scenario goes into the extra_ fields.
				if(data.route_id == "7"||
				   data.route_id == "8")
				{
					data.route_id = "4";
				}
				
				param.AddField("app_id",GameDataManager.GameDatas.app_number);
				param.AddField ("route_id", data.route_id);
				param.AddField ("chapter_id", data.chapter_index);
				param.AddField ("scenario_id", data.save_scenario_id);
				param.AddField ("line", data.save_action_index.ToString ());
				
				param.AddField ("extra_scenario_id", data.scenario_id);
				param.AddField ("extra_line", data.action_index);
				if(data.purchase_receipt != null)
				{
					param.AddField ("purchase_receipt", data.purchase_receipt);
				}
				param.AddField ("heart", data.tap_stamina);
				param.AddField ("extra_heart", data.extra_tap_stamina);
				param.AddField ("enjoyment", data.special_branch);
			
				param.AddField("uid", GameDataManager.GameDatas.user_id);
				param.AddField("language", data.select_lang);
				param.AddField("os", SystemInfo.operatingSystem);
				param.AddField("version", Application.version);

			}

			
			// One request is sent for whichever branch built the form.
			handle.SetParam 
				(ServerRequest.eApi.route_update, param, true, true, false, false, 0);
		}
	}
}
}
