/*
 * Shows a collection popup with two tab grids for the current route: album images and extra
 * scenarios. Awake checks the start-up JSON's album and extra-album entries for image files
 * missing from the persistent data folder and downloads each missing one. When every download has
 * reported back, or none was needed, it asks the server for the albums list. The reply is stored
 * and LoadFlg is set, so the next Update builds both grids, marks unlocked entries and opens the
 * image tab. Reading an extra scenario loads route resources, then saves the choice into GameData
 * and loads the Adventure scene.
 */
using UnityEngine; 
using System;
using System.IO;
using System.Text.RegularExpressions;

using UnityEngine.SceneManagement;
using Alleren.Lib;

public class CollectionPopup : LorvitiaBasePopup 
{
    public UIScrollView ScrollView;

    public GameObject ImgContentTempObj;
    public GameObject ExContentTempObj;

    public Transform ImgGridTrans;
    public Transform ExGridTrans;

    public GameObject ImgBtnObj;
    public GameObject ExBtnObj;

    public Texture2D ImageCategoryOffTex; 
    public Texture2D ImageCategoryOnTex; 

    public Texture2D ExCategoryOffTex; 
    public Texture2D ExCategoryOnTex; 

    public UILabel ImgCategoryLbl;
    public UILabel ExCategoryLbl;

    public GameObject ScaleUpObj;
    public GameObject CancelBtnObj;

    public GameObject AlbumDiscrObj;
    public GameObject ExScenarioDiscrObj;

    public UITexture GurdCharaTex;

    public UILabel RouteNameLbl;

    public GameObject Container;
    public GameObject LoadingObj;

    /// <summary>
    /// Indexed 0, 1 and 2 by Update for route ids "2", "3" and "4", so it needs at least three
    /// entries.
    /// </summary>
    public Texture2D[] GuidChara;

    /// <summary>
    /// Only index 1 is used, on the read button of an unlocked extra scenario, so the array needs
    /// at least two entries.
    /// </summary>
    public Texture2D[] ReadBtnTex;

    /// <summary>
    /// Placeholder shown for an album whose mosaic file is not stored locally, and on the mosaic
    /// layer of every extra-scenario tile.
    /// </summary>
    public Texture2D ExMozaTex;
    /// <summary>
    /// Image shown on an extra-scenario tile whose album image file is not stored locally.
    /// </summary>
    public Texture2D TestStile;

    /// <summary>
    /// Server reply of the albums_list request, set in OnCallbackApiChange. AlbumCreate,
    /// ExScenarioCreate and OnClickReadBtn read it, so it must be set before any of them runs.
    /// </summary>
    JSONObject CollectionJson;

    // コレクションのカテゴリフラグ
    bool m_Category_flg = false;
    // 全画面フラグ
    bool m_AllScreenFlg = false;

    GameData m_GameData;

    /// <summary>
    /// Number of album entries for the current route, which sizes JsonAlbumMosaicPath and bounds
    /// the tile loop.
    /// </summary>
    int ImgCount;
    int ExCount;
    
    /// <summary>
    /// Set by the server callback and cleared by the first Update that sees it, so the grids are
    /// built once per reply.
    /// </summary>
    bool LoadFlg;

    /// <summary>
    /// Album folder with a trailing slash, set in Update before AlbumCreate and ExScenarioCreate
    /// use it.
    /// </summary>
    string m_sLocalPath;
    string m_sFilePath;

    string[] JsonAlbumMosaicPath;

    /// <summary>
    /// Chapter of the extra scenario last chosen. It stays 0 when no match is found and is written
    /// to chapter_index when the load ends.
    /// </summary>
    int GoChapter;

    /// <summary>
    /// Tile pressed for reading. Its name is the extra scenario id set in ExScenarioCreate.
    /// </summary>
    GameObject ReadExObj;
	
	// アップデート制御用ポップアップ
	BootPopup m_pBootPopup;
    /// <summary>
    /// DLAlbumCnt and DLMozaCnt count started downloads and the DLFin counters count finished ones.
    /// The list request is sent once both pairs are equal.
    /// </summary>
    int DLAlbumCnt;
    int DLMozaCnt;
    int DLFinAlbumCnt;
    int DLFinMozaCnt;
    bool DL_Flg;

    /// 画像のバイト配列を取得
    private byte[] LoadBytes(string path)
    {
        // Reads the whole file into memory. The stream length is cast to int, so files of 2 GB or
        // more do not fit.
        FileStream fileStream = new FileStream(path, FileMode.Open);
        BinaryReader binaryReader = new BinaryReader(fileStream);
        byte[] data = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
        binaryReader.Close();
        return data;

    }
    protected override void Awake() {
        base.Awake();

        DL_Flg = false;
        ScaleUpObj.SetActive(false);
        // The content stays hidden and the loading object stays visible until the server reply
        // arrives in OnCallbackApiChange.
        Container.SetActive(false);
        LoadingObj.SetActive(true);

		// Kept for OnClickReadBtn, which shows its download guide while route resources load.
		m_pBootPopup = GameManager.Instance.BootPopupCom;

        // Starts the chain that leads to StartUpJson, either at once or from the last download
        // callback.
        AlbumResourceDownLoadCheck();
    }
    protected override void Update()
    {
        base.Update();
        // Runs only on the first frame after a server reply, so the grids are not rebuilt every
        // frame.
        if(LoadFlg)
        {
            LoadFlg = false;
            m_GameData = GameDataManager.GameDatas;

            m_sLocalPath = Application.persistentDataPath + "/resource/texture/album/";
            // Picks the guide texture and the route name for routes "2" to "4" from the selected
            // language's labels. Regex.Unescape turns escape sequences such as \n into real
            // characters. Any other route clears the texture and keeps the label's current text.
            switch (m_GameData.route_id)
            {
                case "2":
                    GurdCharaTex.mainTexture = GuidChara[0];
                    string idx0 = GameDataManager.start_up_json["app"]["lang"][m_GameData.select_lang]["label_choice_route_name1"].str;
                    idx0 = Regex.Unescape(idx0);
                    RouteNameLbl.text = idx0;
                    break;
                case "3":
                    string idx1 = GameDataManager.start_up_json["app"]["lang"][m_GameData.select_lang]["label_choice_route_name2"].str;
                    idx1 = Regex.Unescape(idx1);
                    RouteNameLbl.text = idx1;
                    GurdCharaTex.mainTexture = GuidChara[1];
                    break;
                case "4":
                    string idx2 = GameDataManager.start_up_json["app"]["lang"][m_GameData.select_lang]["label_choice_route_name3"].str;
                    idx2 = Regex.Unescape(idx2);
                    RouteNameLbl.text = idx2;
                    GurdCharaTex.mainTexture = GuidChara[2];
                    break;
                default:
                    GurdCharaTex.mainTexture = null;
                    break;
            }
            // m_sLocalPath must be set first. The image tab opens last because m_Category_flg
            // starts false, so OnClickImageCategoryBtn takes its switching branch.
            AlbumCreate();
            ExScenarioCreate();
            OnClickImageCategoryBtn();
        }
    }
    void AlbumResourceDownLoadCheck()
    {
        Debug.Log("リソース確認だ");

        // No trailing slash here: the file names cut below keep their leading '/', so "a/b/c.jpg"
        // gives "/c.jpg" and the path ends in ".../album/c.jpg".
        string FilePath = Application.persistentDataPath + "/resource/texture/album";

        // albumとextra_albumのタグ取得
        JSONObject albumTagArr = GameDataManager.start_up_json["app"]["albums"];
        JSONObject exAlbumTagArr = GameDataManager.start_up_json["app"]["extra_albums"];
        int albumCnt = albumTagArr.Count;
        int extraAlbumCnt = exAlbumTagArr.Count;

        // Each album tag holds a list of entries, and each entry has a resource URL and a mosaic
        // URL.
        foreach (var albumTag in albumTagArr.list)
        {
            foreach (var mosaicTag in albumTag.list)
            {
                string resPath = mosaicTag["resource"].str;
                string mozaPath = mosaicTag["mosaic"].str;
                int resLastIdx = resPath.LastIndexOf('/');
                int mozaLastIdx = mozaPath.LastIndexOf('/');
                // Keeps the text from the last '/' onward. A URL with no '/' gives an index of -1,
                // and Substring then throws.
                resPath = resPath.Substring(resLastIdx);
                mozaPath = mozaPath.Substring(mozaLastIdx);

                // Each missing file gets its own loader GameObject. The counter goes up before
                // DownLoad, so a completion is always counted against a target that already
                // includes it.
                if(!File.Exists(FilePath + resPath))
                {
                    DL_Flg = true;
                    DLAlbumCnt++;
                    GameObject obj = new GameObject("AlbumImageLoader");
                    ResourceLoader loader = obj.AddComponent<ResourceLoader>();
                    loader.TextureLoadEnd += OnAlbumImageLoadEnd;
                    loader.DownLoad(ResourceLoader.eResourceType.texture, mosaicTag["resource"].str);
                }
                if (!File.Exists(FilePath + mozaPath))
                {
                    DL_Flg = true;
                    DLMozaCnt++;
                    GameObject obj = new GameObject("AlbumImageLoader");
                    ResourceLoader loader = obj.AddComponent<ResourceLoader>();
                    loader.TextureLoadEnd += OnMozaImageLoadEnd;
                    loader.DownLoad(ResourceLoader.eResourceType.texture, mosaicTag["mosaic"].str);

                }
            }
        }
        // The counters go on across the regular and extra album passes, so the callbacks wait
        // for the downloads of both.
        foreach (var albumTag in exAlbumTagArr.list)
        {
            foreach (var mosaicTag in albumTag.list)
            {
                string resPath = mosaicTag["resource"].str;
                string mozaPath = mosaicTag["mosaic"].str;
                int resLastIdx = resPath.LastIndexOf('/');
                int mozaLastIdx = mozaPath.LastIndexOf('/');
                resPath = resPath.Substring(resLastIdx);
                mozaPath = mozaPath.Substring(mozaLastIdx);

                if (!File.Exists(FilePath + resPath))
                {
                    DL_Flg = true;
                    DLAlbumCnt++;
                    GameObject obj = new GameObject("AlbumImageLoader");
                    ResourceLoader loader = obj.AddComponent<ResourceLoader>();
                    loader.TextureLoadEnd += OnAlbumImageLoadEnd;
                    loader.DownLoad(ResourceLoader.eResourceType.texture, mosaicTag["resource"].str);
                }
                if (!File.Exists(FilePath + mozaPath))
                {
                    DL_Flg = true;
                    DLMozaCnt++;
                    GameObject obj = new GameObject("AlbumImageLoader");
                    ResourceLoader loader = obj.AddComponent<ResourceLoader>();
                    loader.TextureLoadEnd += OnMozaImageLoadEnd;
                    loader.DownLoad(ResourceLoader.eResourceType.texture, mosaicTag["mosaic"].str);

                }
            }
        }
        // With nothing to download, the list is requested at once. Otherwise the completion
        // handler that finds both counters at their targets requests it.
        if (!DL_Flg)
        {
            Debug.Log("追加DLなし");
            StartUpJson();
        }
    }
    /// <summary>
    /// The texture passed in is not used; only the completion is counted. With 2 resource downloads
    /// and 1 mosaic download, the third callback of either kind finds both pairs equal and sends
    /// the request.
    /// </summary>
    void OnAlbumImageLoadEnd(int seqIndex, Texture2D tex)
    {
        DLFinAlbumCnt++;
        if(DLAlbumCnt == DLFinAlbumCnt && DLMozaCnt == DLFinMozaCnt)
        {
            StartUpJson();
        }
    }

    /// <summary>
    /// Same completion check as OnAlbumImageLoadEnd, counted on the mosaic side.
    /// </summary>
    void OnMozaImageLoadEnd(int seqIndex, Texture2D Tex)
    {
        DLFinMozaCnt++;
        if (DLMozaCnt == DLFinMozaCnt && DLAlbumCnt == DLFinAlbumCnt)
        {
            StartUpJson();
        }
    }

    // 閉じるボタン
    public void OnClickCloseBtn() {
        m_pSoundMng.PlaySe(SoundManager.eSe.Cancel);
        Close();
    }

    // バナーボタン
    public void OnClickImageCategoryBtn() {

        // m_Category_flg true means the image tab is showing, so a repeated click changes nothing.
        if (!m_Category_flg)
        {
            ImgBtnObj.transform.Find("Texture").GetComponent<UITexture>().mainTexture = ImageCategoryOnTex;
            ExBtnObj.transform.Find("Texture").GetComponent<UITexture>().mainTexture = ExCategoryOffTex;

            // The active tab label gets a highlight colour and the other label goes back to white.
            ImgCategoryLbl.color = new Color(1, 145 / 255f, 1);
            ExCategoryLbl.color = new Color(1, 1, 1);

            ExGridTrans.gameObject.SetActive(false);
            ImgGridTrans.gameObject.SetActive(true);

            AlbumDiscrObj.SetActive(true);
            ExScenarioDiscrObj.SetActive(false);

            // The visible grid has just changed, so the scroll position is reset to the start of
            // the new content.
            ScrollView.ResetPosition();

            m_Category_flg = true;
        }
    }

    // 番外編バナーボタン
    public void OnClickExCategoryBtn() {

        // Acts only while the image tab is showing, which mirrors the guard in
        // OnClickImageCategoryBtn.
        if (m_Category_flg)
        {

            ImgBtnObj.transform.Find("Texture").GetComponent<UITexture>().mainTexture = ImageCategoryOffTex;
            ExBtnObj.transform.Find("Texture").GetComponent<UITexture>().mainTexture = ExCategoryOnTex;

            ImgCategoryLbl.color = new Color(1, 1, 1);
            ExCategoryLbl.color = new Color(200 / 255f, 70 / 255f, 1);

            ExGridTrans.gameObject.SetActive(true);
            ImgGridTrans.gameObject.SetActive(false);

            AlbumDiscrObj.SetActive(false);
            ExScenarioDiscrObj.SetActive(true);

            ScrollView.ResetPosition();

            m_Category_flg = false;

        }
    }

    // よむボタン
    public void OnClickReadBtn(GameObject Obj) {
        // Hides the grids while the scenario resources load. The return on BootProcess below
        // leaves them hidden.
        Container.SetActive(false);

        GoChapter = 0;
        ReadExObj = Obj;

        // Route ids are numbers in the JSON and compared as text, so 2 becomes "2". If several
        // extra scenarios match the tile name, the last one wins.
        JSONObject RouteJson = CollectionJson["route"]["routes"];
        foreach (var Route in RouteJson.list)
        {
            if(m_GameData.route_id == Route["id"].n.ToString())
            {
                JSONObject ChapterJson = Route["chapter"];
                foreach (var Chapter in ChapterJson.list)
                {
                    JSONObject EX_ScenariosJson = Chapter["extra_scenarios"];
                    if(! EX_ScenariosJson.IsNull)
                    {
                        foreach (var ExScenario in EX_ScenariosJson.list)
                        {
                            if(Obj.name == ExScenario["id"].str)
                            {
                                GoChapter = (int)ExScenario["chapter"].n;
                            }
                        }
                    }
                }
            }
        }
        
        // 日本語の時だけ違う
        if(GameDataManager.GameDatas.route_id == "4")
        {
            // 製品版だとJap違っーぞ
            if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER)
            {
                GameDataManager.GameDatas.route_id = "7";
            }
            else if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.RELEASE_SERVER)
            {
                GameDataManager.GameDatas.route_id = "8";
            }
        }

        // Built from the current GameDatas values. scenario_id and chapter_index still hold the
        // previous selection, because they are only replaced in OnAdditionalResourceLoadEnd.
        string ScenarioPath = Application.persistentDataPath + "/routes/" + GameDataManager.GameDatas.route_id + "/chapters/" + GameDataManager.GameDatas.chapter_index + "/" + GameDataManager.GameDatas.select_lang + "/scenario_" + GameDataManager.GameDatas.scenario_id;
        Debug.Log(ScenarioPath); 
        Debug.Log(!File.Exists(ScenarioPath));
        // When that scenario file is missing, both route folders are deleted with everything in
        // them before ScenarioLoad runs.
        if (!File.Exists(ScenarioPath))
        {
            if (Directory.Exists(Application.persistentDataPath + "/route/"))
            {
                Directory.Delete(Application.persistentDataPath + "/route/", true);
            }
            if (Directory.Exists(Application.persistentDataPath + "/routes/"))
            {
                Directory.Delete(Application.persistentDataPath + "/routes/", true);
            }

            AdditionalResourceLoader.Instance.ScenarioLoad();
        }

        if(GameManager.BootProcess)
        {
            return;
        }

        // When the chapter check passes, the LoadEnd handler is subscribed again only after this
        // subscription is taken off, and the load of the route already loading is ignored.
        AdditionalResourceLoader.Instance.LoadEnd += OnAdditionalResourceLoadEnd;
        // Starts loading the route's resources and shows the download guide.
        // OnAdditionalResourceLoadEnd runs when loading ends.
        AdditionalResourceLoader.Instance.Load(m_GameData.route_id, false);
        m_pBootPopup.Initialize(BootPopup.GuideType.Download);
        // チャプター読み込み完了
        if (checkChapterDownload())
        {
            AdditionalResourceLoader.Instance.LoadEnd -= OnAdditionalResourceLoadEnd;
            AdditionalResourceLoader.Instance.LoadEnd += OnAdditionalResourceLoadEnd;
            AdditionalResourceLoader.Instance.Load(m_GameData.route_id, false);
            m_pBootPopup.Initialize(BootPopup.GuideType.Download);
        }

    }

    //チャプターダウンロードをしているかどうか
    bool checkChapterDownload()
    {
        // chapVal is the current chapter index as text, replaced by "-1" on route "1", and is
        // compared against the last scenario entry of each chapter.
        string path = m_GameData.GetChapterPath();
        string chapVal = m_GameData.chapter_index.ToString();
        if (m_GameData.route_id == "1")
        {
            chapVal = "-1";
        } 
        // The scan runs only when the chapter file is missing, and it covers the chapters of every
        // route in the start-up JSON, not only the current route.
        if( ! File.Exists(path))
        {

            JSONObject Routes = GameDataManager.start_up_json["route"]["routes"];
            for (int i = 0; i < Routes.Count; i++)
            {
                JSONObject Chapter = Routes[i]["chapter"];
                for (int j = 0; j < Chapter.Count; j++)
                {
                    // The scenarios field is read as a string here, not as a JSON array.
                    JSONObject scenariosTag = Chapter[j]["scenarios"];
                    string scenarioStr = scenariosTag.str;


                    int lastIdx = scenarioStr.LastIndexOf(',');
                    // The last entry of "scenarios": "[1,2]" gives "2" and "[1]" gives "1".
                    string chapterCount = scenarioStr.Substring(lastIdx + 1).Trim('[', ']');

                    Debug.Log("scenariosの数 : " + chapterCount);
                    if (chapterCount == chapVal)
                    {
                        // 番外編があったら変更
                        if (m_GameData.route_id == "4")
                        {
                            // 製品版だとJap違っーぞ
                            if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER)
                            {
                                GameDataManager.GameDatas.route_id = "7";
                            }
                            else if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.RELEASE_SERVER)
                            {
                                GameDataManager.GameDatas.route_id = "8";
                            }
                        }
                        // The script entry with ".zip" removed is only logged. What matters is the
                        // folder deletion and the true result that follow.
                        path = Application.persistentDataPath + "/" + GameDataManager.RouteList[m_GameData.route_id]["script"].str.Replace(".zip", string.Empty);
                        Debug.Log("HomePage.csの保存先パスかな？\n" + path);
                        if (Directory.Exists(Application.persistentDataPath + "/character_route/"))
                        {
                            Debug.Log(Application.persistentDataPath + "/routeフォルダ階層を消す");
                            Directory.Delete(Application.persistentDataPath + "/character_route/", true);
                        }                         
                       return true;
                    }
                }
            }
        }
        // Reached when the chapter file exists or when no chapter's last scenario entry equals
        // chapVal.
        return false;
    }
    private void OnAdditionalResourceLoadEnd()
    {
        // タップスタミナが0のままなら10入れとこう
        if (m_GameData.tap_stamina == 0)
        {
            // A stamina of 0 is raised to 10 before the adventure starts. Any other value is kept.
            m_GameData.tap_stamina = 10;
        }

        // シナリオ回収のパスを特定
        if (m_GameData.extra_scenario_go)
        {
            m_GameData.extra_scenario_continue = true;
        }

        // 番外編シナリオボタンを押されたか判別させるフラグ
        m_GameData.extra_collection_start = true;

        // タイトル画面遷移 -> タップ開始でホーム行く判別に使用
        m_GameData.extra_scenario_on = true;
        m_GameData.ExScenarioBuySave();

        // 番外編IDを代入
        string ExID = "extra_scenario_" + ReadExObj.name;
        // The tile name is the extra scenario id, so a tile named "12" gives scenario_id "12" and
        // the path "extra_scenario_12".
        m_GameData.scenario_id = ReadExObj.name;

        m_GameData.extra_scenario_path = ExID;

        // Resets the action index so the scenario starts from its first action in the chosen
        // chapter.
        m_GameData.action_index = 0;

        m_GameData.chapter_index = GoChapter;

        // Saved before the scene switch, so the Adventure scene reads the new selection.
        GameDataManager.SaveData();

        // 読み込み終わったイベントを削除
        AdditionalResourceLoader.Instance.LoadEnd -= OnAdditionalResourceLoadEnd;

        SceneManager.LoadScene("Adventure");
    }

    // 拡大ボタン
    public void OnClickScaleUpBtn(UITexture Tex) {
        // The enlarged view shows the same texture as the pressed tile.
        ScaleUpObj.SetActive(true);

        ScaleUpObj.transform.Find("Texture").GetComponent<UITexture>().mainTexture = Tex.mainTexture;
    }

    // ×ボタン
    public void OnClickAllTexture() {

        // Toggles the cancel button. m_AllScreenFlg true means the button is hidden.
        if (!m_AllScreenFlg)
        {
            CancelBtnObj.SetActive(false);
            m_AllScreenFlg = true; 
        }
        else
        {
            CancelBtnObj.SetActive(true);
            m_AllScreenFlg = false;
        }
    }

    //戻るボタン
    public void OnCLickCancelBtn() {
        ScaleUpObj.SetActive(false);
    }

    void StartUpJson()
    {
        // Each request uses its own GameObject carrying a ServerRequest, and the reply goes to
        // OnCallbackApiChange.
        GameObject obj = new GameObject("COLLECTIONS_LIST");
        ServerRequest api = obj.AddComponent<ServerRequest>();
        api.ApiCallback += OnCallbackApiChange;

        WWWForm form = new WWWForm();
        form.AddField("uid", GameDataManager.GameDatas.user_id);
        form.AddField("language", GameDataManager.GameDatas.select_lang);
        form.AddField("os", SystemInfo.operatingSystem);
        form.AddField("app_id", GameDataManager.GameDatas.app_number);
        form.AddField("version", Application.version);

        api.SetParam(ServerRequest.eApi.albums_list, form);
    }
    void OnCallbackApiChange(ServerRequest.eApi apiType, JSONObject json)
    {
        // A null reply closes the popup without showing the grids.
        if(json == null)
        {
            Close();
        }
        else
        {
            CollectionJson = json;
            Debug.Log(CollectionJson);
            LoadingObj.SetActive(false);
            Container.SetActive(true);
            // Building the grids waits for the next Update.
            LoadFlg = true;
        }

    }
    void AlbumCreate()
    {
        // When albums has no key for the current route, the image grid stays empty and only the
        // template is destroyed.
        if(CollectionJson["app"]["albums"].HasField(m_GameData.route_id))
        {
            JSONObject routeTag = CollectionJson["app"]["albums"][m_GameData.route_id];

            ImgCount = routeTag.Count;
            JsonAlbumMosaicPath = new string[ImgCount];

            Debug.Log("アルバム制作数 :" + ImgCount);

            int j = 0;
            foreach (var album in routeTag.list)
            {
                JsonAlbumMosaicPath[j] = album["mosaic"].str;
                j++;
            }

            // 追加図鑑タグ
            JSONObject PlusAlbum = CollectionJson["user"]["album"];

            string LocalPath = string.Empty;

            for (int i = 0; i < ImgCount; i++)
            {
                if (ImgContentTempObj != null)
                {
                    // SetParent with false keeps the template's local layout inside the grid.
                    GameObject CollectObj = Instantiate(ImgContentTempObj);
                    CollectObj.transform.SetParent(ImgGridTrans, false);

                    /////////////////////////
                    // モザイクの表示
                    /////////////////////////

                    string MosaicPath = JsonAlbumMosaicPath[i];
                    int LastIdx = MosaicPath.LastIndexOf('/');
                    string ImgName = MosaicPath.Substring(LastIdx);

                    
                    LocalPath = m_sLocalPath + ImgName;

                    // A locally stored mosaic is shown with the frame button turned off. Otherwise
                    // the ExMozaTex placeholder is shown.
                    if (File.Exists(LocalPath))
                    {

                        Texture2D Texture = new Texture2D(0, 0);
                        Texture.LoadImage(LoadBytes(LocalPath));
                        CollectObj.transform.Find("Moza").GetComponent<UITexture>().mainTexture = Texture;
                        CollectObj.transform.Find("FrameTex").GetComponent<UIButton>().enabled = false;
                    }
                    else
                    {
                        CollectObj.transform.Find("Moza").GetComponent<UITexture>().mainTexture = ExMozaTex;
                    }
                    
                    ImgGridTrans.GetComponent<UIGrid>().Reposition();

                    // The tile label is the name of the route's chapter whose id equals the album
                    // entry's chapter.
                    JSONObject Routes = GameDataManager.start_up_json["route"]["routes"];
                    for (int k = 0; k < Routes.Count; k++)
                    {
                        if (Routes[k]["id"].n.ToString() == GameDataManager.GameDatas.route_id)
                        {
                            JSONObject chapterTag = Routes[k]["chapter"];
                            for (int m = 0; m < chapterTag.Count; m++)
                            {
                                if ((int)chapterTag[m]["id"].n == (int)routeTag[i]["chapter"].n)
                                {

                                    CollectObj.transform.Find("Lbl").GetComponent<UILabel>().text = chapterTag[m]["name"].str;

                                }
                            }
                        }
                    }
                    // The tile is named by album id, so the unlock pass below can find it with
                    // ImgGridTrans.Find.
                    CollectObj.name = routeTag[i]["id"].str;


                }
            }
            // The template is destroyed after cloning so it does not stay in the grid.
            Destroy(ImgContentTempObj);
            ////////////////////////////////
            // 追加した図鑑を色付きで表示
            ////////////////////////////////
            int end = PlusAlbum.Count;

            // The full image is looked up as "<id>.jpg", unlike the mosaic, which uses the URL's
            // file name. Only an unlocked tile whose file exists gets its image shown, its mosaic
            // hidden and its frame button turned back on.
            for (int i = 0; i < end; i++)
            {
                if (ImgGridTrans.Find(PlusAlbum[i].str) != null)
                {
                    GameObject PlusObj = ImgGridTrans.Find(PlusAlbum[i].str).gameObject;

                    string Path = m_sLocalPath + PlusObj.name + ".jpg";
                    
                    if (File.Exists(Path))
                    {
                        Texture2D Texture = new Texture2D(0, 0);
                        Texture.LoadImage(LoadBytes(Path));
                        PlusObj.transform.Find("Img").GetComponent<UITexture>().mainTexture = Texture;
                        PlusObj.transform.Find("Moza").gameObject.SetActive(false);
                        PlusObj.transform.Find("FrameTex").GetComponent<UIButton>().enabled = true;
                    }
                }
            }
        }
        else
        {
            Destroy(ImgContentTempObj);
        }
    }
    
    void ExScenarioCreate()
    {
        // SJONのGridに表示する分だけの読み込み
        JSONObject ExAlbumTag = CollectionJson["app"]["extra_albums"];
        // The ids of the extra scenarios the user has unlocked, copied to an array for the unlock
        // pass after the grid is built.
        JSONObject PlusScenarioTag = CollectionJson["user"]["extra_scenarios"];

        // json(user_tag(ex_albumのみ))を配列に格納
        string[] ExAlbumArr = new string[PlusScenarioTag.Count];
        for (int i = 0; i < PlusScenarioTag.Count; i++)
        {
            ExAlbumArr[i] = PlusScenarioTag[i].str;
        }

        // route_idで検索
        JSONObject RouteTag = CollectionJson["route"]["routes"];
        // Builds one tile for each extra scenario in the current route's chapters. Chapters whose
        // extra_scenarios is null are skipped.
        for (int i = 0; i < RouteTag.Count; i++)
        {
            if (m_GameData.route_id == RouteTag[i]["id"].n.ToString())
            {
                JSONObject ChapterTag = RouteTag[i]["chapter"];

                for (int k = 0; k < ChapterTag.Count; k++)
                {
                    JSONObject ExScenarioTag = ChapterTag[k]["extra_scenarios"];

                    if (!ExScenarioTag.IsNull)
                    {
                        for (int j = 0; j < ExScenarioTag.Count; j++)
                        {
                            if (ExContentTempObj != null)
                            {
                                string ScenarioName = ExScenarioTag[j]["id"].str;

                                GameObject CollectObj = Instantiate(ExContentTempObj);
                                CollectObj.transform.SetParent(ExGridTrans, false);

                                ExGridTrans.GetComponent<UIGrid>().Reposition();
								Debug.Log(ExScenarioTag[j]["albums"][0]);
                                // A scenario with no first album gets a disabled frame. Otherwise
                                // the first album's local "<id>.jpg" is shown if it exists, and
                                // TestStile is shown if it does not. Both branches disable the
                                // frame and hide the labels.
                                if (ExScenarioTag[j]["albums"][0] == null)
                                {
                                    CollectObj.transform.Find("FrameTex").GetComponent<UIButton>().isEnabled = false;
                                }
                                else
                                {
                                    // 見つかった図鑑IDで検索
                                    string AlbumID = ExScenarioTag[j]["albums"][0].str;
                                    // ローカルパスを代入
                                    string LocalPath = m_sLocalPath + AlbumID + ".jpg";
                                    // 開放済みの番外編か判別
                                    if (File.Exists(LocalPath))
                                    {
                                        Debug.Log("解放パス : " + LocalPath);
                                        // 表示を開放済みにする
                                        Texture2D Texture = new Texture2D(0, 0);
                                        Texture.LoadImage(LoadBytes(LocalPath));

                                        CollectObj.transform.Find("FrameTex").GetComponent<UIButton>().isEnabled = false;
                                        CollectObj.transform.Find("Moza").GetComponent<UITexture>().mainTexture = ExMozaTex;
                                        CollectObj.transform.Find("Img").GetComponent<UITexture>().mainTexture = Texture;

                                        CollectObj.transform.Find("Img/Label").gameObject.SetActive(false);
                                        CollectObj.transform.Find("Moza/Label").gameObject.SetActive(false);

                                    }
                                    else
                                    {
                                        // 表示をモザイクにする
                                        CollectObj.transform.Find("FrameTex").GetComponent<UIButton>().isEnabled = false;
                                        CollectObj.transform.Find("Moza").GetComponent<UITexture>().mainTexture = ExMozaTex;
                                        CollectObj.transform.Find("Img").GetComponent<UITexture>().mainTexture = TestStile;

                                        CollectObj.transform.Find("Img/Label").gameObject.SetActive(false);
                                        CollectObj.transform.Find("Moza/Label").gameObject.SetActive(false);
                                    }
                                }
                                // Named by scenario id, which OnClickReadBtn compares and the
                                // unlock pass finds.
                                CollectObj.name = ScenarioName;

                                ////////////////////
                                // よむボタン追加
                                ////////////////////
                                CollectObj.transform.Find("ReadBtn").GetComponent<UIButton>().isEnabled = false;
                                
                                CollectObj.transform.Find("Lbl").GetComponent<UILabel>().text = ChapterTag[k]["name"].str;

                            }
                        }


                    }
                }
            }
        }

        Destroy(ExContentTempObj);

        // Each unlocked scenario that has a tile gets an enabled read button, the second read
        // texture and a hidden mosaic.
        for (int p = 0; p < ExAlbumArr.Length; p++)
        {
            if (ExGridTrans.Find(ExAlbumArr[p]) != null)
            {
                GameObject PlusObj = ExGridTrans.Find(ExAlbumArr[p]).gameObject;
                Debug.Log("ExOpen = " + PlusObj.name);

                

                PlusObj.transform.Find("ReadBtn").GetComponent<UIButton>().isEnabled = true;
                PlusObj.transform.Find("ReadBtn/Texture").GetComponent<UITexture>().mainTexture = ReadBtnTex[1];
                PlusObj.transform.Find("Moza").gameObject.SetActive(false);

                // 裏番編の図鑑がなければボタン押せない
                foreach (var Routes in CollectionJson["route"]["routes"].list)
                {
                    if((int)Routes["id"].n == int.Parse(GameDataManager.GameDatas.route_id))
                    {
                        
                         foreach (var Chapter in Routes["chapter"].list)
                        {
                            if (! Chapter["extra_scenarios"].IsNull)
                            {
                                foreach (var ExScenarios in Chapter["extra_scenarios"].list)
                                {
                                    if(PlusObj.name == ExScenarios["id"].str && ExScenarios["albums"].Count != 0)
                                    {
                                        PlusObj.transform.Find("FrameTex").GetComponent<UIButton>().isEnabled = true;
                                    }
                                }
                            }
                        }
                    }
                }

            }
        }
    }
}
