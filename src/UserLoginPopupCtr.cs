/*
 * Switches between the user-select, sign-up, sign-in and message panels inside one popup. The
 * create and login buttons only close the popup; no account request is sent here.
 */
using UnityEngine;

public class UserLoginPopupCtr : LorvitiaBasePopup
{
	#region DECLARATION
	public GameObject LoadPopObj;
	public GameObject UserSelectPopObj;
	public GameObject SignUpPopObj;
	public GameObject SignInPopObj;
	public GameObject MessagePopObj;

	public UILabel SignIn_MailAddressLbl;
	public UILabel SignIn_PassWordLbl;
	public UILabel SignUp_MailAddressLbl;
	public UILabel SignUp_PassWordLbl;

	GameData m_pGameData;
	#endregion DECLARATION

	#region Start
	protected override void Start()
	{
		m_pGameData = GameDataManager.GameDatas;
		// Expects a child named "UserIdLbl" carrying a UILabel under the user-select panel, and
		// fills it with the uid from the start-up JSON.
		UserSelectPopObj.transform.Find("UserIdLbl").GetComponent<UILabel>().text = "User ID : " + GameDataManager.start_up_json["user"]["uid"].str;
		LoadPopObj.SetActive(false);
		SignInPopObj.SetActive(false);
		SignUpPopObj.SetActive(false);
		MessagePopObj.SetActive(false);

		UserSelectPopObj.SetActive(true);
	}
	#endregion Start

	#region Event
	public void OnClickCloseBtn()
	{
		Close();
	}

	/// <summary>
	/// The panel to hide is passed in by the button, so one handler serves both the sign-in and
	/// sign-up panels.
	/// </summary>
	public void OnClickBackBtn( GameObject Obj )
	{
		Obj.SetActive(false);
		UserSelectPopObj.SetActive(true);
	}

	/// <summary>
	/// Unlike the back button, this hides only the given panel and shows no other panel.
	/// </summary>
	public void OnClickOkBtn( GameObject Obj )
	{
		Obj.SetActive(false);
	}

	public void OnClickSignUpBtn()
	{
		UserSelectPopObj.SetActive(false);
		SignUpPopObj.SetActive(true);
	}

	public void OnClickSignInBtn()
	{
		UserSelectPopObj.SetActive(false);
		SignInPopObj.SetActive(true);
	}

	public void OnClickCreateBtn()
	{
		Close();
	}

	public void OnClickLoginBtn()
	{
		Close();
	}
	#endregion Event
}
