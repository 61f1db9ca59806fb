/*
 * Drives the home screen: on Start it loads stamina, route, banner and chapter-progress display
 * from the shared GameData and start-up JSON, and it fires server requests whose callbacks set the
 * present and news badges. Update repaints the stamina labels when their values change, and it
 * redraws the route portrait when the public Once flag is set. The start button checks for the
 * local scenario file and, if it is missing, restores progress from the server data and wipes the
 * route folders. In both cases it then asks AdditionalResourceLoader to load the route and
 * switches to the Adventure scene when LoadEnd fires. Facebook SDK setup runs in Awake, and login
 * results are posted to the server, which decides between a success message and an account-merge
 * popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Facebook.Unity;

/// <summary>Homeページの動作を制御するクラス</summary>
public class HomePageCtr : LorvitiaBasePage
{
    /// <summary>お知らせのNewマーク.</summary>
    public GameObject NewsNewMarkObj;

    /// <summary>プレゼント箱のボタンオブジェクト.</summary>
    public GameObject PresentBtnObj;

    /// <summary>イベント関係データの取得中に被せるのObj.</summary>
    public GameObject LoadObj;

    /// <summary>FBログインボタンのオブジェクト.</summary>
    public GameObject FacebookLoginBtnObj;

    /// <summary>現在のルートの表示ラベル.</summary>
    public UILabel RouteNameLbl;

    /// <summary>現在のルートに則した立ち絵.</summary>
    public UITexture RouteCharaTex;

    /// <summary>立ち絵コピー.</summary>
    public Texture[] RouteChara;

    /// <summary>現在のルートの名前を保持.</summary>
    public string RouteName;
    
    /// <summary>次のUpdateで立ち絵とルート名を更新するか.</summary>
    public bool Once;

    /// <summary>The Heart.</summary>
    public UILabel Heart;

    /// <summary>The ex heart.</summary>
    public UILabel ExHeart;

    /// <summary>The burner tex.</summary>
    public UITexture BurnerTex;

    /// <summary>The burners.</summary>
    public Texture2D[] Burners;

    /// <summary>The max heart.</summary>
    public UILabel MaxHeartLbl;

    /// <summary>The chapter progress lbl.</summary>
    public UILabel ChapterProgress_Lbl;

    /// <summary>The chapter progress bar tex.</summary>
    public UITexture ChapterProgress_BarTex;

    /// <summary>The present notifier object.</summary>
    public GameObject PresentNotifierObj;

    //Boot procesing popup.
    private BootPopup m_pBootPopup;

    //ゲームデータ.
    private GameData m_pGameData;

    //体力の以前の値保持用.
    private int m_sPrevStamina;

    //EX体力の以前の値保持用.
    private int m_sPrevExStamina;

    /// <summary>
    /// Unity calls this with true when the app goes to the background and false when it returns, so
    /// the timer is stopped while paused and restarted on resume.
    /// </summary>
    private void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            // TimeManager may not exist yet, for example during early boot, so both branches skip
            // the timer work when its instance is null.
            if (TimeManager.Instance != null)
            {
                TimeManager.Instance.SetDisableTimer();
            }
        }
        else
        {
            // Stamina recovery runs only when a TimeManager exists, after the timer has been
            // enabled again.
            if (TimeManager.Instance != null)
            {
                //タイマー有効化
                TimeManager.Instance.SetEnableTimer();

                //体力回復処理(タイマーを有効化した後)
                GameDataManager.GameDatas.DayRecoveryCheck();
            }
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
        // The base page setup runs first, then the Facebook SDK is initialized or activated as
        // early as possible in the page's lifetime.
        base.Awake();

        FBInitialize();
    }
    
    /// <summary>
    /// Start this instance.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        //Member variables initialize.
        m_pBootPopup = GameManager.Instance.BootPopupCom;
        m_pGameData = GameDataManager.GameDatas;

        // The current stamina values are cached here so that Update can tell when they change and
        // rewrite the labels only then.
        MaxHeartLbl.text = GameDataManager.MaxHeart.ToString();
        m_sPrevStamina = m_pGameData.tap_stamina;
        m_sPrevExStamina = m_pGameData.extra_tap_stamina;
        Heart.text = m_sPrevStamina.ToString();
        ExHeart.text = "+" + m_sPrevExStamina.ToString();

        // Recovery runs after the labels were filled, so any stamina it restores shows up when
        // Update sees the changed value on the next frame.
        TimeCheck();

        //プレゼントの個数確認
        PresentCountCheck();

        //お知らせ確認
        NewsCheck();

        //ルートデータの中から、現在の立ち絵を割り出す(そのルートの立ち絵を引っ張る)
        if (m_pGameData.route_id == "7" || m_pGameData.route_id == "8")
        {
            // The home screen shows routes 7 and 8 as route 4; OnClickStartBtn maps 4 back to 7 or
            // 8, depending on the server, when it builds the scenario path.
            m_pGameData.route_id = "4";
        }
        else if (m_pGameData.route_id == "0" || m_pGameData.route_id == "1")// ユーザーが同意の前にホームページ（他ページから戻ってくる場合)
        {
            // Together with the branch above, routes 0, 1, 7 and 8 all display as route 4, so the
            // parse below picks portrait index 3 for them.
            m_pGameData.route_id = "4";
        }
        

        // 状態を公開
        Debug.Log("ユーザのローカルにあるルート情報" + "\nUUID : " + m_pGameData.user_id + "\nルート :" + m_pGameData.route_id + "\nチャプター :" + m_pGameData.chapter_index + "\nシナリオ :" + m_pGameData.scenario_id + "\n言語 : " + m_pGameData.select_lang + "\nキャッシュ背景 : " + m_pGameData.prev_bg_file_name + "\nキャッシュ立ち絵 : " + m_pGameData.prev_chara_file_name);

        // route_id is one-based, so for example "4" becomes index 3, which selects RouteChara[3]
        // and the label key label_choice_route_name3.
        int routeIndex = int.Parse(m_pGameData.route_id);
        routeIndex = routeIndex - 1;             
        RouteCharaTex.mainTexture = RouteChara[routeIndex];

        //現在のルート名をjsonファイルから取得
        RouteName = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["label_choice_route_name" + routeIndex].str;

        //日本語であるための文字列修正
        RouteName = System.Text.RegularExpressions.Regex.Unescape(RouteName);
        // The name is also kept in RouteName so Update can put it back on the label when Once is
        // set.
        RouteNameLbl.text = RouteName;

        //バーナーのカット変更
        switch (m_pGameData.select_lang)
        {
            // Any language other than "ja" or "fr" falls back to the third banner texture.
            default:
                BurnerTex.mainTexture = Burners[2];
                break;

            case "ja":
                BurnerTex.mainTexture = Burners[0];
                break;

            case "fr":
                BurnerTex.mainTexture = Burners[1];
                break;
        }

        //初回起動から次の日のホーム画面に辿り着いたか確認
        if (m_pGameData.review_end == false && m_pGameData.install_first_day == true
            && m_pGameData.tap_stamina == 0 && m_pGameData.extra_tap_stamina == 0 && m_pGameData.review_daily_flg == false)
        {
            // Both review checks set review_daily_flg and save, so at most one review popup
            // appears per Start and the daily flag stops it reappearing.
            PopupController.CallPopup(PopupController.ePopup.ReviewPopup, null, null);

            //1日1回の判定
            m_pGameData.review_daily_flg = true;
            //データセーブ
            GameDataManager.SaveData();
        }

        //消費した体力が1000を超えているか確認
        if (m_pGameData.review_end == false && m_pGameData.review_daily_flg == false && m_pGameData.consumption_heart > 1000)
        {
            // This second trigger fires once the total hearts consumed exceed 1000, for example
            // 1001, provided no review popup was shown yet that day.
            PopupController.CallPopup(PopupController.ePopup.ReviewPopup, null, null);

            //1日に1回の判定
            m_pGameData.review_daily_flg = true;
            //データセーブ
            GameDataManager.SaveData();
        }

        //ログインしているか確認
        if (GameDataManager.time_now_json != null)
        {
            // The login button is hidden only when the time_now response reports the account as
            // both linked and logged in; if that JSON is null, the button stays as set in the
            // scene.
            if ((int)GameDataManager.time_now_json["user"]["fb_linked"].n == 1 && (int)GameDataManager.time_now_json["user"]["fb_logged_in"].n == 1)
            {
                FacebookLoginBtnObj.SetActive(false);
            }
        }
            
        // MapGageRate remains 0 unless the start-up JSON has a route whose id equals route_id and
        // a chapter in it whose id equals chapter_index.
        float MapGageRate = 0;
        JSONObject routes = GameDataManager.start_up_json["route"]["routes"];
        foreach (JSONObject route in routes.list)
        {
            if (int.Parse(GameDataManager.GameDatas.route_id) == (int)route["id"].n)
            {
                foreach (JSONObject chapter in route["chapter"].list)
                {
                    if (GameDataManager.GameDatas.chapter_index == (int)chapter["id"].n)
                    {
                        // text_tag_count is the chapter's total tag count, used as the denominator
                        // of the progress bar below.
                        MapGageRate = chapter["text_tag_count"].n;
                        //セーブファイルに現在のテキストタグ数を記入
                        GameDataManager.GameDatas.now_chapter_text_tag_cnt = (int)MapGageRate;
                    }
                }
            }
        }

        // Saves the remapped route_id and the chapter tag count written above.
        GameDataManager.SaveData();

        float bar = 0;
        // For later scenarios, the bar starts after the share of earlier scenarios; e.g. 100 tags,
        // scenario "3" and 20 progress give 100 - 100/3 = 66.67, plus 20 is 86.67, so the bar is
        // 0.8667.
        if (GameDataManager.GameDatas.scenario_id != "1")
        {
            int DivNum = int.Parse(GameDataManager.GameDatas.scenario_id);
            float GageRates = MapGageRate / DivNum;
            float Answer = MapGageRate - GageRates;
            Answer = Answer + GameDataManager.GameDatas.scenario_progress_cnt;
            bar = Answer / MapGageRate;
            Debug.Log("No1 : " + Answer + " / " + MapGageRate + " = " + bar);
        }
        else
        {
            // For the first scenario the bar is just progress over the chapter total; e.g. 12 of
            // 100 tags gives 0.12.
            bar = GameDataManager.GameDatas.scenario_progress_cnt / MapGageRate;
            Debug.Log("Yes1 : " + GameDataManager.GameDatas.scenario_progress_cnt + " / " + MapGageRate + " = " + bar);
        }


        // The raw ratio is rounded up to the next 0.05 step, so 0.12 shows as 0.15 and 0.8667 as
        // 0.9, while anything below 0.05 shows a thin 0.025 sliver.
        if (bar < 0.05f)
        {
            bar = 0.025f;
        }
        else if (bar > 0.05f && bar < 0.1f)
        {
            bar = 0.1f;
        }
        else if (bar > 0.1f && bar < 0.15f)
        {
            bar = 0.15f;
        }
        else if (bar > 0.15f && bar < 0.2f)
        {
            bar = 0.2f;
        }
        else if (bar > 0.2f && bar < 0.25f)
        {
            bar = 0.25f;
        }
        else if (bar > 0.25f && bar < 0.3f)
        {
            bar = 0.3f;
        }
        else if (bar > 0.3f && bar < 0.35f)
        {
            bar = 0.35f;
        }
        else if (bar > 0.35f && bar < 0.4f)
        {
            bar = 0.4f;
        }
        else if (bar > 0.4f && bar < 0.45f)
        {
            bar = 0.45f;
        }
        else if (bar > 0.45f && bar < 0.5f)
        {
            bar = 0.5f;
        }
        else if (bar > 0.5f && bar < 0.55f)
        {
            bar = 0.55f;
        }
        else if (bar > 0.55f && bar < 0.6f)
        {
            bar = 0.6f;
        }
        else if (bar > 0.6f && bar < 0.65f)
        {
            bar = 0.65f;
        }
        else if (bar > 0.65f && bar < 0.7f)
        {
            bar = 0.7f;
        }
        else if (bar > 0.7f && bar < 0.75f)
        {
            bar = 0.75f;
        }
        else if (bar > 0.75f && bar < 0.8f)
        {
            bar = 0.8f;
        }
        else if (bar > 0.8f && bar < 0.85f)
        {
            bar = 0.85f;
        }
        else if (bar > 0.85f && bar < 0.9f)
        {
            bar = 0.9f;
        }
        else if (bar > 0.9f && bar < 0.95f)
        {
            bar = 0.95f;
        }
        else if (bar > 0.95f && bar < 1)
        {
            bar = 1;
        }
        // fillAmount takes a 0 to 1 fraction of the bar texture.
        ChapterProgress_BarTex.fillAmount = bar;

        switch (GameDataManager.GameDatas.select_lang)
        {
            case "ja":
                // Japanese puts the chapter number before the localized label with no space; other
                // languages put the label first, then a space, then the number.
                ChapterProgress_Lbl.text = GameDataManager.GameDatas.chapter_index.ToString() + GameDataManager.start_up_json["app"]["lang"][GameDataManager.GameDatas.select_lang]["label_chapter_common"].str;
                break;

            case "fr":
                ChapterProgress_Lbl.text = GameDataManager.start_up_json["app"]["lang"][GameDataManager.GameDatas.select_lang]["label_chapter_common"].str + " " + GameDataManager.GameDatas.chapter_index.ToString();
                break;

            default:
                ChapterProgress_Lbl.text = GameDataManager.start_up_json["app"]["lang"][GameDataManager.GameDatas.select_lang]["label_chapter_common"].str + " " + GameDataManager.GameDatas.chapter_index.ToString();
                break;
        }
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    protected override void Update()
    {
        // Base page update runs before this page's own refresh work.
        base.Update();

        // Once is a public flag that other code sets after the route changes; it is cleared below
        // so the portrait and name are redrawn one time.
        if (Once)
        {
            //ルートデータの中から、現在の立ち絵を割り出す(そのルートの立ち絵を引っ張る)
            if (m_pGameData.route_id == "7" || m_pGameData.route_id == "8")
            {
                // Same 7 and 8 to 4 mapping as in Start, so the portrait index stays within the
                // four-route display.
                m_pGameData.route_id = "4";
            }

            Debug.Log("現在のルート :" + m_pGameData.route_id);
            int routeIndex = int.Parse(m_pGameData.route_id);
            routeIndex = routeIndex - 1;
            RouteCharaTex.mainTexture = RouteChara[routeIndex];
            // RouteName is expected to hold the new name already, set by whoever raised Once; this
            // code does not look it up again.
            RouteNameLbl.text = RouteName;

            Once = false;
        }

        // Stamina labels are rewritten only when GameData differs from the cached value, so
        // recovery or spending elsewhere shows up on the next frame.
        if(m_sPrevStamina != m_pGameData.tap_stamina)
        {
            m_sPrevStamina = m_pGameData.tap_stamina;
            Heart.text = m_sPrevStamina.ToString();
        }
        if(m_sPrevExStamina != m_pGameData.extra_tap_stamina)
        {
            m_sPrevExStamina = m_pGameData.extra_tap_stamina;
            // The extra stamina is shown with a leading "+", e.g. 5 displays as "+5".
            ExHeart.text = "+" + m_sPrevExStamina.ToString();
        }
    }

    /// <summary>プレゼントの個数チェック.</summary>
    public void PresentCountCheck()
    {
        // Each request gets its own new GameObject carrying a ServerRequest; the reply comes back
        // asynchronously through OnCallBackPresentJson.
        GameObject presentCount = new GameObject("PRESENT_COUNT_CHECK");
        ServerRequest SR = presentCount.AddComponent<ServerRequest>();
        SR.ApiCallback += OnCallBackPresentJson;

        WWWForm param = new WWWForm();
        param.AddField("uid", GameDataManager.GameDatas.user_id);
        param.AddField("language", GameDataManager.GameDatas.select_lang);
        param.AddField("os", SystemInfo.operatingSystem);
        param.AddField("app_id", GameDataManager.GameDatas.app_number);
        param.AddField("version", Application.version);

        // SetParam selects the presents list API and sends the common uid, language, os, app_id
        // and version fields.
        SR.SetParam(ServerRequest.eApi.presents_list, param);
    }

    private void OnCallBackPresentJson(ServerRequest.eApi apiType, JSONObject json)
    {
        
        // When the inspector field is not assigned, the notifier is found by its full path under
        // the cloned HomePage object.
        if (PresentNotifierObj == null)
        {
            PresentNotifierObj = GameObject.Find("UI Root/PageBase/HomePage(Clone)/PresentBtn/Notifier");
        }
        
        // A null reply, for example a failed request, hides the notifier the same way as an empty
        // list does.
        if (json != null)
        {
            Debug.Log("プレゼント数:" + json["presents"].Count);

            //プレゼントが入っているか確認
            if (json["presents"].Count != 0)
            {
                //新規お知らせマークの表示
                if (!PresentNotifierObj.activeSelf)
                {
                    // The badge is turned on only if it is off, and its Label shows the present
                    // count, e.g. "3".
                    PresentNotifierObj.SetActive(true);
                }

                //プレゼント内容表示
                PresentNotifierObj.transform.Find("Label").GetComponent<UILabel>().text = json["presents"].Count.ToString();
            }
            else
            {
                //通常表示
                PresentNotifierObj.SetActive(false);
            }
        }
        else
        {
            //通常表示
            PresentNotifierObj.SetActive(false);
        }
    }

    /// <summary>お知らせのチェック.</summary>
    public void NewsCheck()
    {
        // Same one-object-per-request pattern as PresentCountCheck, here for the posts list API.
        GameObject gameObject = new GameObject("NEWS_NEW_MARK_CHECK");
        ServerRequest srequest = gameObject.AddComponent<ServerRequest>();
        srequest.ApiCallback += OnCallbackApiChange;

        WWWForm param = new WWWForm();
        param.AddField("uid", GameDataManager.GameDatas.user_id);
        param.AddField("language", GameDataManager.GameDatas.select_lang);
        param.AddField("os", SystemInfo.operatingSystem);
        param.AddField("app_id", GameDataManager.GameDatas.app_number);
        param.AddField("version", Application.version);

        srequest.SetParam(ServerRequest.eApi.posts_list, param);
    }

    /// <summary>お知らせの通信チェック.</summary>
    private void OnCallbackApiChange(ServerRequest.eApi apiType, JSONObject json)
    {
        //サーバーからの通信がnullでは無いか確認
        if (json != null)
        {
            //新規記事の判定用変数
            int unreadCount = 0;
            //リスト引っ張り
            foreach (JSONObject news in json["app"]["news"]["list"].list)
            {
                // A news entry counts as unread when is_read is 0; one unread entry is enough to
                // show the new mark.
                if ((int)news["is_read"].n == 0)
                {
                    unreadCount++;
                }
            }

            //新規記事判定が0では無いか確認
            if (unreadCount != 0)
            {
                //新規お知らせマークの表示
                NewsNewMarkObj.SetActive(true);
            }
            else
            {
                //通常表示
                NewsNewMarkObj.SetActive(false);
            }
        }
    }

    /// <summary>「はじめから」ボタンを触れたとき.</summary>
    public void OnClickStartBtn()
    {
        
        // This name is used only for the scenario file path; route_id in GameData itself is not
        // changed here.
        string routeName = string.Empty;
        if(GameDataManager.GameDatas.route_id == "4")
        {
            // Route 4 is stored on disk as route 7 on the dev server and as route 8 on the release
            // server.
            if(NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER)
            {
                routeName = "7";
            }
            else if(NoahSystemManager.CurrentServer == NoahSystemManager.eServer.RELEASE_SERVER)
            {
                routeName = "8";
            }
        }
        else
        {
            // Any other route uses its own id as the folder name.
            routeName = GameDataManager.GameDatas.route_id;
        }

        //シナリオのデータは存在しているか確認
        string path = Application.persistentDataPath + "/routes/" + routeName + "/chapters/" + GameDataManager.GameDatas.chapter_index + "/" + GameDataManager.GameDatas.select_lang + "/scenario_" + GameDataManager.GameDatas.scenario_id + ".txt";
        // e.g. persistentDataPath/routes/8/chapters/2/ja/scenario_3.txt for route 4 on the release
        // server, chapter 2, scenario "3".
        Debug.Log("参照先: " + path);

        Debug.Log("参照先が存在しているか :" + File.Exists(path));
        // A missing scenario file sends control into recovery: progress may be restored from the
        // server copy, local route data is deleted, and the route is loaded again.
        if (File.Exists(path) == false)
        {
            //シナリオが参照出来ない場合ユーザー情報にあるやつに引っ張り出す処理
            if (m_pGameData.route_id == GameDataManager.start_up_json["user"]["select_route_id"].n.ToString())
            {
                // select_route_id is a JSON number, so n.ToString() turns 4 into "4" to compare
                // with the string route_id.
                Debug.Log("シナリオ参照エラーの為、サーバーから情報を習得し再処理");
                Debug.Log(GameDataManager.start_up_json["user"]);
                m_pGameData.route_id = GameDataManager.start_up_json["user"]["select_route_id"].n.ToString();
                foreach (JSONObject userRoute in GameDataManager.start_up_json["user"]["route"].list)
                {
                    // The server's saved route entry is matched by numeric id against the parsed
                    // route_id.
                    if ((int)userRoute["id"].n == int.Parse(m_pGameData.route_id))
                    {
                        foreach (JSONObject chapter in userRoute["chapters"].list)
                        {
                            // The chapter whose id equals the number of chapters is taken as the
                            // current one; e.g. with three chapters, id 3 supplies the chapter,
                            // scenario, line and good_feeling values.
                            if (userRoute["chapters"].Count == (int)chapter["id"].n)
                            {
                                m_pGameData.chapter_index = (int)chapter["id"].n;
                                m_pGameData.scenario_id = chapter["scenario_id"].n.ToString();
                                m_pGameData.action_index = (int)chapter["line"].n;
                                m_pGameData.special_branch = (int)chapter["good_feeling"].n;
                            }
                        }
                    }
                }
            }

            // Saved before the folders are deleted, so the restored progress is kept even if the
            // app stops during the download.
            GameDataManager.SaveData();

            //シナリオ取得に失敗したので、ルートを削除し再ダウンロード
            if (Directory.Exists(Application.persistentDataPath + "/route/"))
            {
                // Both the "route" and "routes" folders are removed recursively so the next load
                // fetches everything again.
                Directory.Delete(Application.persistentDataPath + "/route/", true);
            }
            if (Directory.Exists(Application.persistentDataPath + "/routes/"))
            {
                Directory.Delete(Application.persistentDataPath + "/routes/", true);
            }

            // メモリ上にシナリオをロード
            AdditionalResourceLoader.Instance.ScenarioLoad();
            
            //Skip check?
            if (GameManager.BootProcess == true)
            {
                // While the boot process is running, the scenario is loaded into memory but no
                // route load or scene change starts.
                return;
            }

            // A true chapter check takes the subscription off before adding it again, so the
            // handler runs once; its Load of the route already loading is ignored.
            AdditionalResourceLoader.Instance.LoadEnd += OnAdditionalResourceLoadEnd;
            AdditionalResourceLoader.Instance.Load(m_pGameData.route_id, false);
            // Shows the download guide in the boot popup while AdditionalResourceLoader works.
            m_pBootPopup.Initialize(BootPopup.GuideType.Download);

            //チャプター確認
            if (checkChapterDownload() == true)
            {
                AdditionalResourceLoader.Instance.LoadEnd -= OnAdditionalResourceLoadEnd;
                AdditionalResourceLoader.Instance.LoadEnd += OnAdditionalResourceLoadEnd;
                AdditionalResourceLoader.Instance.Load(m_pGameData.route_id, false);

                m_pBootPopup.Initialize(BootPopup.GuideType.Download);
            }
        }
        else
        {
            //シナリオのスクリプトをメモリにロード
            AdditionalResourceLoader.Instance.ScenarioLoad();

            //Skip check?
            if (GameManager.BootProcess == true)
            {
                return;
            }

            // With the scenario file present, the flow is the same: subscribe, load the route,
            // show the download guide, and move to Adventure when LoadEnd fires.
            AdditionalResourceLoader.Instance.LoadEnd += OnAdditionalResourceLoadEnd;
            AdditionalResourceLoader.Instance.Load(m_pGameData.route_id, false);
            m_pBootPopup.Initialize(BootPopup.GuideType.Download);

            //チャプター確認
            if (checkChapterDownload() == true)
            {
                // The chapter check may delete the character_route folder, so the subscription is
                // replaced and the load is requested again after it.
                AdditionalResourceLoader.Instance.LoadEnd -= OnAdditionalResourceLoadEnd;
                AdditionalResourceLoader.Instance.LoadEnd += OnAdditionalResourceLoadEnd;
                AdditionalResourceLoader.Instance.Load(m_pGameData.route_id, false);
                m_pBootPopup.Initialize(BootPopup.GuideType.Download);
            }
        }
    }

    //ダウンロードが必要なチャプターか確認
    private bool checkChapterDownload()
    {
        // GetChapterPath gives the expected local chapter file; the scan below runs only when that
        // file is missing.
        string path = m_pGameData.GetChapterPath();
        string check = m_pGameData.chapter_index.ToString();

        // Route "1" looks for "-1", which no chapter entry parsed below can equal, so this method
        // returns false for that route.
        if(m_pGameData.route_id == "1")
        {
            check = "-1";
        }

        // チャプターごとにシナリオが区切られているため
        // ダウンロード対象のリソースを取得するため
        // ダウンロードがあるかどうかの判定で確認
        if (System.IO.File.Exists(path) == false)
        {
            // Every route's chapters are scanned, not just the current route's, and the first
            // chapter whose last scenario entry matches the check string ends the search.
            JSONObject routes = GameDataManager.start_up_json["route"]["routes"];
            foreach (JSONObject json_route in routes.list)
            {
                JSONObject chapters = json_route["chapter"];
                foreach (JSONObject json_chapter in chapters.list)
                {
                    JSONObject scenarios = json_chapter["scenarios"];
                    string scenarioStr = scenarios.str;
                    int lastIndex = scenarioStr.LastIndexOf(',');

                    // The chapter name is the last entry of "scenarios": "[1,2]" gives "2" and
                    // "[1]" gives "1".
                    string chapter_name = scenarioStr.Substring(lastIndex + 1).Trim('[', ']');

                    // Logs each parsed entry, so one line appears per chapter examined.
                    Debug.Log("scenariosの数 : " + chapter_name);
                    if (chapter_name == check)
                    {
                        // The path is built from the route's script archive name with ".zip"
                        // removed.
                        path = Application.persistentDataPath + "/" + GameDataManager.RouteList[m_pGameData.route_id]["script"].str.Replace(".zip", string.Empty);

                        Debug.Log("HomePage.csの保存先パスかな？\n" + path);
                        if (System.IO.Directory.Exists(Application.persistentDataPath + "/character_route/"))
                        {
                            Debug.Log(Application.persistentDataPath + "/routeフォルダ階層を消す");
                            // The character_route folder is deleted recursively before returning
                            // true, so the caller's reload fetches it again.
                            System.IO.Directory.Delete(Application.persistentDataPath + "/character_route/", true);
                        }
                        return true;
                    }
                }
            }
        }
        // false means either the chapter file already exists or no chapter entry matched.
        return false;
    }

    // データロード完了（ダウンロードしてホームページに戻ったときにも使われる）
    private void OnAdditionalResourceLoadEnd()
    {
        // The handler unsubscribes itself first, so a later LoadEnd does not call it again after
        // this page is gone.
        AdditionalResourceLoader.Instance.LoadEnd -= OnAdditionalResourceLoadEnd;
        // Loading Adventure replaces the current scene, which ends the home page.
        SceneManager.LoadScene("Adventure");
    }

    private void TimeCheck()
    {
        // Called once from Start; DayRecoveryCheck works out the date difference and applies any
        // stamina recovery to GameData.
        Debug.Log("HomePageCtr.csの体力回復確認");

        //日付の計算を行い体力の判定を行う処理
        m_pGameData.DayRecoveryCheck();
    }

    public static class TimeUtil
    {
        /// <summary>
        /// The epoch is built without a DateTimeKind, and DateTime subtraction compares ticks only,
        /// so the caller's value is measured from 1970-01-01 00:00:00 on the same clock.
        /// </summary>
        private static DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        /// <summary>Get the Unix epoch.</summary>
        /// <param name="dateTime">DateTime.</param>
        /// <returns>Unix epoch.</returns>
        public static long GetUnixTime(DateTime dateTime)
        {
            // ※Unixエポック : 1970年1月1日0:00:00
            return (long)(dateTime - UnixEpoch).TotalSeconds;
        }

        /// <summary>Get the Datetime in the Unix.</summary>
        /// <param name="unixTime">Unix epoch.</param>
        /// <returns>DateTime.</returns>
        public static DateTime GetDateTime(long unixTime)
        {
            // AddSeconds takes whole seconds here, so a value from GetUnixTime converts back to
            // the same second.
            return UnixEpoch.AddSeconds(unixTime);
        }
    }

    /// <summary>スタミナのテキストがあるBG_フレームにあるボタンに触れたときの動作.</summary>
    public void StaminaAround()
    {
        // Tapping the stamina frame opens the portrait shop popup.
        PopupController.CallPopup(PopupController.ePopup.ShopPopup_Portrait, null, null);
    }

    /// <summary>ルートを変更するボタンに触れたとき.</summary>
    public void ChooseRouteBtn()
    {
        //ルートを選ぶ画面へ遷移
        PopupController.CallPopup(PopupController.ePopup.RouteChoicePopup, null, null);
    }

    /// <summary>オプションボタンを触れたとき.</summary>
    public void OptionBtn()
    {
        // The option button opens the main menu popup; this class passes no arguments to any popup
        // it opens.
        PopupController.CallPopup(PopupController.ePopup.MainMenuPopup, null, null);
    }

    /// <summary>お知らせボタンいに触れたとき.</summary>
    public void NewsBtn()
    {
        PopupController.CallPopup(PopupController.ePopup.NewsPopup_Portrait, null, null);
    }

    /// <summary>アルバンボタンに触れたとき.</summary>
    public void AlbunBtn()
    {
        PopupController.CallPopup(PopupController.ePopup.CollectionPopup, null, null);
    }

    /// <summary>FBログインボタンに触れたとき.</summary>
    public void FaceBookBtn()
	{        
        // These three read permissions are requested at login; the granted set is sent to the
        // server later as a comma-separated string.
        List<string> permission = new List<string>();
        permission.Add("email");
        permission.Add("public_profile");
        permission.Add("user_friends");

        // The SDK calls AuthCallBack when the login dialog closes, whether login succeeded or was
        // cancelled.
        FB.LogInWithReadPermissions(permission, AuthCallBack);
    }

    /// <summary>ログイン時のコールバック.</summary>
    void AuthCallBack(ILoginResult result)
    {
        // Success is judged by the SDK's IsLoggedIn state after the dialog, not by fields of the
        // result object.
        if (FB.IsLoggedIn)
        {
            var token = AccessToken.CurrentAccessToken;
            // Token expiry and refresh times are sent as local-format strings, and the granted
            // permissions as a comma-separated list.
            FacebookLoginPush(token.TokenString, token.UserId, token.ExpirationTime.ToString(), token.LastRefresh.ToString(), string.Join(",", AccessToken.CurrentAccessToken.Permissions));
        }
        else
        {
            // ログインキャンセル時の処理
            Debug.Log("ログインキャンセル");
        }
    }

    /// <summary>Banner.</summary>
    public void Banner()
	{
        // Opens a store page in the device's browser or store app.
        UnityEngine.Application.OpenURL("https://play.google.com/store/apps/details?id=jp.oblarex.c01a003");
	}

    /// <summary>プレゼントボックスのボタンに触れたとき.</summary>
    public void PresentBoxBtn()
    {
        // Opens the present box popup; the badge count is refreshed only by PresentCountCheck.
        PopupController.CallPopup(PopupController.ePopup.PresentPopup, null, null);
    }

    /// <summary>FBの初期化.</summary>
    private void FBInitialize()
    {
        //初期状態
        if (!FB.IsInitialized)
        {
            //FacebookSDK初期化
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            //FacebookSDKの起動処理
            FB.ActivateApp();
        }
    }

    /// <summary>コールバック.</summary>
    private void InitCallback()
    {
        // Init reports back here; ActivateApp runs only if initialization succeeded, and a failure
        // is just logged.
        if (FB.IsInitialized)
        {
            //FacebookSDKの起動処理
            FB.ActivateApp();
        }
        else
        {
            //FacebookSDKの初期化に失敗
            UnityEngine.Debug.Log("Facebook SDKの初期化に失敗しました");
        }
    }

    /// <summary>Facebookの画面表示切替時.</summary>
    /// <param name="isGameShown">If set to <c>true</c>.</param>
    private void OnHideUnity(bool isGameShown)
    {
        // The SDK calls this when its own UI covers or uncovers the game; timeScale 0 freezes
        // time-based game logic until the game is visible again.
        if (!isGameShown)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    /// <summary>FBログインPush.</summary>
    /// <param name="FB_token">FBトークン.</param>
    /// <param name="FB_id">FBID.</param>
    private void FacebookLoginPush(string FB_token, string FB_id, string FB_ExTime, string FB_LastRefresh, string FB_permissions)
    {
        // The login request pairs the Facebook token, user id, expiry, refresh time and
        // permissions with this device's uid and the common fields.
        GameObject gameObject = new GameObject("FB_LOGIN");
        ServerRequest srequest = gameObject.AddComponent<ServerRequest>();
        srequest.ApiCallback += OnCallbackFacebookAPI;

        WWWForm param = new WWWForm();
        param.AddField("access_token", FB_token);
        param.AddField("user_id", FB_id);
        param.AddField("expiration_time", FB_ExTime);
        param.AddField("last_refresh", FB_LastRefresh);
        param.AddField("permissions", FB_permissions);
        param.AddField("uid", GameDataManager.GameDatas.user_id);
        param.AddField("language", GameDataManager.GameDatas.select_lang);
        param.AddField("os", SystemInfo.operatingSystem);
        param.AddField("app_id", GameDataManager.GameDatas.app_number);
        param.AddField("version", Application.version);

        // The server's reply arrives through OnCallbackFacebookAPI.
        srequest.SetParam(ServerRequest.eApi.users_login_facebook, param);
    }

    private void OnCallbackFacebookAPI(ServerRequest.eApi apiType, JSONObject json)
    {
        // A null reply does nothing, so a failed request leaves no popup.
        if (json != null)
        {
            // If the uid returned for the Facebook account equals the local start-up uid, the
            // account was already this user's, so only a success message is shown.
            if (GameDataManager.start_up_json["user"]["uid"].str == json["user"]["uid"].str)
            {
                //ログインしましたメッセージ出す
                Hashtable args = new Hashtable();
                string label = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["label_account_login"].str;
                // The localized label is unescaped because the JSON text holds escape sequences,
                // for example for Japanese characters.
                label = Regex.Unescape(label);
                args.Add("message_text", label);
                PopupController.CallPopup(PopupController.ePopup.MessagePopup, args);
            }
            else
            {
                //新規判定の為、アカウントの引き継ぎをするか確認
                PopupController.CallPopup(PopupController.ePopup.UserDataMergePopup, null);
            }
        }
    }

    /// <summary>FB経由のデータを引き継ぎ.</summary>
    private void UserDataMergePush()
    {
        GameObject gameObject = new GameObject("USER_DATA_MERGE");
        ServerRequest srequest = gameObject.AddComponent<ServerRequest>();
        srequest.ApiCallback += OnCallbackUserDataMergeAPI;

        WWWForm param = new WWWForm();
        param.AddField("uid", GameDataManager.GameDatas.user_id);
        param.AddField("language", GameDataManager.GameDatas.select_lang);
        param.AddField("os", SystemInfo.operatingSystem);
        param.AddField("app_id", GameDataManager.GameDatas.app_number);
        param.AddField("version", Application.version);

        srequest.SetParam(ServerRequest.eApi.users_merge_account, param);
    }

    private void OnCallbackUserDataMergeAPI(ServerRequest.eApi apiType, JSONObject json)
    {
        if (json != null)
        {
            //セーブデータの受け渡し
            StartUpJsonUpdate();
        }
    }

    /// <summary>スタートAPIを叩いて、ロードデータを更新する.</summary>
    private void StartUpJsonUpdate()
    {
        // Requests the start_up API again with the common fields, so the stored start-up JSON can
        // be refreshed after an account change.
        GameObject gameObject = new GameObject("USER_DATA_UPDATE");
        ServerRequest srequest = gameObject.AddComponent<ServerRequest>();
        srequest.ApiCallback += OnCallbackStartUpJsonAPI;

        WWWForm param = new WWWForm();
        param.AddField("uid", GameDataManager.GameDatas.user_id);
        param.AddField("language", GameDataManager.GameDatas.select_lang);
        param.AddField("os", SystemInfo.operatingSystem);
        param.AddField("app_id", GameDataManager.GameDatas.app_number);
        param.AddField("version", Application.version);

        srequest.SetParam(ServerRequest.eApi.start_up, param);
    }

    /// <summary>スタートアップJSONの更新コールバック.</summary>
    private void OnCallbackStartUpJsonAPI(ServerRequest.eApi apiType, JSONObject json)
    {
        if (json != null)
        {
            // The new start-up JSON replaces the stored one and is saved; a null reply leaves the
            // existing data as it was.
            GameDataManager.SetStartUpJson(json, false);
            GameDataManager.SaveData();
        }
        
    }
}
