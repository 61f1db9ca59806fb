/*
 * Shows a two-step review prompt whose texts come from the start-up language table. Each Start
 * increments review_counts and saves it. From the eighth showing on, Start also sets review_end
 * and asks the server to disable the review prompt. m_status tracks the step, and a second press
 * of the right button after choosing right opens the GoogleStoreURL field's address.
 */
using UnityEngine;

public class ReviewPopup : LorvitiaBasePopup {

	public string GoogleStoreURL;
	public string AppStoreURL;
	public UILabel MessageLbl;
	public UILabel LeftBtnLbl;
	public UILabel RightBtnLbl;

	private GameData m_pGameData;

	/// <summary>
	/// Step state: 0 for the first question, 1 after the left button, 2 after the right button.
	/// </summary>
	private int m_status;


	protected override void Start ()
	{
		base.Start ();

		m_status = 0;

		m_pGameData = GameDataManager.GameDatas;
		m_pGameData.review_counts = m_pGameData.review_counts + 1;

		// True on the eighth and every later showing, so the disable request is sent on each of
		// those Starts.
		if (m_pGameData.review_counts > 7) {
			m_pGameData.review_end = true;
			ReviewServerRequest ();
		}
		GameDataManager.SaveData ();

		string message = GameDataManager.start_up_json["app"]["lang"] [m_pGameData.select_lang]["label_review1_line"].str;
		message=System.Text.RegularExpressions.Regex.Unescape(message);
		MessageLbl.text = message;

		string left = GameDataManager.start_up_json["app"]["lang"] [m_pGameData.select_lang]["label_review1_no_btn"].str;
		left=System.Text.RegularExpressions.Regex.Unescape(left);
		LeftBtnLbl.text = left;

		string right = GameDataManager.start_up_json["app"]["lang"] [m_pGameData.select_lang]["label_review1_yes_btn"].str;
		right=System.Text.RegularExpressions.Regex.Unescape(right);
		RightBtnLbl.text =right;
	}

	public void OnClickCloseBtn(){
		this.Close ();
	}

	/// <summary>
	/// From step 0, swaps to the review3 texts and moves to step 1; from any other step, closes.
	/// </summary>
	public void OnClickLeftBtn(){
		if (m_status == 0) {
			string message2 = GameDataManager.start_up_json["app"]["lang"] [m_pGameData.select_lang]["label_review3_line"].str;
			message2 = System.Text.RegularExpressions.Regex.Unescape(message2);
			MessageLbl.text = message2;

			string left2 = GameDataManager.start_up_json["app"]["lang"] [m_pGameData.select_lang]["label_review3_no_btn"].str;
			left2 = System.Text.RegularExpressions.Regex.Unescape(left2);
			LeftBtnLbl.text = left2;

			string right2 = GameDataManager.start_up_json["app"]["lang"] [m_pGameData.select_lang]["label_review3_yes_btn"].str;
			right2=System.Text.RegularExpressions.Regex.Unescape(right2);
			RightBtnLbl.text =right2;
			m_status = 1;
		}else{
			this.Close ();
		}
	}

	/// <summary>
	/// From step 0, moves to step 2 with the review2 texts. Step 1 closes, and step 2 opens the
	/// store address and then closes.
	/// </summary>
	public void OnClickRightBtn(){
		if (m_status == 0) {
			string message2 = GameDataManager.start_up_json["app"]["lang"] [m_pGameData.select_lang]["label_review2_line"].str;
			message2 = System.Text.RegularExpressions.Regex.Unescape(message2);
			MessageLbl.text = message2;

			string left2 = GameDataManager.start_up_json["app"]["lang"] [m_pGameData.select_lang]["label_review2_no_btn"].str;
			left2 = System.Text.RegularExpressions.Regex.Unescape(left2);
			LeftBtnLbl.text = left2;

			// The right button reuses the review1 yes key rather than a review2 one.
			string right2 = GameDataManager.start_up_json["app"]["lang"] [m_pGameData.select_lang]["label_review1_yes_btn"].str;
			right2=System.Text.RegularExpressions.Regex.Unescape(right2);
			RightBtnLbl.text =right2;
			m_status = 2;
		}else if (m_status == 1) {
			this.Close ();
		}
		else{
			Application.OpenURL(GoogleStoreURL);	
			this.Close ();
		}
	}

	#region Review
	/// <summary>
	/// レビューを終了する
	/// 
	/// </summary>
	private void ReviewServerRequest()
	{
		// No callback is attached, so the reply is not read.
		GameObject serverRequestObj = new GameObject("user_route_update");
		ServerRequest serverRequest = serverRequestObj.AddComponent<ServerRequest>();
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("uid", GameDataManager.GameDatas.user_id);
		wwwForm.AddField("language", GameDataManager.GameDatas.select_lang);
		wwwForm.AddField("os", SystemInfo.operatingSystem);
		wwwForm.AddField("version",Application.version);
		wwwForm.AddField("app_id", GameDataManager.GameDatas.app_number);
		serverRequest.SetParam(ServerRequest.eApi.users_disable_app_review, wwwForm);

	}

	#endregion

}
