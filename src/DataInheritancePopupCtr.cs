/*
 * Handles an account transfer popup that links the account through Facebook login. Awake
 * initializes the Facebook SDK, or activates the app if the SDK is already initialized. The login
 * button asks for read permissions, and after a successful login the token details are posted to
 * the server's Facebook login API. The reply opens a message popup when its uid equals the
 * start-up uid, and the user data merge popup otherwise. Closing first sends a user update when
 * the account is Facebook-linked but not logged in.
 */
using UnityEngine; 
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

// データ引き継ぎのポップアップ
// CSV名：引き継ぎポップアップ
public class DataInheritancePopupCtr : LorvitiaBasePopup 
{
	
	
	protected override void Awake()
	{
		base.Awake();
		// FBの初期化処理
		FBInitialize();
	}

	// 閉じるボタン
	public void OnClickCloseBtn()
	{
		// Only a linked account that is not logged in triggers the user_update request. No
		// callback is attached, so Close runs at once and the reply is not read.
		if((int)GameDataManager.time_now_json["user"]["fb_linked"].n == 1)
        {           
            if ((int)GameDataManager.time_now_json["user"]["fb_logged_in"].n == 0)
            {
                GameObject obj = new GameObject("ONEMORE_FB_LOGIN_CANCEL");
                ServerRequest api = obj.AddComponent<ServerRequest>();
                WWWForm form = new WWWForm();
                form.AddField("disabled_connnect_facebook", "false");
                form.AddField("uid", GameDataManager.GameDatas.user_id);
                form.AddField("language", GameDataManager.GameDatas.select_lang);
                form.AddField("os", SystemInfo.operatingSystem);
                form.AddField("app_id", GameDataManager.GameDatas.app_number);
                form.AddField("version", Application.version);
                api.SetParam(ServerRequest.eApi.user_update, form);
            }
        }
       
		Close();
	}

	// FBログインボタン
	public void OnClickFBLoginBtn()
	{
		// fb認証
		// アクセスに必要な情報
        var permissions = new List<string>()
        {
            "email",
            "public_profile",
            "user_friends",
        };
		// The result arrives in AuthCallBack. FBInitialize in Awake has to run before this.
		Facebook.Unity.FB.LogInWithReadPermissions(permissions, AuthCallBack);
	}

    /// <summary>
    /// FB Login認証コールバック
    /// </summary>
    void AuthCallBack(Facebook.Unity.ILoginResult result)
    {
        // Success is judged by FB.IsLoggedIn, not by the result argument. The times are sent
        // through ToString and the permissions as one comma-separated string, such as
        // "email,public_profile".
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            // トークン情報を表示: アクセストークン取得
			Facebook.Unity.AccessToken acToken = Facebook.Unity.AccessToken.CurrentAccessToken;
			// アクセストーク情報(TOKEN, USER_ID, EXPIRATION_TIME, LAST_REFRESH, PERMISSIONS)
			FacebookLoginPush(acToken.TokenString,acToken.UserId,acToken.ExpirationTime.ToString(),acToken.LastRefresh.ToString(), string.Join(",", acToken.Permissions));

        }
        else
        {
            Debug.Log("ログインキャンセル");
        }
    }

    /// <summary>
    /// FB SDK初期化
    /// </summary>
    void FBInitialize()
    {
        if (!Facebook.Unity.FB.IsInitialized)
        {
            // SDKが初期化されていない場合は初期化。
            Facebook.Unity.FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // 初期化できていたら、ここで何かしらの処理
            Facebook.Unity.FB.ActivateApp();
        }
    }

    /// <summary>
    /// FB SDK初期化のコールバック
    /// </summary>
    private void InitCallback()
    {
        if (Facebook.Unity.FB.IsInitialized)
        {
            // 初期化できていたら、ここで何かしらの処理
            Facebook.Unity.FB.ActivateApp();
        }
        else
        {
            // 失敗したらDebug
            Debug.Log("Facebook SDKの初期化に失敗しました");
        }
    }

    /// <summary>
    /// FB SDK非アクティブ時の処理
    /// </summary>
    /// <param name="isGameShown"></param>
    private void OnHideUnity(bool isGameShown)
    {
        // Game time is paused while the SDK hides the game and set back to 1 when it is shown
        // again.
        if (!isGameShown)
        {
            // IsActiveがfalseになったら止める
            Time.timeScale = 0;
        }
        else
        {
            // IsActiveがtrueになったら再起動
            Time.timeScale = 1;
        }
    }

    void FacebookLoginPush(string FB_token,string FB_id,string FB_ExTime,string FB_LastRefresh,string FB_permissions)
	{

        GameObject obj = new GameObject("FB_LOGIN");
        ServerRequest api = obj.AddComponent<ServerRequest>();
        // The reply goes to OnCallbackFacebookAPI. A null reply is ignored and the popup stays
        // open.
        api.ApiCallback += this.OnCallbackFacebookAPI;

        WWWForm form = new WWWForm();
        form.AddField("access_token", FB_token);
        form.AddField("user_id", FB_id);
        form.AddField("expiration_time", FB_ExTime);
        form.AddField("last_refresh", FB_LastRefresh);
        form.AddField("permissions", FB_permissions);
        form.AddField("uid", GameDataManager.GameDatas.user_id);
        form.AddField("language", GameDataManager.GameDatas.select_lang);
        form.AddField("os", SystemInfo.operatingSystem);
        form.AddField("app_id", GameDataManager.GameDatas.app_number);
        form.AddField("version", Application.version);
        
        api.SetParam(ServerRequest.eApi.users_login_facebook, form);
    }
    void OnCallbackFacebookAPI(ServerRequest.eApi apiType, JSONObject json)
	{
		// USER_UIDが(端末)と違う	場合
		if (json != null)
		{
			// Compares the server's uid with the uid from the start-up JSON. When they are equal,
			// only the localized login message is shown.
			if(GameDataManager.start_up_json["user"]["uid"].str == json["user"]["uid"].str)
			{
				Hashtable hash = new Hashtable();
				string tempStr = GameDataManager.start_up_json["app"]["lang"][GameDataManager.GameDatas.select_lang]["label_account_login"].str;
				tempStr = Regex.Unescape(tempStr);
				hash.Add("message_text",tempStr);
				PopupController.CallPopup(PopupController.ePopup.MessagePopup, hash);



			}
			else
			{
				PopupController.CallPopup(PopupController.ePopup.UserDataMergePopup);
				
			}
		}
	}

}
