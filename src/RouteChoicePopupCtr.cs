/*
 * Shows a carousel of route thumbnails that the player pages through with arrow buttons, and
 * updates the name, description and line labels for the route in view. Awake reads the saved route
 * number into both m_RouteID and the paging cursor m_LocalRouteID. Start builds the thumbnails and
 * positions the grid. The arrow handlers move the cursor and the grid together and refresh the
 * labels through OnCompleteHandler. Confirming saves the chosen route, resetting scenario progress
 * when it differs from the saved one, then hands the route name to the home page and closes.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class RouteChoicePopupCtr : LorvitiaBasePopup
{

	public GameObject RouteImgTemplete;
	public GameObject CharacterGirdObj;
	public GameObject LeftArrowObj;
	public GameObject RightArrowObj;
	public UIButton OkBtn;
	public UILabel RouteNameLbl;
	public UILabel SelifLbl;
	public UILabel DiscriWindowLbl;
	public Texture[] RouteThum;

	GameData m_pGameData;

	int[] m_RoutePosition;
	public int m_RouteID;
	public int m_LocalRouteID;

	private bool m_iTweenFlg;
	private int m_MaxRouteNo;


	private bool m_OnceAction = false;

	protected override void Awake ()
	{
		base.Awake ();

		m_pGameData = GameDataManager.GameDatas;
		// int.Parse throws if route_id is not an integer string, so the saved route must already
		// be numeric when the popup opens.
		m_RouteID = int.Parse (m_pGameData.route_id);
		m_LocalRouteID = m_RouteID;
		// This is the fixed count of thumbnails built in Start, so RouteThum must hold at least
		// this many textures or the loop indexes past its end.
		m_MaxRouteNo = 4;
	}
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();

		Debug.Log ("ルート選択画面表示");

		// Copies are parented to the grid and named Route0 to Route3. Thumbnail 0 is hidden, which
		// matches the arrow handlers never taking the cursor below 2.
		for (int i = 0; i < m_MaxRouteNo; i++) {
			GameObject RouteImg = Instantiate (RouteImgTemplete);
			RouteImg.transform.SetParent (CharacterGirdObj.transform, false);
			RouteImg.name = "Route" + i;
			RouteImg.GetComponent<UITexture> ().mainTexture = RouteThum [i];

			if (i == 0) {
				RouteImg.SetActive (false);
			}
		}
		// The template is removed once the copies exist, so it does not stay in the grid next to
		// them.
		Destroy (RouteImgTemplete);
		CharacterGirdObj.GetComponent<UIGrid> ().Reposition ();

		// Each route is 750 units wide, so route N is shown by shifting the grid left by
		// 750*(N-1). For route 3 that gives x = -1500, and both branches give x = 0 for route 1.
		if (m_RouteID != 1) {
			CharacterGirdObj.transform.localPosition = new Vector3 (-750 * (m_RouteID - 1), -75.0f, 0.0f);
			OnCompleteHandler ();
		} else {
			CharacterGirdObj.transform.localPosition = new Vector3 (0.0f, -75.0f, 0.0f);
			OnCompleteHandler ();
		}

		// Only while the tutorial is unread, a one-off tracking post with a fixed tracking id is
		// sent through a new ServerRequest object.
		if (!m_pGameData.read_tutorial) {
			GameObject trackingObj = new GameObject ("tutorial_tracking_post");
			ServerRequest trackingRequest = trackingObj.AddComponent<ServerRequest> ();

			WWWForm param = new WWWForm ();
			param.AddField ("tracking_id", "7");
			param.AddField ("app_id", GameDataManager.GameDatas.app_number);
			param.AddField ("uid", GameDataManager.GameDatas.user_id);
			param.AddField ("language", GameDataManager.GameDatas.select_lang);
			param.AddField ("os", SystemInfo.operatingSystem);
			param.AddField ("version", Application.version);
			trackingRequest.SetParam (ServerRequest.eApi.tutorial_traking, param, true, true, false, false, 0);
		}
	}

	/// <summary>
	/// Label texts come from the startup JSON for the selected language, using keys suffixed with
	/// the cursor minus one. Cursor 3 reads label_choice_route_name2, _descri2 and _line2.
	/// Regex.Unescape turns escape sequences such as \n in the stored strings into real characters.
	/// </summary>
	private void OnCompleteHandler ()
	{	
		int RouteID = m_LocalRouteID - 1;
		string RouteName = GameDataManager.start_up_json ["app"] ["lang"] [GameDataManager.GameDatas.select_lang] ["label_choice_route_name" + RouteID].str;
		RouteName = Regex.Unescape (RouteName);
		RouteNameLbl.text = RouteName;

		string Descri = GameDataManager.start_up_json ["app"] ["lang"] [GameDataManager.GameDatas.select_lang] ["label_choice_route_descri" + RouteID].str;
		Descri = Regex.Unescape (Descri);
		DiscriWindowLbl.text = Descri;

		string Line = GameDataManager.start_up_json ["app"] ["lang"] [GameDataManager.GameDatas.select_lang] ["label_choice_route_line" + RouteID].str;
		Line = Regex.Unescape (Line);
		SelifLbl.text = Line;
	}

	/// <summary>
	/// Moves one route left but never below 2. At 2 the grid is only reset to x = -750 and the
	/// labels stay as they are.
	/// </summary>
	public void OnCLickLeftArrowBtn ()
	{
		if (m_LocalRouteID != 2) {
			m_LocalRouteID--;
			CharacterGirdObj.transform.localPosition = new Vector3 (-750 * (m_LocalRouteID - 1), -75.0f, 0.0f);
			OnCompleteHandler ();
		} else {
			CharacterGirdObj.transform.localPosition = new Vector3 (-750, -75.0f, 0.0f);
			m_LocalRouteID = 2;
		}
	}

	/// <summary>
	/// Moves one route right, up to m_MaxRouteNo. At the limit the grid is pinned to -750*(4-1) =
	/// -2250 and the labels are not refreshed.
	/// </summary>
	public void OnCLickRightArrowBtn ()
	{
		if (m_LocalRouteID != m_MaxRouteNo) {
			m_LocalRouteID++;
			CharacterGirdObj.transform.localPosition = new Vector3 (-750 * (m_LocalRouteID - 1), -75.0f, 0.0f);
			OnCompleteHandler ();
		} else {
			CharacterGirdObj.transform.localPosition = new Vector3 (-750 * (m_MaxRouteNo - 1), -75.0f, 0.0f);
			m_LocalRouteID = m_MaxRouteNo;
		}
	}

	public void OnCLickHomeBtn ()
	{
		Close ();
	}

	public void OnClickOkBtn ()
	{
		// This comparison runs before the remap below, so it uses the cursor value as shown on
		// screen.
		bool sameRoute = m_pGameData.route_id == m_LocalRouteID.ToString ();
		// Cursor 4 is stored as a different route number depending on the server: 7 on the
		// development server and 8 on the release server. Other cursor values and other servers
		// keep the cursor unchanged.
		if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER) {
			if (m_LocalRouteID == 4) {
				m_LocalRouteID = 7;

			}
		} else if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.RELEASE_SERVER) {
			if (m_LocalRouteID == 4) {
				m_LocalRouteID = 8;

			}
		}
		if (sameRoute) {
			m_pGameData.route_id = m_LocalRouteID.ToString ();
		} else {
			m_pGameData.action_index = 0;
			m_pGameData.special_branch = 0;
			m_pGameData.chapter_index = 1;
			m_pGameData.scenario_id = "1";
			m_pGameData.prev_bg_file_name = string.Empty;
			m_pGameData.prev_chara_file_name = string.Empty;
			m_pGameData.route_id = m_LocalRouteID.ToString ();
			m_pGameData.extra_scenario_go = false;

		}
		GameDataManager.SaveData ();
		// A HomePage clone must be in the scene, because if Find returns null the next line
		// throws. The label text, not the route id, is handed over as RouteName, and Once is
		// raised for the home page to act on.
		GameObject home = GameObject.Find ("HomePage(Clone)");
		home.GetComponent<HomePageCtr> ().RouteName = RouteNameLbl.text;
		home.GetComponent<HomePageCtr> ().Once = true;
		Close ();
	}

}
