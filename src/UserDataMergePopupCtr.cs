/*
 * Asks whether to merge this user's data. Yes shows a loading overlay and sends a merge request.
 * If the response carries a uid, that uid is saved and a start-up request is made with it; a
 * successful start-up stores the returned JSON and reloads the Home scene. No shows a localized
 * message popup instead.
 */
using UnityEngine;
using System.Collections;

using Alleren.Lib;

public class UserDataMergePopupCtr : LorvitiaBasePopup
{
	public GameObject LoadingObj;
	public GameObject FirstObj;

	#region START
	protected override void Start()
	{
		LoadingObj.SetActive( false );
		FirstObj.SetActive ( true );
	}

	#endregion START

	public void OnClickYesBtn()
	{
		// API
		UserDataMergePush();
	}

	public void OnClickNoBtn()
	{
		// Opening the message through CallPopup replaces the controller's current popup, which may
		// be this one.
		Hashtable args = new Hashtable();
		string disText = GameDataManager.start_up_json["app"]["lang"][GameDataManager.GameDatas.select_lang]["label_facebook_missing_discri"].str;
		disText = System.Text.RegularExpressions.Regex.Unescape( disText );
		args.Add("message_text", disText );
		PopupController.CallPopup(PopupController.ePopup.MessagePopup, args);
	}

	private void UserDataMergePush()
	{
		// Loading Start.
		LoadingObj.SetActive( true );

		GameObject api_execution = new GameObject("USER_DATA_MERGE");
		ServerRequest api_script = api_execution.AddComponent<ServerRequest>();
		api_script.ApiCallback += OnCallbackUserDataMergeAPI;
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("uid", GameDataManager.GameDatas.user_id );
		wwwForm.AddField("language", GameDataManager.GameDatas.select_lang );
		wwwForm.AddField("os", SystemInfo.operatingSystem );
		wwwForm.AddField ("app_id", GameDataManager.GameDatas.app_number);
		wwwForm.AddField ("version",Application.version);
		api_script.SetParam(ServerRequest.eApi.users_merge_account, wwwForm);
	}

	private void OnCallbackUserDataMergeAPI( ServerRequest.eApi apiType, JSONObject json )
	{
		if (json != null){
			// Only a response with a non-null uid continues; a non-null response without one
			// leaves the loading overlay on and starts nothing further.
			if (!json["user"]["uid"].IsNull) {
				GameDataManager.GameDatas.user_id = json ["user"] ["uid"].str;
				GameDataManager.SaveData ();
				// The new uid is saved locally before the start-up call, so it is kept even if the
				// start-up request fails.
				StartUpAPIMerge (json ["user"] ["uid"].str);
			}
		}else{
			Close();
		}
	}

	private void StartUpAPIMerge( string uid )
	{
		GameObject api_execution = new GameObject("START_UP_API");
		ServerRequest api_script = api_execution.AddComponent<ServerRequest>();
		api_script.ApiCallback += OnCallbackStartUpAPIMerge;
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("uid", uid );
		wwwForm.AddField("language", GameDataManager.GameDatas.select_lang );
		wwwForm.AddField("os", SystemInfo.operatingSystem );
		wwwForm.AddField ("app_id", GameDataManager.GameDatas.app_number);
		wwwForm.AddField ("version",Application.version);
		api_script.SetParam(ServerRequest.eApi.start_up, wwwForm);
	}

	private void OnCallbackStartUpAPIMerge( ServerRequest.eApi apiType, JSONObject json )
	{
		// The overlay is hidden before the response is checked, so it also disappears when the
		// response is null and nothing else happens.
		LoadingObj.SetActive( false );

		if ( json != null ){
			// A status of 0 counts as success; any other status quits the application.
			if ( (int)json["status"].n == 0 ){
				GameDataManager.SetStartUpJson( json );
				// SceneManager: Home
				UnityEngine.SceneManagement.SceneManager.LoadScene( "Home" );
			}else{
				Application.Quit();
			}
		}
	}
}
