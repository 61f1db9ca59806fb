/*
 * Popup shown at a story branch that offers a special route or the normal route. Awake asks the
 * server for the branches the user has opened. The special route is available when the saved
 * special_branch counter reaches the level the choice requires, or when this branch was bought
 * before. Otherwise the special button starts an in-app purchase, and a completed purchase unlocks
 * the route. The chosen route and its Select go out through ChoseRoute before the popup closes,
 * and each unlock is posted to the server with a purchased flag.
 */
using UnityEngine;
using System.Collections;
using System;
using Alleren.Adventure;
using System.Text.RegularExpressions;
using Alleren.Lib;

//======================================================================
public class TurningPointPopup : LorvitiaBasePopup
{
	public enum eTurningPoint{
		ToAdvance,
		SpecialRoute,
	};
	/// <summary>
	/// Set by the caller, and receives the chosen path together with the matching Select from
	/// m_pLoveSelectData.
	/// </summary>
	public Action<eTurningPoint,Select> ChoseRoute;
	public UILabel MessageLbl;
	public UILabel SpecialRouteBtnLbl;
	public UILabel NormalRouteBtnLbl;
	JSONObject UserBranchJson;
	string product_Id;

	public GameObject First,Second;
	public GameObject LoadingObj;
	public GameObject LoadCloseBtnObj;

	LoveSelectData m_pLoveSelectData;
	// 親愛度が足りているかどうか
	bool m_bHaveEnoughGoodFeeling;

	GameObject TalkSystemObj;

	string m_FeeringName;

	float time;
	bool time_flg;

	void OnEnable ()
	{
		AndroidPurchaseMng.Instance.PurchaseComplete += OnPurchaseComplete;
		AndroidPurchaseMng.Instance.PurchaseFailed += OnPurchaseFailed;
	}

	void OnDisable ()
	{
		AndroidPurchaseMng.Instance.PurchaseComplete -= OnPurchaseComplete;
		AndroidPurchaseMng.Instance.PurchaseFailed -= OnPurchaseFailed;
	}

	//-------------------------------------------------------
	public override void Initialize (Hashtable args)
	{
		// args must hold a LoveSelectData under "select_data", and the cast throws if the value
		// has another type. The server reply reads this field, so it must be set before that reply
		// is handled.
		m_pLoveSelectData = (LoveSelectData)args ["select_data"];

		Debug.Log ("have enough good feeling = " + m_bHaveEnoughGoodFeeling);
	}

	//-------------------------------------------------------
	protected override void Awake ()
	{
		// A TalkSystem object must exist when the popup wakes. Its love_select_name identifies
		// this branch in the purchase check and in the posted tracking.
		TalkSystemObj = GameObject.Find ("TalkSystem");
		m_FeeringName = TalkSystemObj.GetComponent<Alleren.Adventure.TalkSystem> ().love_select_name;
		// The loading overlay stays up until the branch reply arrives.
		LoadingObj.SetActive (true);
		OpenBranchesCheck ();

	}

	protected override void Update ()
	{

		base.Update ();
		// Same 30 second timer as in the shop: a purchase attempt starts it, and it reveals
		// LoadCloseBtnObj once time reaches 30.
		if (time_flg) {
			if (time >= 30.0f) {
				time_flg = false;
				LoadCloseBtnObj.SetActive (true);
			} else {
				AndroidPurchaseMng.Instance.PurchaseComplete += OnPurchaseComplete;
				AndroidPurchaseMng.Instance.PurchaseFailed += OnPurchaseFailed;
				AndroidPurchaseMng.Instance.PurchaseComplete -= OnPurchaseComplete;
				AndroidPurchaseMng.Instance.PurchaseFailed -= OnPurchaseFailed;
				time = time + Time.deltaTime;
			}
		}
	}

	//----------------------------------------
	public void OnClickSpcialRouteBtn ()
	{
		if (m_bHaveEnoughGoodFeeling) {
			//課金している場合は親愛度解除(特別ルート１)
			Debug.Log ("ナイス好感度!");
			// "0" records in the tracking post that the route opened without a purchase.
			ServerPush ("0");
			goSpecialRoute ();
		} else {
			//課金ほしい
			Debug.Log ("購入せよ...");
			LoadingObj.SetActive (true);
			//時間をまわす
			time_flg = true;
			// The server reply sets product_Id to app_number + ".special_branch_tier120".
			AndroidPurchaseMng.Instance.BuyItem (product_Id);
		}
	}

	void OnPurchaseComplete ()
	{
		Debug.Log ("OnPurchaseComplete");
		LoadingObj.SetActive (false);
		// "1" records that the branch was unlocked by purchase, and the data is saved before the
		// route is taken.
		ServerPush ("1");
		GameDataManager.SaveData ();
		//課金したので解放
		goSpecialRoute ();
	}

	void OnPurchaseFailed ()
	{
		Debug.Log ("購入失敗");
		LoadingObj.SetActive (false);
	}

	/// <summary>
	/// If no listener is set, the popup still closes but no choice is reported.
	/// </summary>
	private void goSpecialRoute ()
	{
		if (ChoseRoute != null) {
			ChoseRoute (eTurningPoint.SpecialRoute, m_pLoveSelectData.GetGoodSelect ());
		}

		Close ();
	}

	//----------------------------------------
	public void OnClickToAdvanceBtn ()
	{
		if (ChoseRoute != null) {
			//通常ルート
			ChoseRoute (eTurningPoint.ToAdvance, m_pLoveSelectData.GetNormalSelect ());
		}
		Close ();
	}

	//----------------------------------------
	public void OnClickCloseBtn ()
	{

		// Only the loading overlay is hidden; the popup itself stays open.
		LoadingObj.SetActive (false);
	}
	//選択肢で選んだ時に出るポップアップの選択肢ボタン

	//----------------------------------------
	public void OnClickFirstBtn ()
	{
		// Switches from the first panel to the second. The reply handler first shows First and
		// hides Second.
		First.SetActive (false);
		Second.SetActive (true);
	}

	//ここはトラッキングをBackendに送るから必要
	private void ServerPush (string Buy)
	{
		// The post goes out without a callback, so its result is not checked.
		GameObject m_Obj = new GameObject ("Brunch_Open_Push");
		ServerRequest _SR = m_Obj.AddComponent<ServerRequest> ();
		bool m_ok = true;
		bool m_async = true;
		bool m_get = false;
		WWWForm param = new WWWForm ();
		GameData m_GameData = GameDataManager.GameDatas;

		// branch_id carries the TalkSystem selection name, and is_purchased carries the "0" or "1"
		// flag.
		param.AddField ("branch_id", m_FeeringName);
		param.AddField ("is_purchased", Buy);
		param.AddField ("scenario_id", m_GameData.scenario_id);
		param.AddField ("route_id", m_GameData.route_id);
		param.AddField ("chapter_id", m_GameData.chapter_index);
		param.AddField ("uid", m_GameData.user_id);
		param.AddField ("language", m_GameData.select_lang);
		param.AddField ("os", SystemInfo.operatingSystem);
		param.AddField ("app_id", GameDataManager.GameDatas.app_number);
		param.AddField ("version", Application.version);
		_SR.SetParam (ServerRequest.eApi.branch_open, param, m_ok, m_async, false,m_get,0);
	}

	private void OpenBranchesCheck ()
	{
		GameObject m_Obj = new GameObject ("Brunch_Open_Push");
		ServerRequest _SR = m_Obj.AddComponent<ServerRequest> ();
		// The users_branches reply is delivered to OnCallbackApiChange.
		_SR.ApiCallback += OnCallbackApiChange;
		bool m_ok = true;
		bool m_async = true;
		bool m_get = false;
		WWWForm param = new WWWForm ();
		GameData m_GameData = GameDataManager.GameDatas;

		param.AddField ("uid", GameDataManager.GameDatas.user_id);
		param.AddField ("language", GameDataManager.GameDatas.select_lang);
		param.AddField ("os", SystemInfo.operatingSystem);
		param.AddField ("app_id", GameDataManager.GameDatas.app_number);
		param.AddField ("version", Application.version);
		_SR.SetParam (ServerRequest.eApi.users_branches, param, m_ok, m_async, false,m_get,0);
	}

	private void OnCallbackApiChange (ServerRequest.eApi apiType, JSONObject json)
	{
		if (json != null) {
			UserBranchJson = json;
			Debug.Log("User数値 : "+GameDataManager.GameDatas.special_branch+" >= タグで指定されている数値 : "+m_pLoveSelectData.GetGoodSelect().special_branch);
			// A saved special_branch of 3 against a required 2 gives true. A saved 1 against a
			// required 2 gives false unless the branch list below contains this branch name.
			m_bHaveEnoughGoodFeeling = GameDataManager.GameDatas.special_branch >= m_pLoveSelectData.GetGoodSelect().special_branch;
			var UserBranches = UserBranchJson ["user"] ["branch"];
			for (int j = 0; j < UserBranches.Count; j++) {
				// Any entry in user.branch equal to m_FeeringName marks the branch as bought
				// earlier and overrides the counter check.
				if (UserBranches [j].str == m_FeeringName) {
					Debug.Log ("課金していた！");
					m_bHaveEnoughGoodFeeling = true;
				}
			}
			product_Id = GameDataManager.GameDatas.app_number + ".special_branch_tier120";
			// label_special_descri1 is shown when the route is available, and
			// label_special_descri2 when a purchase is needed.
			if (m_bHaveEnoughGoodFeeling) {
				string Mes = GameDataManager.start_up_json ["app"] ["lang"] [GameDataManager.GameDatas.select_lang] ["label_special_descri1"].str;
				Mes = Regex.Unescape (Mes);
				MessageLbl.text = Mes;
			} else {
				string Mes = GameDataManager.start_up_json ["app"] ["lang"] [GameDataManager.GameDatas.select_lang] ["label_special_descri2"].str;
				Mes = Regex.Unescape (Mes);
				MessageLbl.text = Mes;
			}
			// The overlay, the cancel button and the timer are all reset, so the popup starts its
			// choice step with nothing pending.
			LoadingObj.SetActive(false);
			LoadCloseBtnObj.SetActive(false);
			//課金タイマーをオフに
			time = 0.0f;
			time_flg = false;
			//ここから表示としてはONになる
			First.SetActive(true);
			Second.SetActive(false);

		} else {
			
			// On failure the overlay is hidden and an error popup is shown, while First and Second
			// stay as they were.
			LoadingObj.SetActive(false);
			Debug.Log ("First Download Failed!!!");
			Hashtable hash = new Hashtable ();
			hash.Add ("message_text", "Network communication error...");
			PopupController.CallPopup (PopupController.ePopup.MessagePopup, hash);
			return;
		}
	}
}
