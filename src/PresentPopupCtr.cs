/*
 * Lists presents held on the server that add hearts or bonus hearts to the saved game data, and
 * claims them one at a time or all at once. Start requests the list, and the reply callback sets
 * up the optional video-ad row, sizes the value and ID arrays, and builds one row per non-ad
 * present from a template. Each row is named by its index into those arrays. Claim handlers read
 * that index back from the row name, update tap_stamina or extra_tap_stamina, save, send the
 * claimed IDs to the server and remove the rows. Heart claims that would pass MaxHeart either
 * offer to cap at MaxHeart or leave the heart rows unclaimed.
 */
using UnityEngine;
using System.Collections;

public class PresentPopupCtr : LorvitiaBasePopup
{
	public GameObject AdPlayObj;
	public GameObject LoadObj;
	public GameObject AllGetResultObj;
	public GameObject GetResultObj;
	public GameObject PresentTempleObj;
	public GameObject AllGetBtnObj;
	public GameObject OverRecoveryObj;
	public Transform GridTrans;

	public UILabel AllGetResultLbl;
	public UILabel GetResultLbl;
	public GameObject OverRecoveryLbl;
	public UILabel AdTitleLbl;
	public UILabel AdDiscriLbl;

	/// <summary>
	/// Last list reply. CreatePresent walks the list of its first element, and UsePresentLimit
	/// reads its "timestamp" as the current time for expiry.
	/// </summary>
	private JSONObject m_PresentJson;
	private GameData m_pGameData;

	/// <summary>
	/// Parallel arrays indexed by the number in each row's name. They are sized to the full present
	/// count, ad entries included, so trailing slots can stay unused.
	/// </summary>
	private int[] m_PresentValue;
	private string[] m_PresentID;
	/// <summary>
	/// Totals for the bulk claim, reset at the start of each press of the all-get button.
	/// </summary>
	private int heart;
	private int ex_heart;

	/// <summary>
	/// Row and bracketed ID string kept between PresentGet and the over-recovery Ok or No handlers;
	/// m_PresentId is what UsePresent sends for a single claim.
	/// </summary>
	private GameObject m_PresentObj;
	private string m_PresentId;
	/// <summary>
	/// Set by OnClickAllGetBtn before it calls AllGetResultText, so the over-recovery label shows
	/// when heart rows were left unclaimed.
	/// </summary>
	bool AllGetOverRecoveryFlg;

	protected override void Start()
	{
		base.Start();
		m_pGameData = GameDataManager.GameDatas;

		heart = 0;
		ex_heart = 0;
		AllGetOverRecoveryFlg = false;

		AllGetResultObj.SetActive (false);
		GetResultObj.SetActive (false);
		OverRecoveryObj.SetActive (false);

		// The rows are built only in this request's callback; until it arrives, the loading object
		// is shown and the grid hidden.
		ServerPresentCheck ();
	}

	private void CreatePresent()
	{
		// count advances only for non-ad presents, so row names stay dense. For example, entries
		// [heart, video_ads, bonus] give rows "0" and "1", and the arrays hold the heart at 0 and
		// the bonus at 1.
		int count = 0;
		foreach(JSONObject present in m_PresentJson [0].list) {
			if (present ["present_type"].str != "video_ads") {
				GameObject thumbnailObj = UnityEngine.Object.Instantiate (this.PresentTempleObj);
				thumbnailObj.transform.SetParent (this.GridTrans, false);
				thumbnailObj.name = count.ToString ();
				thumbnailObj.transform.Find ("PresentTitle/TitleLbl").GetComponent<UILabel> ().text = present ["name"].str + " +" + present ["value"].n;
				// UsePresentLimit may destroy this row when under a minute remains, but the arrays
				// below are still filled for this index.
				UsePresentLimit (present ["available_till"].str, thumbnailObj);
				thumbnailObj.transform.Find ("PresentDiscri/DiscriLbl").GetComponent<UILabel> ().text = System.Text.RegularExpressions.Regex.Unescape (present ["description"].str);
				string type = present ["present_type"].str;
				// The first letter is put in upper case, as clicks compare the label to "Heart".
				type = type.Substring (0, 1).ToUpper () + type.Substring (1);
				thumbnailObj.transform.Find ("ThumTex/PresentTypeTex/Lbl").GetComponent<UILabel> ().text = type;

				m_PresentValue [count] = (int)present ["value"].n;
				m_PresentID [count] = present ["id"].str;
				count++;
			}
		}
		LoadObj.SetActive (false);
		// The template is destroyed after cloning, so rows can be built only once per popup.
		Object.DestroyObject (PresentTempleObj);
		this.GridTrans.gameObject.GetComponent<UIGrid>().Reposition();
	}

	/// <summary>
	/// Writes the remaining time in its largest nonzero unit, measured against the server's
	/// timestamp rather than the device clock. For example, 1 day 5 hours shows 1 with the days
	/// label, 3 hours 20 minutes shows 3 with the hours label, and under one minute destroys the
	/// row.
	/// </summary>
	private void UsePresentLimit(string TimeStamp,GameObject Obj)
	{
		string ExpiredTex = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["label_present_period"].str;
		// The string is parsed as int and then widened, so the value must fit in an int.
		long unixTimeStampPresent=int.Parse(TimeStamp);//UnixTime
		System.DateTime expiredDay = TimeUtil.GetDateTime(unixTimeStampPresent);//変換後取得する時間
	
		// The "timestamp" field of the list reply is parsed the same way and serves as "now".
		long  unixTimeStampApi=int.Parse(m_PresentJson["timestamp"].str);
		System.DateTime nowDay = TimeUtil.GetDateTime(unixTimeStampApi);
		System.TimeSpan presentPeriod = expiredDay - nowDay;
		if (presentPeriod.Days == 0) {
			if (presentPeriod.Hours == 0) {
				if (presentPeriod.Minutes == 0 || presentPeriod.Minutes < 0) {
					Object.Destroy (Obj);
				} else {
					string Minute= GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["label_present_minute"].str;
					Obj.transform.Find ("UseDay/Expiredlbl").GetComponent<UILabel> ().text = ExpiredTex + " " + presentPeriod.Minutes + Minute;	
				}
			} else {
				string Hour = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["label_present_hour"].str;
				Obj.transform.Find ("UseDay/Expiredlbl").GetComponent<UILabel> ().text = ExpiredTex + " " + presentPeriod.Hours + Hour;
			}
		} else {
			string day = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["label_present_days"].str;
			Obj.transform.Find ("UseDay/Expiredlbl").GetComponent<UILabel> ().text = ExpiredTex + " " + presentPeriod.Days+ day;
		}
	}

	#region Event

	public void OnClickAdPlayBtn(){
		GameObject.Find("UnityAdsManager").GetComponent<UnityAdsCtr>().ShowUnityAds();
	}

	public void OnClickCloseBtn ()
	{
		// The ad counter is cleared on close once it reaches 2, and saved so the reset persists.
		if (GameDataManager.GameDatas.video_ad_count >= 2) {
			GameDataManager.GameDatas.video_ad_count = 0;
			GameDataManager.SaveData ();
		}
		HomePageCtr homePageCtr = new HomePageCtr ();
		homePageCtr.PresentCountCheck ();
		// The popup closes in this request's callback, after the list reply or a failure.
		ServerPresentCheckClose ();
	}

	/// <summary>
	/// The row's name gives the array index, and the "Heart" type label chooses between hearts and
	/// bonus hearts. The ID is wrapped in brackets as a one-item list, the same shape as the bulk
	/// claim's "[id1,id2,]".
	/// </summary>
	public void OnClickGetBtn(GameObject Obj){
		if (Obj.transform.Find ("ThumTex/PresentTypeTex/Lbl").GetComponent<UILabel> ().text == "Heart") {
			m_PresentId = "["+m_PresentID [int.Parse (Obj.name)]+"]";
			PresentGet (true, m_PresentValue [int.Parse (Obj.name)], Obj);
		} else {
			m_PresentId = "["+m_PresentID [int.Parse (Obj.name)]+"]";
			PresentGet (false, m_PresentValue [int.Parse (Obj.name)], Obj);
		}
	}

	/// <summary>
	/// Hearts are added only while the total stays at or below MaxHeart. For example, with MaxHeart
	/// 5 and stamina 3, a present of 2 gives 5 and is claimed, while a present of 3 gives 6 and
	/// falls to the else branch. The result label is filled first but shown only when a claim goes
	/// through.
	/// </summary>
	private void PresentGet(bool do_heart,int recovery,GameObject PresentObj){
		if (do_heart) {
			switch (m_pGameData.select_lang) {
			case "ja":
				GetResultLbl.text = "ハートを" +recovery+ "回復しました。";
				break;
			case "fr":
				GetResultLbl.text = "Nombre de Coeurs récupérés " + recovery;
				break;
			default:
				GetResultLbl.text = "Heart recovered " + recovery;
				break;
			}
			int haveHeart= m_pGameData.tap_stamina + recovery;
			if (haveHeart < GameDataManager.MaxHeart+1) {
				m_pGameData.tap_stamina+=recovery;
				GameDataManager.SaveData ();
				UsePresent (m_PresentId);
				// Detaching before the deferred Destroy drops the row from childCount and from
				// Reposition within this frame.
				PresentObj.transform.parent = null;
				Object.DestroyObject (PresentObj);
				this.GridTrans.gameObject.GetComponent<UIGrid>().Reposition();
				GridTrans.gameObject.SetActive (false);
				GetResultObj.SetActive (true);
				if (GridTrans.childCount == 0) {
					AllGetBtnObj.SetActive (false);
				}
			} else {
				// Below MaxHeart-1 the confirm panel offers to cap. Otherwise a message popup
				// refuses the claim; for example, stamina 4 with MaxHeart 5 gets the message.
				if (m_pGameData.tap_stamina < GameDataManager.MaxHeart-1) {
					m_PresentObj = PresentObj;
					GridTrans.gameObject.SetActive (false);
					OverRecoveryObj.SetActive (true);
				} else {
					string message = GameDataManager.start_up_json["app"]["lang"] [GameDataManager.GameDatas.select_lang]["label_present_unavailable"].str;
					message=System.Text.RegularExpressions.Regex.Unescape(message);
					Hashtable ht = new Hashtable();
					ht.Add("message_text", message);
					PopupController.CallPopup(PopupController.ePopup.MessagePopup, ht, null);
				}
			}
		} else {
			switch (m_pGameData.select_lang) {
			case "ja":
				GetResultLbl.text = "ボーナスハートを" +recovery+ "回復しました。";
				break;
			case "fr":
				GetResultLbl.text = "J'ai récupéré " +  recovery + " coeurs spéciaux.";
				break;
			default:
				GetResultLbl.text = "I recovered " + recovery + " special hearts.";
				break;
			}
			// Bonus hearts have no cap, so this branch always claims.
			UsePresent (m_PresentId);
			// The loading object stays up until CallBackUsePresentApi hides it on success.
			LoadObj.SetActive (true);
			m_pGameData.extra_tap_stamina +=recovery;
			GameDataManager.SaveData ();
			PresentObj.transform.parent = null;
			Object.DestroyObject (PresentObj);
			this.GridTrans.gameObject.GetComponent<UIGrid>().Reposition();
			GridTrans.gameObject.SetActive (false);
			GetResultObj.SetActive (true);
			if (GridTrans.childCount == 0) {
				AllGetBtnObj.SetActive (false);
			}
		}
	}

	public void OnClickGetOkBtn(){
		GridTrans.gameObject.SetActive (true);
		GetResultObj.SetActive (false);
		// The ad row counts as a child, so the popup stays open while it is in the grid.
		if (GridTrans.childCount == 0) {
			OnClickCloseBtn ();
		}
	}
		
	/// <summary>
	/// Claims every row except the ad row. heart and ex_heart start again from 0 on each press.
	/// </summary>
	public void OnClickAllGetBtn(){
		// The row named "AdPlay" is skipped because its name is not an array index. Totals are
		// summed per type from the same arrays the single claim uses.
		if(GridTrans.childCount != 0){
		string UseIDStr=string.Empty;
			heart = 0;
			ex_heart = 0;
			foreach (Transform child in GridTrans) {
				if (child.gameObject.name != "AdPlay") {
					UseIDStr += m_PresentID [int.Parse (child.gameObject.name)] + ",";
					if (child.Find ("ThumTex/PresentTypeTex/Lbl").GetComponent<UILabel> ().text == "Heart") {
						heart += m_PresentValue [int.Parse (child.gameObject.name)];
					} else {
						ex_heart += m_PresentValue [int.Parse (child.gameObject.name)];
					}
				}
			}	
			// For example, with MaxHeart 5, stamina 1 and heart rows worth 3, the total is 4 and
			// everything is claimed.
			int haveHeart = heart + m_pGameData.tap_stamina;
			// As for a single claim, a bulk total exactly equal to MaxHeart is claimed in full.
			if (haveHeart < GameDataManager.MaxHeart+1) {
				UsePresent ("[" + UseIDStr + "]");
				LoadObj.SetActive (true);
				AllGetResultText (heart, ex_heart);
				AllGetResultObj.SetActive (true);
				foreach (Transform child in GridTrans) {
					if (child.gameObject.name != "AdPlay") {
						// Destroy is deferred to frame end, so removing children while iterating
						// over GridTrans here is allowed.
						Destroy (child.gameObject);
					}
				}
				AllGetOverRecoveryFlg = false;
			} else {
				// When hearts would overflow, only bonus rows are claimed and heart rows stay.
				// heart is reset so the result reports no hearts. Appending to a null string
				// starts from empty, so with no bonus rows the request sends "[]".
				UseIDStr = null;
				heart = 0;
				ex_heart = 0;
				foreach (Transform child in GridTrans) {
					if (child.gameObject.name != "AdPlay"&& child.Find ("ThumTex/PresentTypeTex/Lbl").GetComponent<UILabel> ().text != "Heart") {
						ex_heart+= m_PresentValue[int.Parse (child.gameObject.name)];
						UseIDStr+= m_PresentID [int.Parse (child.gameObject.name)] + ",";
						Destroy (child.gameObject);
						this.GridTrans.gameObject.GetComponent<UIGrid> ().Reposition ();
					}
				}
				GridTrans.gameObject.SetActive (false);
				AllGetOverRecoveryFlg = true;
				UsePresent ("[" + UseIDStr + "]");
				LoadObj.SetActive (true);
				AllGetResultText (heart, ex_heart);
				AllGetResultObj.SetActive (true);
			}
		}
	}
		



	/// <summary>
	/// Picks the message by which totals are nonzero, then applies them. Stamina is capped at
	/// MaxHeart; for example, with MaxHeart 5, stamina 2 and recovery 4, stamina becomes 5. Bonus
	/// hearts are added without limit, and the result is saved.
	/// </summary>
	private void AllGetResultText(int recovery_heart,int recovery_ex_heart){
		if (GameDataManager.MaxHeart < recovery_heart) {
			recovery_heart = GameDataManager.MaxHeart;
		}
		if (AllGetOverRecoveryFlg) {
			OverRecoveryLbl.SetActive (true);
		} else {
			OverRecoveryLbl.SetActive (false);
		}
		switch (m_pGameData.select_lang) {
		case "ja":
			if (recovery_heart != 0) {
				if (recovery_ex_heart != 0) {
					AllGetResultLbl.text = "ハートを" + recovery_heart + "回復ました。\n\n" + "ボーナスハートを" + recovery_ex_heart + "回復しました";
				} else {
					AllGetResultLbl.text = "ハートを" + recovery_heart + "回復ました";
				}
			} else {
				AllGetResultLbl.text = "ボーナスハートを" + recovery_ex_heart + "回復しました";
			}
			break;
		case "fr":
			if (recovery_heart != 0) {
				if (recovery_ex_heart != 0) {
					AllGetResultLbl.text = "Le coeur a récupéré " + recovery_heart + "\n\nJ'ai récupéré "+recovery_ex_heart+" coeurs spéciaux.";
				} else {
					AllGetResultLbl.text = "Le coeur a récupéré " + recovery_heart ;
				}
			} else {
				AllGetResultLbl.text = "J'ai récupéré " + recovery_ex_heart+" coeurs spéciaux." ;
			}
			break;
		default:
			if (recovery_heart != 0) {
				if (recovery_ex_heart != 0) {
					AllGetResultLbl.text = "Heart recovered " + recovery_heart + "\n\nI recovered "+recovery_ex_heart+" special hearts.";
				} else {
					AllGetResultLbl.text = "Heart recovered " + recovery_heart ;
				}
			} else {
				AllGetResultLbl.text = "I recovered " + recovery_ex_heart + " special hearts.";
			}
			break;
		}

		int haveHeart = recovery_heart + m_pGameData.tap_stamina;
		if (GameDataManager.MaxHeart < haveHeart) {
			m_pGameData.tap_stamina = GameDataManager.MaxHeart;
		} else {
			m_pGameData.tap_stamina += recovery_heart;
		}
		m_pGameData.extra_tap_stamina += recovery_ex_heart;
		GameDataManager.SaveData ();
	}

	public void OnClickOkBtn(){
		// This can request the list twice. Either callback only keeps the reply and does not
		// rebuild the rows.
		ServerPresentCheckAfter ();
		// Closes once the grid is empty; otherwise it returns to the list and hides the loading
		// object itself.
		if (this.GridTrans.childCount == 0) {
			Close ();
		} else {
			ServerPresentCheckAfter ();
			AllGetResultObj.SetActive (false);
			this.GridTrans.gameObject.SetActive (true);
			LoadObj.SetActive (false);
		}
	}


	/// <summary>
	/// Claims the pending row with stamina set to MaxHeart, so any excess in the present value is
	/// dropped. For example, with MaxHeart 5, stamina 2 and a present of 5, stamina ends at 5.
	/// </summary>
	public void OnClickOverRecoveryOkBtn(){
		UsePresent (m_PresentId);
		LoadObj.SetActive (true);
		m_pGameData.tap_stamina =GameDataManager.MaxHeart;
		GameDataManager.SaveData ();
		m_PresentObj.transform.parent = null;
		Object.DestroyObject (m_PresentObj);
		this.GridTrans.gameObject.GetComponent<UIGrid>().Reposition();
		GridTrans.gameObject.SetActive (false);
		GetResultObj.SetActive (true);
		if (GridTrans.childCount == 0) {
			AllGetBtnObj.SetActive (false);
		}
		OverRecoveryObj.SetActive (false);
	}

	/// <summary>
	/// Cancelling clears the pending row and ID and shows the list again without sending anything.
	/// </summary>
	public void OnClickOverRecoveryNoBtn(){
		OverRecoveryObj.SetActive (false);
		m_PresentObj = null;
		m_PresentId = null;
		GridTrans.gameObject.SetActive (true);
	}
	#endregion

	#region Api

	/// <summary>
	/// Each request gets its own "PRESENT_USE" object. The callback checks only for a null reply,
	/// closing on failure and otherwise hiding the loading object.
	/// </summary>
	private void UsePresent(string id){
		GameObject serverRequestObj = new GameObject("PRESENT_USE");
		ServerRequest ReqServer = serverRequestObj.AddComponent<ServerRequest> ();
		ReqServer.ApiCallback += CallBackUsePresentApi;
		WWWForm wwwForm = new WWWForm ();
		wwwForm.AddField ("uid", GameDataManager.GameDatas.user_id);
		wwwForm.AddField ("language", GameDataManager.GameDatas.select_lang);
		wwwForm.AddField ("os", SystemInfo.operatingSystem);
		wwwForm.AddField ("app_id", GameDataManager.GameDatas.app_number);
		wwwForm.AddField ("version", Application.version);
		wwwForm.AddField ("presents", id);
		ReqServer.SetParam ( ServerRequest.eApi.presents_receive, wwwForm );//API向けURL
	}

	private void CallBackUsePresentApi (ServerRequest.eApi apiType, JSONObject json)
	{
		if( json == null )
		{
			Debug.Log ("通信失敗");
			this.Close();
		}
		else
		{
			LoadObj.SetActive (false);
		}
	}

	private void ServerPresentCheck()
	{
		LoadObj.SetActive (true);
		this.GridTrans.gameObject.SetActive (false);
		GameObject serverRequestObj = new GameObject("PRESENT_CHECK");
		ServerRequest ReqServer = serverRequestObj.AddComponent<ServerRequest> ();
		ReqServer.ApiCallback += CallBackCheckPresentApi;
		WWWForm wwwForm = new WWWForm ();
		wwwForm.AddField ("uid", GameDataManager.GameDatas.user_id);
		wwwForm.AddField ("language", GameDataManager.GameDatas.select_lang);
		wwwForm.AddField ("os", SystemInfo.operatingSystem);
		wwwForm.AddField ("app_id", GameDataManager.GameDatas.app_number);
		wwwForm.AddField ("version", Application.version);
		ReqServer.SetParam (ServerRequest.eApi.presents_list , wwwForm);//API向けURL
	}

	/// <summary>
	/// The ad row is first moved out of the grid so Reposition and childCount ignore it. It is put
	/// back only if the video_ads entry lists at least one network, and video_ad_count is set to
	/// that network count.
	/// </summary>
	private void CallBackCheckPresentApi (ServerRequest.eApi apiType, JSONObject json){
		if( json == null )
		{
			Debug.Log ("通信失敗");
			LoadObj.SetActive (false);
			this.Close();
		}
		else
		{
			GameDataManager.GameDatas.video_ad_count = 0;
			GameDataManager.SaveData ();

			AdPlayObj.transform.SetParent (this.gameObject.transform);
			GridTrans.gameObject.GetComponent<UIGrid>().Reposition();
			AdPlayObj.SetActive (false);

			foreach(JSONObject present in json["presents"].list) {
				if (present ["present_type"].str == "video_ads") {
					AdTitleLbl.text = present ["name"].str;
					AdDiscriLbl.text = System.Text.RegularExpressions.Regex.Unescape (present ["description"].str);
					if (present ["networks"].Count != 0) {
						GameDataManager.GameDatas.video_ad_count = present ["networks"].Count;
						GameDataManager.SaveData ();
						AdPlayObj.transform.SetParent (GridTrans);
						GridTrans.gameObject.GetComponent<UIGrid>().Reposition();
						AdPlayObj.SetActive (true);
					}
				}
			}
			LoadObj.SetActive (false);
			this.GridTrans.gameObject.SetActive (true);
			// The reply is stored before CreatePresent, which reads it, and the arrays are sized
			// to the full present count.
			m_PresentJson = json;
			m_PresentValue = new int[m_PresentJson ["presents"].Count];
			m_PresentID = new string[m_PresentJson ["presents"].Count];
			CreatePresent ();
		}
	}

	/// <summary>
	/// Sends the same list request as ServerPresentCheck, but its callback only stores the reply.
	/// </summary>
	private void ServerPresentCheckAfter()
	{
		LoadObj.SetActive (true);
		this.GridTrans.gameObject.SetActive (false);
		GameObject serverRequestObj = new GameObject("PRESENT_CHECK");
		ServerRequest ReqServer = serverRequestObj.AddComponent<ServerRequest> ();
		ReqServer.ApiCallback += CallBackCheckPresentAfterApi;
		WWWForm wwwForm = new WWWForm ();
		wwwForm.AddField ("uid", GameDataManager.GameDatas.user_id);
		wwwForm.AddField ("language", GameDataManager.GameDatas.select_lang);
		wwwForm.AddField ("os", SystemInfo.operatingSystem);
		wwwForm.AddField ("app_id", GameDataManager.GameDatas.app_number);
		wwwForm.AddField ("version", Application.version);
		ReqServer.SetParam (ServerRequest.eApi.presents_list , wwwForm);//API向けURL
	}

	/// <summary>
	/// Refreshes the data only. The rows, and the indices stored in their names, come from the
	/// first load and are not rebuilt, so the arrays those indices point into are kept.
	/// </summary>
	private void CallBackCheckPresentAfterApi (ServerRequest.eApi apiType, JSONObject json)
	{
		if(json == null)
		{
			Debug.Log("通信失敗");
			LoadObj.SetActive(false);
			this.GridTrans.gameObject.SetActive(true);
		}
		else
		{
			m_PresentJson = json;
		}
	}

	/// <summary>
	/// The same list request again, whose callback closes the popup on success and on failure.
	/// </summary>
	private void ServerPresentCheckClose()
	{
		LoadObj.SetActive (true);
		this.GridTrans.gameObject.SetActive (false);
		GameObject serverRequestObj = new GameObject("PRESENT_CHECK");
		ServerRequest ReqServer = serverRequestObj.AddComponent<ServerRequest> ();
		ReqServer.ApiCallback += CallBackCheckPresentCloseApi;
		WWWForm wwwForm = new WWWForm ();
		wwwForm.AddField ("uid", GameDataManager.GameDatas.user_id);
		wwwForm.AddField ("language", GameDataManager.GameDatas.select_lang);
		wwwForm.AddField ("os", SystemInfo.operatingSystem);
		wwwForm.AddField ("app_id", GameDataManager.GameDatas.app_number);
		wwwForm.AddField ("version", Application.version);
		ReqServer.SetParam (ServerRequest.eApi.presents_list , wwwForm);//API向けURL
	}

	private void CallBackCheckPresentCloseApi (ServerRequest.eApi apiType, JSONObject json)
	{
		if(json == null)
		{
			Debug.Log("通信失敗");
			LoadObj.SetActive(false);
			this.Close();
		}
		else
		{
			LoadObj.SetActive(false);
			m_PresentJson = json;
			this.Close();
		}
	}


	#endregion

	/// <summary>
	/// Converts between seconds since 1970-01-01 00:00 and DateTime. Both directions use the same
	/// epoch and apply no time-zone shift, so the difference of two converted values is exact; for
	/// example, GetDateTime(86400) gives 1970-01-02 00:00.
	/// </summary>
	public static class TimeUtil
	{
		private static System.DateTime UnixEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);

		public static long GetUnixTime(System.DateTime dateTime)
		{
			// The cast truncates fractional seconds.
			return (long)(dateTime - UnixEpoch).TotalSeconds;
		}

		public static System.DateTime GetDateTime(long unixTime)
		{
			return UnixEpoch.AddSeconds(unixTime);
		}
	}
}
