/*
 * Drives the home screen: it fades in the start and route-select buttons, slides the route-select
 * panel open and shut, and swaps the button and scroll-view layout between portrait and landscape.
 * Pressing start, or changing route, checks whether the route needs a download. If it does, it
 * subscribes to the loader's LoadEnd and the popup's FinishMiniGame, shows the download popup and
 * feeds it progress from Update. Otherwise it loads the Adventure scene at once. A tap outside the
 * open panel closes it through the same toggle the button uses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alleren.Lib;
using UnityEngine.SceneManagement;

public class HomePage : LorvitiaBasePage {
	/// <summary>
	/// Holds the widgets of one route thumbnail, found by the exact child names Bg, Img, Frame,
	/// Name and NowPlaying; if any child is absent, Find returns null and the constructor throws.
	/// </summary>
	private class RouteThumbContents
	{
		public GameObject	ContentsObj;
		public UITexture	BgTex;
		public UITexture	ImgTex;
		public UITexture	FrameTex;
		public UILabel		NameLbl;
		public UILabel		NowPlayingLbl;
		public UIDragScrollView DragScrollView;

		public RouteThumbContents(GameObject obj, JSONObject json)
		{
			ContentsObj = obj;
			Transform tra = obj.transform;
			DragScrollView = tra.GetComponent<UIDragScrollView>();
			BgTex	= tra.Find("Bg").GetComponent<UITexture>();
			ImgTex	= tra.Find("Img").GetComponent<UITexture>();
			FrameTex  = tra.Find("Frame").GetComponent<UITexture>();
			NameLbl	= tra.Find("Name").GetComponent<UILabel>();
			NowPlayingLbl = tra.Find("NowPlaying").GetComponent<UILabel>();
		}

		/// <summary>
		/// Reads activeInHierarchy, so it can read false right after being set true when a parent
		/// is inactive.
		/// </summary>
		public bool Visible{ get{ return ContentsObj.activeInHierarchy; } set{ ContentsObj.SetActive(value); } }
	}
	public UITexture StartBtnTex;
	public UITexture CharaSelectBtnTex;
	public float	ShowSpeed = 10.0f;

	public float	CharaSelectContentsShowHeight;
	/// <summary>
	/// Y of the panel when closed; Update clamps the downward slide here, as it clamps the upward
	/// slide at CharaSelectContentsShowHeight.
	/// </summary>
	public float	CharaSelectContentsDefHeight = -1337.0f;
	public float	CharaSelectContentsMoveSpeed = 100.0f;
	public Transform	CharaSelectContentsTra;
	public BoxCollider CharaSelectContentsCol;
	public TextureSetter	AppNameTextureSetter;

	public Transform	StartBtnTra;
	public Transform	ChoseRouteBtnTra;
	public Transform	Layer1Tra;

	public RotateBgScaler AppName_RotateBgScalerCom;
	public RotateBgScaler Layer2_RotateBgScalerCom;
	public RotateBgScaler Layer3_RotateBgScalerCom;
	public RotateBgScaler Layer4_RotateBgScalerCom;
	public BgAccMvCtrl		AppName_BgAccMvCtrlCom;
	public BgAccMvCtrl		Layer2_BgAccMvCtrlCom;
	public BgAccMvCtrl		Layer3_BgAccMvCtrlCom;
	public BgAccMvCtrl		Layer4_BgAccMvCtrlCom;
	public GameObject		RouteThumbTemplateObj;
	public UIScrollView		ScrollViewCom;
	public UIPanel			ScrollPanel;
	public Transform		ScrollContentsParentTra;
	public UITexture		ScrollBGTex;

	/// <summary>
	/// Starts true so the first setBtnLayout call applies a layout even when the orientation equals
	/// the default m_bPortrait of false.
	/// </summary>
	private bool m_bInit = true;
	private bool m_bShowAnim = false;
	private bool m_bIsMove = false;
	private	 bool m_bCharaContents = false;
	private bool m_bWindowOutTap = false;
	private Vector2	m_vCurPos;
	/// <summary>
	/// Text after the "RouteThumb" prefix of the tapped thumbnail's name, used as a key into
	/// m_pChoseRouteList and RouteList; OnCloseMsgPopup clears it.
	/// </summary>
	private string m_pSelectedRouteIndex = string.Empty;
	private bool		m_bPortrait = false;
	private Dictionary<string, RouteThumbContents> m_pChoseRouteList = new Dictionary<string, RouteThumbContents>();
	/// <summary>
	/// Maps a texture-load sequence index to a route key, so OnTextureLoadEnd knows which thumbnail
	/// receives the texture.
	/// </summary>
	private Dictionary<int, string> m_pTexLoadList = new Dictionary<int, string>();
	private GameData m_pGameData;
	private bool m_bLoadAdditionalResource;
	private bool m_bShowChoseRouteWindow = false;

	private Vector2 m_vStartBtnPortraitPos;
	private Vector2 m_vChoseRouteBtnPortraitPos;
	private Vector2 m_vAppNamePortraitPos;
	private Vector2 m_vLayer1PortraitPos;
	private Vector2 m_vLayer2PortraitPos;
	private Vector2 m_vLayer3PortraitPos;
	private Vector2 m_vLayer4PortraitPos;

	private Vector2 m_vStartBtnLandscapePos;
	private Vector2 m_vChoseRouteBtnLandscapePos;
	private Vector2 m_vAppNameLandscapePos;
	private Vector2 m_vLayer1LandscapePos;
	private Vector2 m_vLayer2LandscapePos;
	private Vector2 m_vLayer3LandscapePos;
	private Vector2 m_vLayer4LandscapePos;
	private BootPopup m_pBootPopup;

	/// <summary>
	/// Subscribed only while enabled; OnDisable removes the same handler, so a disabled page is not
	/// relabelled.
	/// </summary>
	private void OnEnable()
	{
		CommonResourceManager.Instance.ChangeLanguage += this.OnChangeLanguage;
	}

	private void OnDisable()
	{
		CommonResourceManager.Instance.ChangeLanguage -= this.OnChangeLanguage;
	}

	private void OnChangeLanguage()
	{
		foreach(KeyValuePair<string, RouteThumbContents> pair in m_pChoseRouteList)
		{
			UILabel nameLbl = pair.Value.NameLbl;
			nameLbl.text = GameDataManager.RouteList[pair.Key]["name"][m_pGameData.select_lang].str;
		}

		// The image key is itself a localized label, so Reload shows the app-name image for the
		// new language.
		AppNameTextureSetter.TextureKeyName = CommonResourceManager.GetLabelText("img_home_app_name");
		AppNameTextureSetter.Reload();
	}

	public override void Initialize(Hashtable args) {
		// Only the key's presence counts; any non-null value sets the flag.
		if (args["show_choise_route_window"] != null) {
			m_bShowChoseRouteWindow = true;
		}
	}

	protected override void Start() {
		base.Start();
		m_pBootPopup = GameManager.Instance.BootPopupCom;
		m_pGameData = GameDataManager.GameDatas;
	}

	private void OnTextureLoadEnd(int seqIndex, Texture2D tex)
	{
		// Loads whose index was never registered are ignored.
		if(m_pTexLoadList.ContainsKey(seqIndex))
			m_pChoseRouteList[m_pTexLoadList[seqIndex]].ImgTex.mainTexture = tex;
	}

	private void setBtnLayout(bool isPortrait, bool init=false)
	{
		// Does nothing unless the orientation changed or init is forced, so the clip region and
		// background rect are not reset every frame.
		if(m_bPortrait != isPortrait || init)
		{
			if(isPortrait)
			{
				Layer1Tra.localPosition = m_vLayer1PortraitPos;
				StartBtnTra.localPosition = m_vStartBtnPortraitPos;
				ChoseRouteBtnTra.localPosition = m_vChoseRouteBtnPortraitPos;
				ScrollPanel.baseClipRegion = new Vector4(-2, 2, 692, 460);
				ScrollBGTex.SetRect(-370, -256, 740, 512);
			}
			else
			{
				Layer1Tra.localPosition = m_vLayer1LandscapePos;
				StartBtnTra.localPosition = m_vStartBtnLandscapePos;
				ChoseRouteBtnTra.localPosition = m_vChoseRouteBtnLandscapePos;
				ScrollPanel.baseClipRegion = new Vector4(-2, 2, 2190, 818);
				ScrollBGTex.SetRect(-615, -256, 1230, 512);
			}

			CharaSelectContentsCol.center = new Vector3(0, 0, -1);
			// Sizes the collider to the scroll panel's view, so the outside-tap raycast in Update
			// matches the visible window.
			CharaSelectContentsCol.size = ScrollPanel.GetViewSize();
			m_bPortrait = isPortrait;
		}
	}

	protected override void Update () {
		base.Update();
		if(!m_bShowAnim) {
			// Chained assignment: CharaSelectBtnTex's alpha rises and the same value is copied to
			// StartBtnTex. With ShowSpeed 10 at 60 fps, each frame adds about 0.167, so the fade
			// from 0 takes about six frames.
			StartBtnTex.alpha = CharaSelectBtnTex.alpha += ShowSpeed * Time.deltaTime;
			if(StartBtnTex.alpha >= 1.0f) {
				StartBtnTex.alpha = CharaSelectBtnTex.alpha = 1.0f;
				m_bShowAnim = true;
			}
		}

		// The scroll view stays hidden while the panel slides and is shown again once either end
		// height is reached.
		if(m_bIsMove){
			m_vCurPos = CharaSelectContentsTra.localPosition;
			if(m_bCharaContents){
				m_vCurPos.y += CharaSelectContentsMoveSpeed * Time.deltaTime;
				if(m_vCurPos.y >CharaSelectContentsShowHeight){
					m_vCurPos.y = CharaSelectContentsShowHeight;
					m_bIsMove = false;
					ScrollViewCom.gameObject.SetActive(true);
				}
			}else{
				m_vCurPos.y -= CharaSelectContentsMoveSpeed * Time.deltaTime;
				if(m_vCurPos.y < CharaSelectContentsDefHeight){
					m_vCurPos.y = CharaSelectContentsDefHeight;
					m_bIsMove = false;
					ScrollViewCom.gameObject.SetActive(true);
				}
			}

			CharaSelectContentsTra.localPosition = m_vCurPos;
		}

		// Layout and download progress wait until game data exists.
		if(GameDataManager.GameDatas == null)
			return;

		setBtnLayout(GameDataManager.GameDatas.screen_portrait, m_bInit);
		m_bInit = false;

		if(m_bLoadAdditionalResource) {
			m_pBootPopup.SetProgress(AdditionalResourceLoader.Instance.Progress);
		}

		// Outside taps work in two phases: a press whose ray hits another collider, or nothing,
		// arms m_bWindowOutTap, and a release that is also outside closes the panel. A press
		// inside that drags outside does not close it.
		if(m_bCharaContents && Input.GetMouseButtonDown(0))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit();
			if (Physics.Raycast(ray, out hit)) {
				if(CharaSelectContentsCol != hit.collider)
					m_bWindowOutTap = true;
			}
			else
			{
				m_bWindowOutTap = true;
			}
		}

		if(m_bCharaContents && m_bWindowOutTap && Input.GetMouseButtonUp(0))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit();
			m_bWindowOutTap = false;
			if (Physics.Raycast(ray, out hit)) {
				if(CharaSelectContentsCol != hit.collider) {
					OnClickChoseRouteBtn();
				}
			}
			else
			{
				OnClickChoseRouteBtn();
			}
		}
	}

	/// <summary>
	/// ゲーム開始ボタンイベント
	/// </summary>
	public void OnClickStartBtn()
	{
		if(GameManager.BootProcess)
			return;

		m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

		// Short-circuit evaluation: when the route is already in the version-up list,
		// checkChapterDownload is skipped, along with its folder deletion.
		if(m_pGameData.route_version_up_list.Contains(m_pGameData.route_id) || checkChapterDownload())
		{
			AdditionalResourceLoader.Instance.LoadEnd += OnAdditionalResourceLoadEnd;
			AdditionalResourceLoader.Instance.Load(m_pGameData.route_id, false);
			m_pBootPopup.FinishMiniGame += OnFinishMiniGame;
			m_pBootPopup.Initialize(BootPopup.GuideType.Download);
			// The flag makes OnAdditionalResourceLoadEnd end the popup's mini game instead of
			// loading the scene itself; the scene then loads from OnFinishMiniGame.
			m_bLoadAdditionalResource = true;
		}
		else
		{
			OnAdditionalResourceLoadEnd();
		}
	}

	/// <summary>
	/// 現在のゲームルートで選択したチャプターがダウンロードされているか
	/// </summary>
	/// <returns></returns>
	private bool checkChapterDownload()
	{
		// Returns true only when the chapter file is missing and the chapter id is listed in the
		// route's chapters; before returning, it deletes the unpacked script folder. If the file
		// is missing but the id is not listed, it returns false.
		string path = m_pGameData.GetChapterPath();
		string chapter_id = m_pGameData.chapter_index.ToString();

		// Route "1" always checks chapter "1", whatever chapter_index holds.
		if(m_pGameData.route_id == "1")
			chapter_id = "1";

		if(!File.Exists(path))
		{
			JSONObject chapters = GameDataManager.RouteList[m_pGameData.route_id]["chapter"];
			foreach(JSONObject json in chapters.list){
				if(json.str == chapter_id){
					// Example: a script value of "route2.zip" gives persistentDataPath +
					// "/route2".
					path = Application.persistentDataPath + "/" + GameDataManager.RouteList[m_pGameData.route_id]["script"].str.Replace(".zip", string.Empty);
					if(Directory.Exists(path))
						Directory.Delete(path, true);
					return true;
				}
			}
		}

		return false;
	}

	public void OnClickChoseRouteBtn()
	{
		// Ignored while sliding; otherwise it reverses the direction and hides the scroll view
		// until Update finishes the slide.
		if(m_bIsMove) return;

		m_bCharaContents = !m_bCharaContents;
		m_bIsMove = true;
		ScrollViewCom.gameObject.SetActive(false);
		m_pSoundMng.PlaySe(m_bCharaContents ? SoundManager.eSe.Decide : SoundManager.eSe.Cancel);
	}

	public void OnClickRouteThumb(GameObject obj)
	{
		string targetName = obj.name;
		if(targetName.IndexOf("RouteThumb") == -1) return;
		// Drops the first 10 characters, the length of "RouteThumb", assuming the name starts with
		// that prefix: "RouteThumb3" becomes "3".
		m_pSelectedRouteIndex = targetName.Remove(0, 10);

		m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

		// Tapping the current route, or one labelled "Comming Soon", only plays the sound.
		if(m_pSelectedRouteIndex == m_pGameData.route_id) return;
		if(m_pChoseRouteList[m_pSelectedRouteIndex].NameLbl.text == "Comming Soon") return;

		ScrollViewCom.gameObject.SetActive(false);
	}

	private void OnChangeRoute()
	{
		GameDataManager.ChangeRoute(m_pSelectedRouteIndex, true);
		OnClickChoseRouteBtn();
		// Same download decision as OnClickStartBtn, but the selected route is loaded.
		if(m_pGameData.route_version_up_list.Contains(m_pSelectedRouteIndex) || checkChapterDownload())
		{
			AdditionalResourceLoader.Instance.LoadEnd += OnAdditionalResourceLoadEnd;
			AdditionalResourceLoader.Instance.Load(m_pSelectedRouteIndex, false);
			m_pBootPopup.FinishMiniGame += OnFinishMiniGame;
			m_pBootPopup.Initialize(BootPopup.GuideType.Download);
			m_bLoadAdditionalResource = true;
		}
		else
		{
			OnAdditionalResourceLoadEnd();
		}
	}

	/// <summary>
	/// 追加リソースのロード完了
	/// </summary>
	private void OnAdditionalResourceLoadEnd()
	{
		// Unsubscribes so repeated starts do not stack handlers; OnCloseMsgPopup then clears the
		// selection and shows the scroll view again.
		AdditionalResourceLoader.Instance.LoadEnd -= OnAdditionalResourceLoadEnd;
		OnCloseMsgPopup();
		if(m_bLoadAdditionalResource)
			m_pBootPopup.MiniGameTimeUp();
		else
			SceneManager.LoadScene("Adventure");
	}

	private void OnFinishMiniGame()
	{
		SceneManager.LoadScene("Adventure");
	}

	private void OnCloseMsgPopup()
	{
		m_pSelectedRouteIndex = string.Empty;
		ScrollViewCom.gameObject.SetActive(true);
	}
}
