/*
 * Downloads the support list from the server on every open, fills a grid with one entry per item,
 * and opens a detail panel for the chosen title. Each entry object is named after its title, and
 * SupportList maps that title to its description; the read-more button finds its text this way.
 * The contact button builds a mailto link with a language-specific address and subject word plus
 * user and device details.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

//======================================================================
public class SupportPopup : LorvitiaBasePopup
{
	public GameObject SupportContainerTemplateObj;
	public Transform GridTrans;
	public UIScrollView ScrollViewCom;
	public GameObject loadPopupObj;
	public GameObject ReadMorePopupObj;
	public UILabel DiscriLbl;
	public UILabel ReadMoreTitleLbl;

	JSONObject SupportJson;
	Dictionary<string, string> SupportList;

	private GameData m_pGameData;
	//メールアドレス
	string Mail_Address;
	string CAUTION_STATEMENT;
	//Inquiry＝お問い合わせ
	string Inquiry;
	//本文
	string Body;
	string AppTitle;

	//-------------------------------------------------------
	protected override void Start ()
	{
		base.Start ();

		// start_up_json must already be loaded, because the mail subject uses this app title.
		AppTitle = GameDataManager.start_up_json ["app"] ["store_app_name"].str;

		m_pGameData = GameDataManager.GameDatas;

		SupportList = new Dictionary<string, string> ();
		ReadMorePopupObj.SetActive (false);

		//StartUpJsonをリロードしたいので呼ぶ
		StartUpJson ();
	}

	/// <summary>
	/// Runs only from the API callback, after SupportJson is set. Titles serve as keys, so two
	/// items with the same title make SupportList.Add throw.
	/// </summary>
	private void CreateSupport ()
	{
		JSONObject temp = SupportJson ["app"] ["support"];
		foreach (JSONObject support_item in temp.list) {
			GameObject Support_Container = Instantiate (SupportContainerTemplateObj);
			Support_Container.transform.SetParent (GridTrans, false);
			// The grid is repositioned after each new child, so its layout is updated while items
			// are added.
			GridTrans.gameObject.GetComponent<UIGrid> ().Reposition ();
			string Title = Regex.Unescape (support_item ["title"].str);
			string Discri = Regex.Unescape (support_item ["description"].str);

			SupportList.Add (Title, Discri);
			Support_Container.transform.Find ("TitleLbl").GetComponent<UILabel> ().text = Title;
			Support_Container.name = Title;
		}
			
		// The template is destroyed only after the loop, because every Instantiate clones it.
		Destroy (SupportContainerTemplateObj);
		//ロードポップアップを非表示
		loadPopupObj.SetActive (false);
	}
		

	//----------------------------------------
	public void OnClickCloseBtn ()
	{
		Close ();
	}
	//ここからReadMore用
	//----------------------------------------
	public void OnClickReadMoreCloseBtn ()
	{
		GridTrans.gameObject.SetActive (true);
		ReadMorePopupObj.SetActive (false);
	}
	//----------------------------------------
	public void OnClickReadMoreBtn (GameObject Obj)
	{
		GridTrans.gameObject.SetActive (false);
		// Obj must be a grid entry, whose name equals its title. Any other name makes the
		// dictionary lookup throw KeyNotFoundException.
		string Title = Obj.name;
		ReadMoreTitleLbl.text =Title;
		DiscriLbl.text =  SupportList [Title];
		ReadMorePopupObj.SetActive (true);
	}


	//----------------------------------------
	//メールアプリ起動
	public void OnClickContactBtn ()
	{
		// ja and fr get their own address and subject word, and every other language falls back to
		// the English pair.
		switch (m_pGameData.select_lang) {
		case "ja":
			Mail_Address = "support_ja@mail.example";
			Inquiry = "お問い合わせ";
			break;
		case "fr":
			Mail_Address = "support_fr@mail.example";
			Inquiry = "Enquête";
			break;
		default:
			Mail_Address = "support_en@mail.example";
			Inquiry = "Inquiry";
			break;
		}
		// The body starts with two blank lines, followed by the user id, bundle, OS, device and
		// language lines.
		Body = "\n\n" + CAUTION_STATEMENT + "\n";
		Body += "ID : [" + m_pGameData.user_id + "]\n";
		Body += "Bundle : " + GameDataManager.GameDatas.app_number + " / " + BundleVersionCheck.BundleVersion + "\n";
		Body += "OS : " + SystemInfo.operatingSystem + "\n";
		Body += "Device : " + SystemInfo.deviceModel + "\n";

	
		Body += "DeviceLanguage : " + Application.systemLanguage.ToString () + "\n";
		string subject;
		// The platform tag is found by searching the body text, which holds the OS and device
		// lines. An OS string containing Android gives -and, iPhone gives -iOS, Amazon gives -ama,
		// and anything else gives -???.
		if (0 <= Body.IndexOf ("Android")) {
			subject = "【" + AppTitle + "-and】" + Inquiry + "<" + m_pGameData.user_id + ">";
		} else if (0 <= Body.IndexOf ("iPhone")) {
			subject = "【" + AppTitle + "-iOS】" + Inquiry + "<" + m_pGameData.user_id + ">";
		} else if (0 <= Body.IndexOf ("Amazon")) {
			subject = "【" + AppTitle + "-ama】" + Inquiry + "<" + m_pGameData.user_id + ">";
		} else {
			subject = "【" + AppTitle + "-???】" + Inquiry + "<" + m_pGameData.user_id + ">";
		}
		// Both parts are percent-encoded so that spaces, newlines and brackets survive in the
		// mailto URL; a newline becomes %0A.
		Body = Uri.EscapeDataString (Body);
		subject = Uri.EscapeDataString (subject);
		Application.OpenURL ("mailto:" + Mail_Address + "?subject=" + subject + "&body=" + Body);
	}
	//------------------------------------------------------------
	//Json初回取得時に利用される
	//------------------------------------------------------------
	private void StartUpJson ()
	{
		// A new GameObject carries the ServerRequest, and the supports_list reply arrives through
		// OnCallbackApiChange.
		GameObject obj = new GameObject ("SUPPORT_API_RELOAD");
		ServerRequest server = obj.AddComponent<ServerRequest> ();
		server.ApiCallback += OnCallbackApiChange;

		WWWForm param = new WWWForm ();
		param.AddField ("uid", GameDataManager.GameDatas.user_id);
		param.AddField ("language", GameDataManager.GameDatas.select_lang);
		param.AddField ("os", SystemInfo.operatingSystem);
		param.AddField ("app_id", GameDataManager.GameDatas.app_number);
		param.AddField("version", Application.version);
		server.SetParam (ServerRequest.eApi.supports_list, param, true, true, false, false, 0);
	}
	/// <summary>
	/// A null json means the request failed, so a network error popup is shown and no entries are
	/// built. Otherwise the list is built from the reply.
	/// </summary>
	private void OnCallbackApiChange (ServerRequest.eApi apiType, JSONObject json)
	{
		if (json == null) {
			Debug.Log ("First Download Failed!!!");
			Hashtable hash = new Hashtable ();
			hash.Add ("message_text", "Network communication error...");
			PopupController.CallPopup (PopupController.ePopup.MessagePopup, hash);
		} else {
			SupportJson = json;
			CreateSupport ();

		}

	}
}
