/*
 * Fetches the news list from the server, shows one row per item, and opens a detail view for a
 * tapped row. Start hides the detail view and sends posts_list. The callback stores the reply, and
 * NewsCreate clones the row template for each entry of app.news.list, colours unread and read
 * titles differently, and maps each news id to its unescaped description. A tap shows the title
 * and description, marks the row read and reports it with users_news. Closing calls NewsCheck on
 * the home page before the popup closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class NewsPopup : LorvitiaBasePopup
{
    /*-----変数定義-----*/
    public GameObject LoadPopupObj;
    public GameObject NewsContainerTemplateObj;
    public Transform GridTrans;
    public UIScrollView ScrollViewCom;

    public GameObject NewsReadMorePopupObj;
    public UILabel NewsReadMoreTitleLbl;
    public UILabel NewsDiscrilbl;

    /// <summary>
    /// Maps news id to unescaped description. NewsCreate fills it and OnClickReadMore reads it.
    /// </summary>
    private Dictionary<string, string> NewsList;
    private JSONObject NewsListJson;

    protected override void Start()
    {
        base.Start();

        NewsReadMorePopupObj.SetActive(false);

        NewsList = new Dictionary<string, string>();

        NewsJsonGet();
    }

    void NewsCreate()
    {
        foreach(JSONObject newsData in NewsListJson["app"]["news"]["list"].list)
        {
            GameObject NewsContainerObj = Instantiate(NewsContainerTemplateObj);
            NewsContainerObj.transform.SetParent(GridTrans,false);
            // Reposition runs after each row is parented, so the grid lays rows out as they are
            // added.
            GridTrans.gameObject.GetComponent<UIGrid>().Reposition();

            UILabel TitleLbl = NewsContainerObj.transform.Find("TItleLbl").GetComponent<UILabel>();
            TitleLbl.text = newsData["title"].str;
            // The object name is the title, which OnClickReadMore shows; the row's news id is the
            // key into NewsList.
            NewsContainerObj.name = newsData["title"].str;
            // An is_read value of 0 picks the unread colour tag. NGUI reads a [RRGGBBAA] prefix in
            // label text as the text colour.
            if(newsData["is_read"].n == 0){
                TitleLbl.text = "[F54DA4FF]" + newsData["title"].str;
            }else{
                TitleLbl.text = "[BB65FDFF]" + newsData["title"].str;
            }

            NewsContainerObj.transform.Find("NewsID").GetComponent<UILabel>().text = newsData["id"].str;

            string text = newsData["description"].str;
            text = Regex.Unescape(text);
            // Dictionary.Add throws if two entries share an id.
            NewsList.Add(newsData["id"].str, text);

        }

        Destroy(NewsContainerTemplateObj);

        // The loading overlay is hidden only after every row is built. After a failed request it
        // stays visible.
        LoadPopupObj.SetActive(false);
    }

    public void OnClickReadMore(GameObject Obj)
    {
        string BtnName = Obj.name;
        NewsReadMoreTitleLbl.text = BtnName;
        // The hidden NewsID label supplies the dictionary key for the description stored by
        // NewsCreate.
        NewsDiscrilbl.text = NewsList[Obj.transform.Find("NewsID").GetComponent<UILabel>().text];

        // The row switches to the read colour at once, without waiting for the users_news reply.
        Obj.transform.Find("TItleLbl").GetComponent<UILabel>().text = "[BB65FDFF]" + BtnName;
        ReadNewsPush(Obj.transform.Find("NewsID").GetComponent<UILabel>().text);

        // The list hides while the detail view is open, and OnClickReadMoreCloseBtn reverses both
        // changes.
        GridTrans.gameObject.SetActive(false);
        NewsReadMorePopupObj.SetActive(true);
    }

    public void OnClickReadMoreCloseBtn()
    {
        GridTrans.gameObject.SetActive(true);
        NewsReadMorePopupObj.SetActive(false);
    }

    public void OnClickCloseBtn()
    {
        // Needs an object named "HomePage(Clone)" with a HomePageCtr in the scene, so NewsCheck
        // can run before closing.
        GameObject.Find("HomePage(Clone)").GetComponent<HomePageCtr>().NewsCheck();
        Close();
    }

    void NewsJsonGet()
    {
        GameObject commonObj = new GameObject("NEWS_GET");
        ServerRequest reqCom = commonObj.AddComponent<ServerRequest>();
        reqCom.ApiCallback += OnCallbackApiChange;

        WWWForm apiData = new WWWForm();
        apiData.AddField("uid", GameDataManager.GameDatas.user_id);
        apiData.AddField("language", GameDataManager.GameDatas.select_lang);
        apiData.AddField("os", SystemInfo.operatingSystem);
        apiData.AddField("app_id", GameDataManager.GameDatas.app_number);
        apiData.AddField("version", Application.version);

        reqCom.SetParam(ServerRequest.eApi.posts_list, apiData);
    }

    void OnCallbackApiChange(ServerRequest.eApi apiType, JSONObject json)
    {
        // A null reply opens a message popup and leaves this popup with its overlay and no rows.
        if (json == null)
        {
            //-----------
            //  通信エラー
            //-----------
            Debug.Log("First Download Failed!!!");

            //表示文言取得
            Hashtable param = new Hashtable();
            param.Add("message_text", "Network communication error...");

            //アップデートポップアップ表示
            PopupController.CallPopup(PopupController.ePopup.MessagePopup, param);
            return;
        }

        NewsListJson = json;
        NewsCreate();
    }

    void ReadNewsPush(string news_id)
    {

        // Sent without a callback, so the read report's result is never checked.
        GameObject commonObj = new GameObject("NEWS_GET");
        ServerRequest reqCom = commonObj.AddComponent<ServerRequest>();

        WWWForm apiData = new WWWForm();

        apiData.AddField("news_id", news_id);
        apiData.AddField("uid", GameDataManager.GameDatas.user_id);
        apiData.AddField("language", GameDataManager.GameDatas.select_lang);
        apiData.AddField("os", SystemInfo.operatingSystem);
        apiData.AddField("app_id", GameDataManager.GameDatas.app_number);
        apiData.AddField("version", Application.version);

        reqCom.SetParam(ServerRequest.eApi.users_news, apiData);
    }
}
