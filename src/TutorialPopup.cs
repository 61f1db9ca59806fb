/*
 * Steps through a text tutorial. The lines come from the start-up JSON for the selected language,
 * and each screen touch shows the next line in the lower text window. At fixed steps the
 * background texture is swapped. After the last line, it records that the tutorial was read,
 * saves, opens the home page with the route choice popup, and closes itself.
 */
using UnityEngine;

public class TutorialPopup : LorvitiaBasePopup{
	/// <summary> ウィンドウオブジェクト(上...) </summary>
	public GameObject UpTextWindowObj;
	/// <summary> 次マークオブジェクト(上...) </summary>
	public GameObject UpNextMark;
	/// <summary> ウィンドウテキスト(上...) </summary>
	public UILabel UpText;
	/// <summary> ウィンドウオブジェクト(下) </summary>
	public GameObject DownTextWindowObj;
	/// <summary> 次マークオブジェクト(下) </summary>
	public GameObject DownNextMark;
	/// <summary> ウィンドウテキスト(下) </summary>
	public UILabel DownText;
	/// <summary> 背景(上) </summary>
	public UITexture BgTex;

	public GameObject UpArrow;
	public GameObject DownArrow;

	public Texture2D[] MainBgTex;
	public Texture2D[] Tex;
	public string[] Text;

	/// <summary>
	/// Index into Text of the line now shown; it starts at 0 and only increases.
	/// </summary>
	private int m_TutorialStep;
	private GameData m_pGameData;
	private int m_MaxTutorialStep;

	protected override void Awake(){
		base.Awake ();
		UpTextWindowObj.SetActive (false);
		UpArrow.SetActive (false);
		DownArrow.SetActive (false);

		m_TutorialStep = 0;

		m_pGameData = GameDataManager.GameDatas;
	}

	protected override void Start(){
		base.Start ();

		// The tutorial string is looked up under the selected language with the key
		// "<app_number>-tutorial".
		JSONObject json = GameDataManager.start_up_json ["app"] ["lang"] [m_pGameData.select_lang];
		string text = json [GameDataManager.GameDatas.app_number + "-tutorial"].str;
		text = System.Text.RegularExpressions.Regex.Unescape (text);
		// Each '|' separates one step, so "A|B|C" gives three steps and m_MaxTutorialStep becomes
		// 2.
		Text = text.Split ('|');

		m_MaxTutorialStep = Text.Length - 1;

		DownText.text = Text [m_TutorialStep];

		// Japanese uses MainBgTex[2], French MainBgTex[1], and every other language MainBgTex[0],
		// so the array needs at least three entries.
		switch (m_pGameData.select_lang) {
		case "ja":
			BgTex.mainTexture = MainBgTex [2];
			break;

		case "fr":
			BgTex.mainTexture = MainBgTex [1];
			break;
		default:
			BgTex.mainTexture = MainBgTex [0];
			break;
		}
			
	}

	public void ScrrenTouch(){
		m_TutorialStep++;
		// With three lines, touches one and two show steps 1 and 2; the third touch makes the step
		// 3, which exceeds the maximum of 2 and runs the completion branch.
		if (m_TutorialStep <= m_MaxTutorialStep) {
			DownText.text = Text [m_TutorialStep];
			switch (m_TutorialStep) {
			// The background is changed only when step 10 or step 16 is reached; at every other
			// step it stays as it was.
			case 10:
				BgTex.mainTexture = Tex [0];
				break;
			case 16:
				BgTex.mainTexture = Tex [1];

				break;
			}
		} else {
			
			// The flag is saved before navigating, so the completed state is stored even if the
			// later page or popup calls fail.
			m_pGameData.read_tutorial = true;
			GameDataManager.SaveData();

			PageController.CallPage (PageController.ePage.HomePage);
			PopupController.CallPopup (PopupController.ePopup.RouteChoicePopup);

			Close ();
		}
	}

	/// <summary>
	/// Posts the current step number with the app, user, language, OS and app version to the
	/// tutorial tracking API, using a new GameObject that carries the request component.
	/// </summary>
	private void Tracking(){
		GameObject trackingObj = new GameObject ("tutorial_tracking_post");
		ServerRequest sr = trackingObj.AddComponent<ServerRequest>();

		WWWForm wwwForm = new WWWForm ();
		wwwForm.AddField ("tracking_id", m_TutorialStep);
		wwwForm.AddField ("app_id", GameDataManager.GameDatas.app_number);
		wwwForm.AddField ("uid", GameDataManager.GameDatas.user_id);
		wwwForm.AddField ("language", GameDataManager.GameDatas.select_lang);
		wwwForm.AddField ("os", SystemInfo.operatingSystem);
		wwwForm.AddField ("version",Application.version);

		Debug.Log ("tracking_id : " + m_TutorialStep +
		           "\napp_id : " + GameDataManager.GameDatas.app_number +
		           "\nuid : " + GameDataManager.GameDatas.user_id +
		           "\nlanguage :" + GameDataManager.GameDatas.select_lang +
		           "\nos : " + SystemInfo.operatingSystem);

		sr.SetParam (ServerRequest.eApi.tutorial_traking, wwwForm);
	}
		
}
