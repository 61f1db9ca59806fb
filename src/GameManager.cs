/*
 * Runs the app's boot as a state machine stepped once per frame in Update. Game data is loaded, a
 * start-up request is sent, the version check and then the home and common resources load while a
 * boot popup shows progress, and finally the title, tutorial or home page opens. Each state either
 * moves itself on with an increment or waits in a *_DO state until a callback (OnGameDataLoadEnd,
 * OnCallbackFirstApi, OnLoadEndHomeResource) assigns the next one. The static s_bBootProcess flag
 * is raised at BOOT and lowered when game data comes back null or when the common resources finish
 * loading. Other methods send profile, tracking and time requests built from the same stored game
 * data.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ゲームマネージャー
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// シーケンス番号
    /// </summary>
    public enum eSequence
    {
        /// <summary>
        /// Order matters: NONE through BOOT_HOME_PAGE are stepped by increments, so inserting a
        /// value between them changes which state each increment reaches. MAINTENANCE sits after
        /// MAX and is reached only by direct assignment.
        /// </summary>
        NONE = 0,
        BOOT,
        BOOT_DO,
        FIRST_API,
        FIRST_API_DO,
        LOAD_COMMON_RESOURCE,
        LOAD_COMMON_RESOURCE_DO,
        BOOT_HOME_PAGE,
        MAX,
        MAINTENANCE,
    }

    public BootPopup BootPopupCom;
    public PageController PageControllerCom;
    public PopupController PopupControllerCom;

    public GameObject LocalPushObj;

    /// <summary>
    /// Only gates the success log in unzip.
    /// </summary>
    private bool m_bIsDebug = false;

    static GameManager s_pInstance;
    /// <summary>
    /// Static, so other code can ask through BootProcess whether the boot is still running; it
    /// stays true after the page opens until the common resources finish.
    /// </summary>
    static bool s_bBootProcess = false;

    private eSequence m_eCurSeq;
    /// <summary>
    /// Holds the state seen on the last frame, used only to log each state change once.
    /// </summary>
    private eSequence m_pPrevSeq;

    /// <summary>
    /// Set in OnGameDataLoadEnd to the same object as GameDataManager.GameDatas, so writes through
    /// either reference reach the same data; it is null until that handler runs.
    /// </summary>
    private GameData m_pGameData = null;

    private float m_sCommonResourceNum;

    //ホームページの代わりにタイトルページとかに飛ぶための判定
    private bool m_bSkipHome = false;
    private bool m_bAppLaunch = false;
    /// <summary>
    /// m_fBlanceTimer and the flags that follow are per-instance, apart from s_bInitialize, which
    /// is static and outlives the component.
    /// </summary>
    private bool m_bStageFailed = false;
    private float m_fBlanceTimer;
    private bool once;
    /// <summary>
    /// True when the start-up request was sent with no user id, which makes the title page branch
    /// run the first-install reset.
    /// </summary>
    private bool m_bFirstOn;
    /// <summary>
    /// Raised at the end of OnCallbackFirstApi; FIRST_API_DO needs it as well as a finished version
    /// check before it leaves.
    /// </summary>
    private bool API_Check;
    private static bool s_bInitialize;
    private bool m_Onec;
    /// <summary>
    /// Keeps the maintenance popup from being called again on every frame spent in MAINTENANCE.
    /// </summary>
    private bool m_Once;
    /// <summary>
    /// Incremented, with m_bLoad cleared, by every texture, audio and zip load-end handler and by
    /// unzip.
    /// </summary>
    private float m_fLoadCnt;
    private bool m_bLoad;

    public static bool BootProcess
    {
        get
        {
            return s_bBootProcess;
        }
    }

    public static GameManager Instance
    {
        get
        {
            return s_pInstance;
        }
    }

    /// <summary>
    /// The timer is stopped while the app is paused and restarted on resume; both paths skip the
    /// call when no TimeManager instance exists.
    /// </summary>
    void OnApplicationPause (bool isPause)
    {
        if (isPause)
        {
            if (TimeManager.Instance != null)
            {
                TimeManager.Instance.SetDisableTimer();
            }
        }
        else
        {
            if (TimeManager.Instance != null)
            {
                TimeManager.Instance.SetEnableTimer();
            }
        }
    }

    void Awake()
    {
        // サーバー判定
        if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER)
        {
            // Logging is enabled only on the dev server and disabled on every other server.
            Debug.logger.logEnabled = true;
        }
        else
        {
            Debug.logger.logEnabled = false;
        }

        // The instance is published in Awake, so Instance is available to other scripts' Start
        // methods.
        s_pInstance = this;
        // Both start equal, so nothing is logged until the first Update moves NONE to BOOT.
        m_pPrevSeq = m_eCurSeq = eSequence.NONE;
    }

    void Start()
    {
        // Each reference left empty in the inspector falls back to a scene lookup by hierarchy
        // path, and these lookups need those exact paths to exist.
        if (BootPopupCom == null)
        {
            BootPopupCom = GameObject.Find("UI Root/PopupBase/BootPopup").GetComponent<BootPopup>();
        }

        if (PageControllerCom == null)
        {
            PageControllerCom = GameObject.Find("UI Root/PageBase").GetComponent<PageController>();
        }

        if (PopupControllerCom == null)
        {
            PopupControllerCom = GameObject.Find("UI Root/PopupBase").GetComponent<PopupController>();
        }
        if(LocalPushObj == null)
        {
            LocalPushObj = GameObject.Find("LocalPush").transform.Find("LocalPushCtr").gameObject;
        }
    }

    void Update()
    {
        switch (m_eCurSeq)
        {
            case eSequence.NONE:
                // NONE only advances, so the boot work begins on the second frame.
                ++m_eCurSeq;
                break;

            case eSequence.BOOT:
                // Moves to BOOT_DO, which does nothing until OnGameDataLoadEnd assigns either
                // FIRST_API or BOOT_HOME_PAGE.
                ++m_eCurSeq;

                s_bBootProcess = true;

                //実行バージョン確認
                BundleVersionCheck.Initialize();

                PageControllerCom.Initialize(this);
                PopupControllerCom.Initialize(this);

                // The load-end handler either jumps to FIRST_API on success or to BOOT_HOME_PAGE
                // when data is null. Passing null here when data is already loaded means the
                // already-loaded case also goes to BOOT_HOME_PAGE. After a repair has deleted the
                // resource folders, the data is loaded again so the boot runs as on a first launch.
                if (!GameDataManager.IsGameData || !System.IO.Directory.Exists(Application.persistentDataPath + "/resource/texture"))
                {
                    GameDataManager.LoadEnd += OnGameDataLoadEnd;
                    GameDataManager.LoadData();
                }
                else
                {
                    this.OnGameDataLoadEnd (null);
                }

                // 言語設定
                if (m_pGameData != null && m_pGameData.select_lang == string.Empty)
                {
                    // First-launch language is taken from the device: Japanese maps to ja, English
                    // to en, French to fr, and any other language to en. The choice is saved at
                    // once. m_pGameData is non-null here only if OnGameDataLoadEnd has already
                    // run, as it has in the else branch above.
                    switch (Application.systemLanguage.ToString())
                    {
                        case "Japanese":
                            GameDataManager.GameDatas.select_lang = "ja";
                            break;
                        case "English":
                            GameDataManager.GameDatas.select_lang = "en";
                            break;

                        case "French":
                            GameDataManager.GameDatas.select_lang = "fr";
                            break;

                        default:
                            GameDataManager.GameDatas.select_lang = "en";
                            break;
                    }
                    Debug.Log("最初の言語選択"+GameDataManager.GameDatas.select_lang);
                    GameDataManager.SaveData();
                }
                break;

            // Waits for the game data load-end callback.
            case eSequence.BOOT_DO:
                break;

            case eSequence.FIRST_API:
                {
                    // Advancing first means the start-up request is sent once, not on every frame.
                    m_eCurSeq += 1;

                    // 向き初期化
                    if (m_pGameData != null)
                    {
                        // The saved orientation is reapplied before any server work begins.
                        GameDataManager.SetScreenOrientation (m_pGameData.screen_portrait);
                    }

                    GameObject pApiObj = new GameObject("FIRST_API");
                    ServerRequest pSr = pApiObj.AddComponent<ServerRequest>();
                    pSr.ApiCallback += OnCallbackFirstApi;
                    WWWForm pForm = new WWWForm();

                    // With no game data no request is sent; when it is sent, the reply goes to
                    // OnCallbackFirstApi.
                    if (GameDataManager.GameDatas != null)
                    {
                        //初回起動

                        //uuidがなかった場合
                        if (GameDataManager.GameDatas.user_id == null)
                        {
                            //ローカルデータを削除
                            PlayerPrefs.DeleteAll();
                            Debug.Log ("初回起動");
                            PlayerPrefs.SetString (NoahSystemManager.GAME_DATA, string.Empty);
                            PlayerPrefs.SetString ("user_id", string.Empty);
                            pForm.AddField ("uid", string.Empty);
                            pForm.AddField ("language", GameDataManager.GameDatas.select_lang);
                            pForm.AddField ("os", SystemInfo.operatingSystem);
                            pForm.AddField ("app_id", GameDataManager.GameDatas.app_number);
                            pForm.AddField ("version", Application.version);
                            m_bFirstOn = true;
                            m_pGameData.home_page_flg = false;
                        }
                        else
                        {
                            Debug.Log ("二度目などの起動");
                            //通常の起動
                            pForm.AddField ("uid", GameDataManager.GameDatas.user_id);
                            pForm.AddField ("language", GameDataManager.GameDatas.select_lang);
                            pForm.AddField ("os", SystemInfo.operatingSystem);
                            pForm.AddField ("app_id", GameDataManager.GameDatas.app_number);
                            pForm.AddField ("version", Application.version);
                            m_bFirstOn = false;
                            // home_page_flg is cleared on both branches, so a boot that passes
                            // through FIRST_API never opens the home page directly.
                            m_pGameData.home_page_flg = false;
                        }

                        // The same form fields, uid, language, os, app_id and version, are used by
                        // the other requests in this class.
                        pSr.SetParam(ServerRequest.eApi.start_up, pForm);
                    }
                    break;
                }

            case eSequence.FIRST_API_DO:
                {
                    // メンテナンス遷移
                    if (GameDataManager.MaintenanceMode)
                    {
                        // Maintenance takes priority over the download progress and ends the boot
                        // in MAINTENANCE.
                        m_eCurSeq = eSequence.MAINTENANCE;
                    }
                    else // ダウンロード中
                    {
                        // Progress here comes from the version check, in the 0 to 1 range that
                        // SetProgress also gets at the end of the boot.
                        BootPopupCom.SetProgress(GameDataManager.VersionCheckProgress);

                        // Both are needed: the version check must be finished and the start-up
                        // callback must have completed its path setup.
                        if (GameDataManager.FinishVersionCheck && API_Check)
                        {
                            m_eCurSeq = eSequence.LOAD_COMMON_RESOURCE;
                        }
                    }
                    break;
                }

            case eSequence.LOAD_COMMON_RESOURCE:
                GameDataManager.SaveData();

                // The user id from the start-up reply (user.id) is stored, so the next launch
                // takes the normal-launch branch.
                m_pGameData.user_id = GameDataManager.start_up_json["user"]["id"].str;

                // Moves to LOAD_COMMON_RESOURCE_DO, which only reports progress until
                // OnLoadEndHomeResource jumps ahead.
                ++m_eCurSeq;

                CommonResourceManager.Instance.Initialize();
                // Home resources load first. Their load-end handler then chains the common
                // resources, using the same LoadEnd event.
                CommonResourceManager.Instance.LoadEnd += this.OnLoadEndHomeResource;
                AdditionalResourceLoader.Instance.ScenarioLoad();
                CommonResourceManager.Instance.Load(GameDataManager.start_up_json["app"]["home_resource"]);

                // The boot popup switches to the download guide for this phase.
                BootPopupCom.Initialize(BootPopup.GuideType.Download);
                break;

            case eSequence.LOAD_COMMON_RESOURCE_DO:
                BootPopupCom.SetProgress(CommonResourceManager.Instance.Progress);
                break;

            case eSequence.BOOT_HOME_PAGE:
                {
                    BootPopupCom.SetProgress(1.0f);
                    Hashtable args = new Hashtable();
                    // A forced update skips page selection and only shows the store-update
                    // message.
                    if (!GameDataManager.ForcedUpdate)
                    {
                        if (m_pGameData != null)
                        {
                            m_pGameData.force_update = false;
                            GameDataManager.SaveData();
                            if (!s_bInitialize)
                            {
                                s_bInitialize = true;
                            }

                            //起動止めたとき
                            JSONObject json = GameDataManager.start_up_json["app"];

                            //requestの際に最初に表示できるように入れておく
                            if (m_pGameData.user_last_name == null)
                            {
                                string lastName = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["default_last_name"].str;
                                lastName = System.Text.RegularExpressions.Regex.Unescape (lastName);
                                m_pGameData.user_last_name = lastName;
                            }

                            if (m_pGameData.user_first_name == null)
                            {
                                string firstName = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["default_first_name"].str;
                                firstName = System.Text.RegularExpressions.Regex.Unescape (firstName);
                                m_pGameData.user_first_name = firstName;
                            }

                            LocalPushObj.SetActive (true);


                            // After FIRST_API the flag is always false here. Only a boot sent
                            // straight to BOOT_HOME_PAGE by OnGameDataLoadEnd(null) can still find
                            // it true, open the home page and clear it.
                            if (!m_pGameData.home_page_flg)
                            {
                                // Prologue read but tutorial not yet read opens the tutorial;
                                // every other case opens the title page.
                                if (m_pGameData.read_prologue && !m_pGameData.read_tutorial)
                                {
                                    PageController.CallPage (PageController.ePage.TutorialPage);
                                }
                                else
                                {
                                    PageController.CallPage (PageController.ePage.TitlePage);
                                    if (m_bFirstOn)
                                    {
                                        // First install only: the top-page arrival is reported,
                                        // and route, chapter and scenario reset to "1", 1 and "1".
                                        m_pGameData.install_first_day = true;

                                        //初回のトップページ到達を送る
                                        TopPageGoalPush();

                                        //アプリインストールした時はリセットしておく
                                        m_pGameData.route_id = "1";
                                        m_pGameData.chapter_index = 1;
                                        m_pGameData.scenario_id = "1";
                                    }
                                }
                            }
                            else
                            {
                                m_pGameData.home_page_flg = false;
                                PageController.CallPage (PageController.ePage.HomePage);
                            }
                        }
                        else
                        {
                            // With no game data a damaged-data popup is shown in the device
                            // language: Japanese, French, or English for any other language.
                            switch(Application.systemLanguage.ToString())
                            {
                                case "Japanese":
                                    string japanese = "ゲームデータが破損しております。\n大変申し訳ございませんが\n復旧の為一度お問い合わせて頂きますか\nアンインストールしてから\n再インストールをお願い致します。";
                                    args.Add ("message_text", japanese);
                                    PopupController.CallPopup (PopupController.ePopup.GameDataClashPopup, args);
                                    break;

                                case "French":
                                    string french = "Les données du jeu sont endommagées.\n Je suis très désolé,\ns'il vous plaît contactez-nous une fois pour la récupération,\n s'il vous plaît désinstaller et réinstaller.";
                                    args.Add ("message_text", french);
                                    PopupController.CallPopup (PopupController.ePopup.GameDataClashPopup, args);
                                    break;

                                default:
                                    string english = "The game data is damaged.\nI am very sorry, please contact us once for recovery,\n please uninstall and reinstall.";
                                    args.Add ("message_text", english);
                                    PopupController.CallPopup (PopupController.ePopup.GameDataClashPopup, args);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // The forced-update flag is cleared so the message is not shown again on
                        // this run, and force_update is recorded in the game data.
                        GameDataManager.ForcedUpdate = false;
                        m_pGameData.force_update = true;
                        //強制AppStore遷移
                        string text = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["label_force_update"].str;
                        text = System.Text.RegularExpressions.Regex.Unescape (text);
                        args.Add ("message_text", text);
                        PopupController.CallPopup(PopupController.ePopup.MessagePopup, args);
                    }
                    // Every branch ends in MAX, which is the resting state after the boot.
                    m_eCurSeq = eSequence.MAX;
                    BootPopupCom.SetProgress(1.0f);
                    break;
                }
            case eSequence.MAX:
                if (m_pGameData != null)
                {
                    // Once the boot flag has dropped, m_bSkipHome is set if the prologue is
                    // unread, the route is "1" and no popup is open. With no game data it is set
                    // unconditionally. The flag is never cleared here.
                    if (!m_bSkipHome && !s_bBootProcess && !m_pGameData.read_prologue && m_pGameData.route_id == "1" && !PopupController.IsCurrentPopup)
                    {
                        // このシーンでホームスキップ
                        m_bSkipHome = true;
                    }
                }
                else
                {
                    m_bSkipHome = true;
                }
                break;

            case eSequence.MAINTENANCE:
                // The popup is called once; the state then stays in MAINTENANCE.
                if (!m_Once)
                {
                    PopupController.CallPopup (PopupController.ePopup.MaintenancePopup);
                    m_Once = true;
                }
                break;
        }

        if (m_eCurSeq != m_pPrevSeq)
        {
            m_pPrevSeq = m_eCurSeq;
            Debug.Log(m_eCurSeq);
        }
    }

    //---------------------------------------------Game Data---------------------------------------------//

    //GameData読み込み終了通知
    void OnGameDataLoadEnd(GameData data)
    {
        // The cached reference is taken whatever the argument is, so with already-loaded data
        // m_pGameData is still non-null on the null path.
        m_pGameData = GameDataManager.GameDatas;

        if (data == null)
        {
            s_bBootProcess = false;
            Debug.Log("GameData破損疑惑");
            // ゲームデータなければ強制ホームへ
            m_eCurSeq = eSequence.BOOT_HOME_PAGE;
        }
        else
        {
            // 通常どおり進む
            m_eCurSeq = eSequence.FIRST_API;
        }
    }

    //Api呼び出し後にコールバック
    void OnCallbackFirstApi(ServerRequest.eApi apiType, JSONObject json)
    {
        // A null reply means communication failed. The message is localized by device language
        // because no server text exists yet. API_Check is never set, so FIRST_API_DO stays
        // waiting.
        if (json == null)
        {
            Hashtable args = new Hashtable();
            switch(Application.systemLanguage.ToString())
            {
                case "Japanese":
                    args.Add ("message_text", "サーバーとの通信が不安定です。\nお手数ですが数時間後に再度お試しください。");
                    break;

                case "French":
                    args.Add ("message_text", "La communication avec le serveur est instable.\nDésolé de vous déranger, mais veuillez réessayer dans quelques heures.");
                    break;

                default:
                    args.Add ("message_text", "Communication with the server is unstable.\nSorry to trouble you but please try again in a few hours.");
                    break;
            }
            
            PopupController.CallPopup(PopupController.ePopup.MessagePopup, args);
            GameDataManager.GameDatas.error_flg = true;
            GameDataManager.SkipVersionCheck();
            return;
        }

        // メンテナンスのみ異常扱い
        if (json["status"].str != "99")
        {
            GameDataManager.GameDatas.error_flg = false;
            BootPopupCom.Initialize(BootPopup.GuideType.VersionCheck);
            GameDataManager.SetStartUpJson(json);
        }
        else
        {
            GameDataManager.MaintenanceInfo = json;
            GameDataManager.MaintenanceMode = true;
            // Skipping the version check lets FIRST_API_DO see it as finished, and its maintenance
            // test then takes over.
            GameDataManager.SkipVersionCheck(); // 即バージョンチェッククリア
        }

        //リソースでPathが必要な場合はここに追加してください（リソースがComEscaped情報の場合のみ）
        JSONObject app = GameDataManager.start_up_json["app"];

        string http = string.Empty;
        // The resource base depends on the server; on any server other than dev or release it
        // stays empty.
        if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER)
        {
            http = "https://test-cdn.game-resources.example/";
        }
        else if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.RELEASE_SERVER)
        {
            http = "https://cdn.game-resources.example/";
        }
        
        // Resource paths are set before any resource load begins in LOAD_COMMON_RESOURCE.
        ResourceLoader.SetResourcePath(Application.persistentDataPath, http);
        
        //ローカル保存フォルダの作成
        string pLocalRoot = Application.persistentDataPath;
        // Only the texture root is tested. CreateDirectory also creates missing parents, so these
        // three calls build /resource/texture as well.
        if (!System.IO.Directory.Exists(pLocalRoot + "/resource/texture"))
        {
            Debug.Log("テクスチャ格納フォルダ無いから作るよ");
            System.IO.Directory.CreateDirectory(pLocalRoot + "/resource/texture/adventure/background");
            System.IO.Directory.CreateDirectory(pLocalRoot + "/resource/texture/adventure/character");
            System.IO.Directory.CreateDirectory(pLocalRoot + "/resource/texture/album");
        }
        
        Debug.Log("FIRST_API_CALLBACK");
        // Raised last, so FIRST_API_DO moves on only after the paths and folders exist.
        API_Check = true;
    }

    /// <summary>
    /// Sends the current profile, settings, progress and the given registration id through
    /// user_update. No callback is attached, so the reply is not read. m_pGameData must already be
    /// set by OnGameDataLoadEnd.
    /// </summary>
    public void SetRegistrationToken(string registrationId)
    {
        GameObject pApiObj = new GameObject("user_update");
        ServerRequest pSr = pApiObj.AddComponent<ServerRequest>();
        WWWForm pForm = new WWWForm();
        pForm.AddField("last_name", m_pGameData.user_last_name);
        pForm.AddField("first_name", m_pGameData.user_first_name);
        pForm.AddField("is_sound", m_pGameData.sound_mute.ToString());
        // bool.ToString gives "False", so is_vibrate is always sent as that text.
        pForm.AddField("is_vibrate", false.ToString());
        pForm.AddField("route_id", m_pGameData.route_id);
        // chapter_index goes in through the integer overload of AddField.
        pForm.AddField("chapter_id", m_pGameData.chapter_index);
        pForm.AddField("scenario_id", m_pGameData.scenario_id);
        pForm.AddField("registration_id", registrationId);

        pForm.AddField("uid", GameDataManager.GameDatas.user_id);
        pForm.AddField("language", GameDataManager.GameDatas.select_lang);
        pForm.AddField("os", SystemInfo.operatingSystem);
        pForm.AddField("app_id", GameDataManager.GameDatas.app_number);
        pForm.AddField("version", Application.version);
        
        pSr.SetParam(ServerRequest.eApi.user_update, pForm);
    }

    void OnAdditionalResourceLoadEnd()
    {
        // The handler removes itself, so it runs at most once for each subscription.
        AdditionalResourceLoader.Instance.LoadEnd -= this.OnAdditionalResourceLoadEnd;
    }

    void OnTextureLoadEnd(int seqIndex, Texture2D tex)
    {
        // 画像データは即アンロードする
        // 次のロードを走らせる
        Resources.UnloadUnusedAssets();

        m_fLoadCnt++;
        m_bLoad = false;
    }

    void OnAudioLoadEnd(int seqIndex, AudioClip clip)
    {
        // 音声は即アンロードする
        // 次のロードを走らせる
        Resources.UnloadUnusedAssets();

        m_fLoadCnt++;
        m_bLoad = false;
    }

    void OnZipLoadEnd(int seqIndex, byte[] bytes)
    {
        Resources.UnloadUnusedAssets();
        
        m_fLoadCnt++;
        m_bLoad = false;
    }

    IEnumerator unzip(string path, string targetDir)
    {
        // Waits one frame before extracting.
        yield return null;
        try
        {
            ZipUtil.Unzip(path, targetDir);
            if (m_bIsDebug) { Debug.Log("unzip OK."); }
        }
        catch
        {
        }
        // The archive is deleted after the attempt whether or not extraction threw, and the load
        // counter advances either way.
        System.IO.File.Delete(path);

        m_fLoadCnt++;
        m_bLoad = false;
    }


	void OnLoadEndHomeResource()
	{
		// The handler is swapped before the second load starts, so the common load's end reaches
		// OnLoadEndCommonResource and not this method again.
		CommonResourceManager.Instance.LoadEnd -= this.OnLoadEndHomeResource;
		CommonResourceManager.Instance.LoadEnd += OnLoadEndCommonResource;

		// ホームはロードエンドしたので共通のロード開始
		CommonResourceManager.Instance.Load(GameDataManager.start_up_json["app"]["common_resource"]);

		// The page opens without waiting for the common resources, which keep loading;
		// s_bBootProcess drops only when they finish.
		m_eCurSeq = eSequence.BOOT_HOME_PAGE;
	}

    void OnLoadEndCommonResource()
    {
        s_bBootProcess = false;
    }

    public void OnClickMenuBtn()
    {
        // The menu popup variant follows the saved orientation.
        PopupController.CallPopup ((GameDataManager.GameDatas.screen_portrait ? PopupController.ePopup.MenuPopup_Portrait : PopupController.ePopup.MenuPopup_Landscape));
    }

    void TopPageGoalPush()
    {
        GameObject pApiObj = new GameObject("top_page_goal");
        ServerRequest pSr = pApiObj.AddComponent<ServerRequest>();

        WWWForm pForm = new WWWForm();
        // Reports the first arrival at the top page under the tracking id arrived_at_top; the
        // reply is not read.
        pForm.AddField("tracking_id", "arrived_at_top");
        pForm.AddField("app_id", GameDataManager.GameDatas.app_number);
        pForm.AddField("uid", GameDataManager.GameDatas.user_id);
        pForm.AddField("language", GameDataManager.GameDatas.select_lang);
        pForm.AddField("os", SystemInfo.operatingSystem);
        pForm.AddField("version", Application.version);

        pSr.SetParam(ServerRequest.eApi.tutorial_traking, pForm);
    }

    void TimeCheck()
    {
        GameObject pApiObj = new GameObject("now_time_check");
        ServerRequest pSr = pApiObj.AddComponent<ServerRequest>();
        // The server time reply is handled by ForceStamina.
        pSr.ApiCallback += ForceStamina;

        WWWForm pForm = new WWWForm();
        pForm.AddField("app_id", GameDataManager.GameDatas.app_number);
        pForm.AddField("uid", m_pGameData.user_id);
        pForm.AddField("language", m_pGameData.select_lang);
        pForm.AddField("os", SystemInfo.operatingSystem);
        pForm.AddField("version", Application.version);

        pSr.SetParam(ServerRequest.eApi.timenow, pForm);
    }

    void ForceStamina(ServerRequest.eApi apiType, JSONObject json)
    {
        // A null reply changes nothing. Otherwise the reply is stored and saved, and each of three
        // independent checks can show its own popup, so one reply can open up to three.
        if (json != null)
        {
            GameDataManager.time_now_json = json;
            GameDataManager.SaveData();
            //効果がTRUEの時、強制的に指定の数値にする
            int heart = (int)GameDataManager.time_now_json["user"]["force_update_heart"].n;
            int extra = (int)GameDataManager.time_now_json["user"]["force_update_extra_heart"].n;
            // A value of 1 overwrites the local tap stamina with the server heart value; the extra
            // flag does the same for extra_tap_stamina.
            if (heart == 1)
            {
                m_pGameData.tap_stamina = (int)GameDataManager.time_now_json["user"]["heart"].n;
                GameDataManager.SaveData();

                Hashtable args = new Hashtable();
                string text = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["label_energy_owabi_descri"].str;
                text = System.Text.RegularExpressions.Regex.Unescape(text);
                args.Add("message_text", text);
                PopupController.CallPopup(PopupController.ePopup.MessagePopup, args);
            }
            if (extra == 1)
            {
                m_pGameData.extra_tap_stamina = (int)GameDataManager.time_now_json["user"]["extra_heart"].n;
                GameDataManager.SaveData();

                Hashtable args = new Hashtable();
                string text = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["label_energy_owabi_descri"].str;
                text = System.Text.RegularExpressions.Regex.Unescape(text);
                args.Add("message_text", text);
                PopupController.CallPopup(PopupController.ePopup.MessagePopup, args);
            }
            // Linked but not logged in marks the Facebook token as expired and shows the localized
            // notice.
            if ((int)GameDataManager.time_now_json["user"]["fb_linked"].n == 1 &&
                (int)GameDataManager.time_now_json["user"]["fb_logged_in"].n == 0)
            {
                GameDataManager.GameDatas.facebook_token_out = true;
                GameDataManager.SaveData();

                Hashtable args = new Hashtable();
                string text = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["label_fb_token_out"].str;
                text = System.Text.RegularExpressions.Regex.Unescape(text);
                args.Add("message_text", text);
                PopupController.CallPopup(PopupController.ePopup.MessagePopup, args);
            }
        }
    }
	
    void OnForcedUpdate()
    {
        // Opens the store URL held by GameDataManager.
        Application.OpenURL(GameDataManager.StoreUrl);
    }
}
