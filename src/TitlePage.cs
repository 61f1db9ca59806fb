using UnityEngine;
using System;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// TitlePage.
/// </summary>
public class TitlePage : LorvitiaBasePage
{
	/// <summary>The start button texture.</summary>
	public UITexture StartBtnTex;

	/// <summary>The start button Transform.</summary>
	public Transform StartBtnTra;

	/// <summary>The Layer1 transform.</summary>
	public Transform Layer1Tra;

	/// <summary>The app name texture.</summary>
	public UITexture AppNameTexture;

	/// <summary>The app name rotate bg scaler.</summary>
	public RotateBgScaler AppName_RotateBgScalerCom;

	/// <summary>The app name background acceleration move ctrl.</summary>
	public BgAccMvCtrl AppName_BgAccMvCtrlCom;

	/// <summary>リソース修復ボタン.</summary>
	public GameObject ResourceRepairBtn;

	/// <summary>UserID</summary>
	public UILabel UserIdLbl;

	/// <summary>バージョン</summary>
	public UILabel AppVerLbl;
	
	//The game data.
	private GameData m_pGameData;

	//The boot procesing popup.
	private BootPopup m_pBootPopup;

	public Texture2D JaTitle;
	public Texture2D FrTitle;
	public Texture2D EnTitle;

	/// <summary>
	/// Start this instance.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		//Member variables initialize.
		m_pBootPopup = GameManager.Instance.BootPopupCom;

		//Common data.
		m_pGameData = GameDataManager.GameDatas;

		// The start-up JSON must already hold a "user" object with "uid"; this runs before any
		// page logic and nothing here checks for its absence.
		string Uid = GameDataManager.start_up_json["user"]["uid"].str;

		UserIdLbl.text = "UserID:"+ Uid;
		AppVerLbl.text = "Ver:"+ Application.version;
		
		// Each title texture gets its own pixel size so the logo keeps its aspect ratio; any
		// language other than "ja" or "fr" falls back to the English art.
		switch(m_pGameData.select_lang)
		{
			case "ja":
				AppNameTexture.mainTexture = JaTitle;
				AppNameTexture.height = 340;
				AppNameTexture.width = 619;
				break;

			case "fr":
				AppNameTexture.mainTexture = FrTitle;
				AppNameTexture.height = 377;
				AppNameTexture.width = 687;
				break;

			default:
				AppNameTexture.mainTexture = EnTitle;
				AppNameTexture.height = 343;
				AppNameTexture.width = 626;
				break;
		}
	}

	/// <summary>
	/// Sets the button layout.
	/// </summary>
	/// <param name="isPortrait">If set to <c>true</c> is portrait.</param>
	/// <param name="init">If set to <c>true</c> init.</param>
	private void setBtnLayout(bool isPortrait, bool init = false)
	{
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		if(GameDataManager.GameDatas == null)
		{
			return;
		}
	}

	/// <summary>
	/// Raises the start button event.
	/// </summary>
	public void OnClickStartBtn()
	{
		//If the prologue has not been read yet.
		if(m_pGameData.read_prologue == false)
		{
			Debug.Log("プロローグ開始");
			//Did it skip?
			if(GameManager.BootProcess == true)
			{
				return;
			}

			// The check forces route "1" and may delete the character_route folder, so it runs
			// once and the log shows its result.
			bool download = checkChapterDownload();
			Debug.Log("チェックチャプターDL : " + download);
			//チャプター確認
			if (download == true)
			{
				// The handler unsubscribes itself on completion, so each tap that starts a
				// download adds exactly one subscription.
				AdditionalResourceLoader.Instance.LoadEnd += OnAdditionalResourceLoadEnd;
				AdditionalResourceLoader.Instance.Load(m_pGameData.route_id, false);

				m_pBootPopup.Initialize(BootPopup.GuideType.Download);
			}
			else
			{
				// ダウンロードずみ、次にスキップ
				OnAdditionalResourceLoadEnd();
			}
			// Returning here keeps an unread-prologue player from reaching the home page; the
			// prologue always goes through the Adventure scene first.
			return;
		}

		//Skip check?
		if(GameManager.BootProcess == true)
		{
			return;
		}

		Hashtable args = new Hashtable();

		PageController.CallPage(PageController.ePage.HomePage,args);
	}

	// ダウンロード関連
	private bool checkChapterDownload()
	{
		string path = m_pGameData.GetChapterPath();
		string check = m_pGameData.chapter_index.ToString();

		// The prologue always uses route "1" and chapter "1", whatever the saved values were; the
		// route change is written into the shared game data, not just a local.
		m_pGameData.route_id = "1";
		check = "1";

		// チャプターごとにシナリオが区切られているため
		// ダウンロード対象のリソースを取得するため
		// ダウンロードがあるかどうかの判定で確認
		if(System.IO.File.Exists(path) == false)
		{
			JSONObject routes = GameDataManager.start_up_json["route"]["routes"];
			foreach (JSONObject json_route in routes.list)
			{
				JSONObject chapters = json_route["chapter"];
				foreach (JSONObject json_chapter in chapters.list)
				{
					JSONObject scenarios = json_chapter["scenarios"];
					string scenarioStr = scenarios.str;
					// The chapter name is the last comma-separated entry of "scenarios" without
					// its bracket, e.g. "[3,4,5]" gives "5"; a single entry such as "[1]" has its
					// brackets stripped and becomes "1".
					int lastIndex = scenarioStr.LastIndexOf(',');
					string chapter_name = null;
					if (lastIndex != -1)
					{
						chapter_name = scenarioStr.Substring(lastIndex + 1).Replace("]", string.Empty);
					}
					else
					{
						chapter_name = scenarioStr.Replace("[", string.Empty).Replace("]", string.Empty);
					}

					Debug.Log("scenariosの数 : " + chapter_name);
					if (chapter_name == check)
					{
						// This path is assigned but never read afterwards in this method.
						path = Application.persistentDataPath + "/" + GameDataManager.RouteList[m_pGameData.route_id]["script"].str.Replace(".zip", string.Empty);

						if (System.IO.Directory.Exists(Application.persistentDataPath + "/character_route/"))
						{
							// The whole character_route folder is removed recursively before the
							// download so stale files are not mixed with new ones.
							System.IO.Directory.Delete(Application.persistentDataPath + "/character_route/", true);
						}
						return true;
					}
				}
			}
		}
		return false;
	}

	// データロード完了（ダウンロードしてホームページに戻ったときに通る）
	private void OnAdditionalResourceLoadEnd()
	{
		// Unsubscribing before loading the scene stops a later LoadEnd from firing this handler
		// again after the page is gone.
		AdditionalResourceLoader.Instance.LoadEnd -= OnAdditionalResourceLoadEnd;
		SceneManager.LoadScene("Adventure");
	}

	/// <summary>
	/// リソース検査ボタンに触れたとき.
	/// </summary>
	public void OnResourceRepairBtn()
	{
		PopupController.CallPopup(PopupController.ePopup.AppQuitPopup, null, null);
	}

	/// <summary>
	/// ユーザーアカウントを持つ人へのログインの画面の遷移ボタン.
	/// </summary>
	public void OnClickUserLoginBtn()
	{
		PopupController.CallPopup(PopupController.ePopup.UserLoginPopup, null, null);
	}
}
