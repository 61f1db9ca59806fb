/*
 * Chapter selection popup. Start requests the chapter list from the server, and the callback
 * stores the response and raises LoadFlg. The next Update then builds one button per chapter of
 * the current route and locks those not yet open. A chapter click opens a confirmation. Its
 * buttons reset parts of GameData, save it, and either load the route's extra resources before
 * entering Adventure or enter Adventure directly.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.IO;

public class ChapterPopup : LorvitiaBasePopup
{

    /// <summary>
    /// Cloned once per chapter and destroyed after cloning.
    /// </summary>
    public GameObject ChapterBtnTempObj;            //Chapter表示ボタン
    public Transform GridTrans;                     //Chapterリストの親オブジェクト
    public GameObject FinalCheckObj;                //最終確認オブジェクト
    public Texture2D OpenChapter;                   //開放済みのテクスチャ
    public Texture2D NoChapter;                     //未開放のテクスチャ
    public GameObject NoBtnObj;                     //ちょっと待ってね処理
    public GameObject ClearBtnObj;                  //最初から押したときのみ出る処理
    public GameObject LoadingObj;                   //Load中処理
    public GameObject Container;                    //ローディング中にチャプター等表示させない処理
    

    BootPopup m_pBootPopup;                         //ダウンロードポップアップ
    JSONObject ChapterJson;                         //サーバー通信
    GameData m_GameData;                            //入れ物
    int m_ChapterCount;                             //チャプター数
    int m_OpenChapter;                              //開放済みのチャプター数
    int m_Count;                                    //何か入れるやつ
    int m_Name;                                     //配列に入るやつ
    string m_ObjName;                               //なまえを入れておくやつ
    /// <summary>
    /// Set by the server callback and consumed in Update, so the list is built once per response.
    /// </summary>
    bool LoadFlg;                                   //ロードを通したかどうか
    int m_NextChapter;                              //ニュゲームの場所
    string[] m_ChapterName;                         //チャプターの名前

    protected override void Start()
    {
        base.Start();
        m_pBootPopup = GameManager.Instance.BootPopupCom;
        FinalCheckObj.SetActive(false);
        StartUpJson();
    }

    protected override void Update()
    {
        base.Update();

        // Cleared first so this block runs only once per response.
        if (LoadFlg == true)
        {
            LoadFlg = false;
            m_GameData = GameDataManager.GameDatas;
            // Routes are numbered from 1 in list order and compared as text with route_id. For
            // example, the second route matches route_id "2".
            m_Count = 1;

            JSONObject Routes = ChapterJson["route"]["routes"];

            foreach (JSONObject route in Routes.list)
            {
                JSONObject chapters = route["chapter"];

                if (m_GameData.route_id == m_Count.ToString())
                {
                    m_ChapterCount = chapters.Count;
                    int index = 0;
                    // If no route matches, m_ChapterCount stays 0 and no buttons are built.
                    m_ChapterName = new string[m_ChapterCount];

                    foreach (JSONObject chapter in chapters.list)
                    {
                        m_ChapterName[index] = chapter["name"].str;
                        index++;
                    }
                }
                m_Count++;
            }

            {
                JSONObject UserRoutes = ChapterJson["user"]["route"];
                foreach (JSONObject route in UserRoutes.list)
                {
                    // The user route's numeric id is compared as text, so an id of 2 matches
                    // route_id "2".
                    if (route["id"].n.ToString() == m_GameData.route_id)
                    {
                        if (route["chapters"] != null)
                        {
                            JSONObject chapters = route["chapters"];

                            foreach (JSONObject chapter in chapters.list)
                            {
                                if ((int)chapter["line"].n != 1 || (int)chapter["is_finished"].n == 1)
                                {
                                    m_OpenChapter++;
                                }
                                if ((int)chapter["is_finished"].n == 1)
                                {
                                    // Ends as the id of the last finished chapter in list order.
                                    m_NextChapter = (int)chapter["id"].n;
                                }
                            }
                        }
                        else
                        {
                            // A user route without chapters opens only the first chapter.
                            m_OpenChapter = 1;
                        }
                    }
                }
            }

            GameObject ChapterBtn;

            for (int i = 0; i < m_ChapterCount; i++)
            {
                ChapterBtn = Instantiate(ChapterBtnTempObj);
                ChapterBtn.transform.SetParent(GridTrans, false);
                // Names Chapter1 to ChapterN are later used to find buttons by GameObject.Find and
                // to parse the chosen chapter number.
                ChapterBtn.name = "Chapter" + (i + 1);
                ChapterBtn.transform.Find("Lbl").GetComponent<UILabel>().text = m_ChapterName[i];

            }

            Destroy(ChapterBtnTempObj);
            GridTrans.gameObject.GetComponent<UIGrid>().Reposition();

            // Locks every button after the open count. For example, with 5 chapters and 2 open,
            // Chapter3 to Chapter5 are disabled and get the NoChapter texture.
            for (int i = m_OpenChapter + 1; i < m_ChapterCount + 1; i++)
            {
                GameObject.Find("Chapter" + i).GetComponent<UIButton>().isEnabled = false;
                GameObject.Find("Chapter" + i + "/" + "Texture").GetComponent<UITexture>().mainTexture = NoChapter;
            }


            Debug.Log(m_NextChapter);
            // The chapter right after the last finished id is unlocked again. For example, a last
            // finished id of 2 enables Chapter3. If no such button exists, nothing changes.
            m_NextChapter++;
            Debug.Log(m_NextChapter);

            if (GameObject.Find("Chapter" + m_NextChapter) != null)
            {
                GameObject Next = GameObject.Find("Chapter" + m_NextChapter);
                Next.GetComponent<UIButton>().isEnabled = true;
                Next.transform.Find("Texture").GetComponent<UITexture>().mainTexture = OpenChapter;
            }
        }
    }

    // 閉じるボタン処理
    public void OnClickCloseBtn()
    {
        // 閉じる.
        Close();
    }

    /// <summary>
    /// 二度押し防止
    /// </summary>
    public void OnClickFinalCheckCloseBtn()
    {
        GridTrans.gameObject.SetActive(true);
        FinalCheckObj.SetActive(false);
    }

    /// <summary>
    /// ボタンオブジェクト格納
    /// </summary>
    /// <param name="Btn">ボタンオブジェクト</param>
    public void OnClickChapterBtn(GameObject Btn)
    {
        // Kept so the start buttons can parse the chapter number from the name.
        m_ObjName = Btn.name;
        GridTrans.gameObject.SetActive(false);
        FinalCheckObj.SetActive(true);
    }

    /// <summary>
    /// ニューゲームの開始
    /// </summary>
    public void ClearChapterButton()
    {
        // Unlike the continue path, this also resets action_index and sets scenario_id to "1".
        m_GameData.extra_scenario_on = false;
        m_GameData.prev_bg_file_name = string.Empty;
        m_GameData.prev_chara_file_name = string.Empty;
        m_GameData.action_index = 0;
        m_GameData.special_branch = 0;
        m_GameData.scenario_id = "1";
        // "Chapter3" becomes "3", and then the index 3.
        m_ObjName = m_ObjName.Replace("Chapter", string.Empty);
        m_GameData.chapter_index = int.Parse(m_ObjName);
        // Saved before the resource check, which may change scene.
        GameDataManager.SaveData();

        ScenarioResourceCheck();
    }

    /// <summary>
    /// つづきから開始
    /// </summary>
    public void ConteChapterButton()
    {
        // Keeps action_index and scenario_id, so play resumes where it stopped within the chosen
        // chapter.
        m_GameData.extra_scenario_on = false;
        m_GameData.prev_bg_file_name = string.Empty;
        m_GameData.prev_chara_file_name = string.Empty;
        m_GameData.special_branch = 0;
        m_ObjName = m_ObjName.Replace("Chapter", string.Empty);
        m_GameData.chapter_index = int.Parse(m_ObjName);
        GameDataManager.SaveData();

        ScenarioResourceCheck();
    }

    private void StartUpJson()
    {
        GameObject action_object = new GameObject("API_CHANGE");
        ServerRequest sr = action_object.AddComponent<ServerRequest>();
        sr.ApiCallback += OnCallbackApiChange;
        WWWForm param = new WWWForm();
        param.AddField("uid", GameDataManager.GameDatas.user_id);
        param.AddField("language", GameDataManager.GameDatas.select_lang);
        param.AddField("os", SystemInfo.operatingSystem);
        param.AddField("app_id", GameDataManager.GameDatas.app_number);
        param.AddField("version", Application.version);
        // Asks the server for the chapter list. The response arrives in OnCallbackApiChange.
        sr.SetParam(ServerRequest.eApi.chapters_list, param, true, true, false, false, 0);
    }

    private void OnCallbackApiChange(ServerRequest.eApi apiType, JSONObject json)
    {
        // A null response is treated as a failure: an error popup is shown and this popup closes.
        if (json == null)
        {
            Debug.Log("First Download Failed!!!");
            Hashtable popup_param = new Hashtable();
            popup_param.Add("message_text", "Network communication error...");
            PopupController.CallPopup(PopupController.ePopup.MessagePopup, popup_param, null);
            Close();
            return;
        }

        // Shows the chapter container in place of the loading display and lets the next Update
        // build the list.
        ChapterJson = json;
        LoadingObj.SetActive(false);
        Container.SetActive(true);
        LoadFlg = true;
    }

    /// <summary>
    /// ゲームが開始されるため、ここでissetupを呼び出してから遷移する
    /// </summary>
    private void ScenarioResourceCheck()
    {
        // Outside Home the Adventure scene loads at once. In Home the list is hidden and the extra
        // resources for the route are loaded first.
        if (SceneManager.GetActiveScene().name == "Home")
        {
            FinalCheckObj.SetActive(false);
            GridTrans.parent.parent.gameObject.SetActive(false);
            // While the boot process runs, this returns after hiding the list, with no load and no
            // scene change.
            if (GameManager.BootProcess)
            {
                return;
            }
            // The handler removes itself when it runs, so each subscription fires once.
            AdditionalResourceLoader.Instance.LoadEnd += OnAdditionalResourceLoadEnd;
            AdditionalResourceLoader.Instance.Load(m_GameData.route_id, false);
            m_pBootPopup.Initialize(BootPopup.GuideType.Download);
            if (checkChapterDownload())
            {
                // When the chapter check passes, the handler is subscribed again only after its
                // first subscription is taken off, and the load of the route already loading is
                // ignored.
                AdditionalResourceLoader.Instance.LoadEnd -= OnAdditionalResourceLoadEnd;
                AdditionalResourceLoader.Instance.LoadEnd += OnAdditionalResourceLoadEnd;
                AdditionalResourceLoader.Instance.Load(m_GameData.route_id, false);
                m_pBootPopup.Initialize(BootPopup.GuideType.Download);
            }
            
        }
        else
        {
            SceneManager.LoadScene("Adventure");
        }
    }
    // scenario.zipが追加ダウンロードしたチャプター数分だけ存在しているかチェック
    private bool checkChapterDownload()
    {
	    string scenarioZipPath = m_GameData.GetChapterPath();
        string scenario_count = m_GameData.chapter_index.ToString();
        // For route "1" the value "-1" is compared, so it matches only a scenarios entry whose
        // last number is -1.
        if (m_GameData.route_id == "1")
        {
            scenario_count = "-1";
        }
        // The search runs only when the chapter zip is absent. It returns true at the first
        // chapter in any route whose last scenario number equals scenario_count, after deleting
        // the character_route folder.
        if (!File.Exists(scenarioZipPath))
        {
            var routes = GameDataManager.start_up_json["route"]["routes"];

            foreach (JSONObject route in routes.list)
            {

                var chapters = route["chapter"];

                foreach (JSONObject chapter in chapters.list)
                {
                    var scenarios = chapter["scenarios"];
                    string count = scenarios.str;
                    var start = count.LastIndexOf(',');
                    // The last entry of "scenarios": "[1,2]" gives "2" and "[1]" gives "1".
                    string now_count = count.Substring(start + 1).Trim('[', ']');
                    Debug.Log("scenariosの数 : " + now_count);
                    if (now_count == scenario_count)
                    {
                        scenarioZipPath = Application.persistentDataPath + "/" +
                                          GameDataManager.RouteList[m_GameData.route_id]["script"].str
                                              .Replace(".zip", string.Empty);
                        Debug.Log("HomePage.csの保存先パスかな？\n" + scenarioZipPath);
                        if (Directory.Exists(Application.persistentDataPath + "/character_route/"))
                        {
                            Debug.Log(Application.persistentDataPath + "/routeフォルダ階層を消す");
                            Directory.Delete(Application.persistentDataPath + "/character_route/",true);
                        }
                        return true;
                    }
                }
            }
        }

        // False when the zip exists or no chapter matches.
        return false;
    }

    private void OnAdditionalResourceLoadEnd()
    {
        // Unsubscribed before loading Adventure, so a later load does not trigger it again.
        AdditionalResourceLoader.Instance.LoadEnd -= OnAdditionalResourceLoadEnd;
 
        SceneManager.LoadScene("Adventure");
    }
}
