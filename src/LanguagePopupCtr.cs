/*
 * Lets the player choose a language, then reruns the start-up API for it and returns to the title
 * page. Start clones a template button for each entry of app.available_languages, naming clone i
 * "LangBtn"+i and showing entry i's string. OnClickLangBtn maps that index back to a key of the
 * same JSON object, saves it as select_lang, and sends start_up. On success, OnCallbackFirstApi
 * stores the new start-up JSON, saves, closes and calls the title page. On failure it opens a
 * message popup.
 */
using UnityEngine;
using System.Collections;
using Alleren.Lib;

public class LanguagePopupCtr : LorvitiaBasePopup
{
    /*-----変数定義-----*/
    public GameObject BtnTempleObj;
    public UIScrollView ScrollViewCom;
    public Transform GridTrans;
    public GameObject LoadPopupObj;

    private GameData m_GameData;
    /// <summary>
    /// Kept from Start so that a button's index finds the same key list that labelled it.
    /// </summary>
    private JSONObject p_LanguageData;
   
    
    /*-----メソッド定義-----*/
    //イベント：初期化時
    protected override void Start()
    {
        base.Start();
        m_GameData = GameDataManager.GameDatas;

        GameObject Btn = null;
        // The loading overlay stays hidden until a language is picked.
        LoadPopupObj.SetActive (false);

        p_LanguageData = GameDataManager.start_up_json["app"]["available_languages"];
        for(int i=0; i<p_LanguageData.list.Count; i++){
            Btn = Instantiate(BtnTempleObj);
            if(Btn == null){ continue; }
            // ゲームオブジェクト作成
            Btn.transform.Find("Label").GetComponent<UILabel> ().text = p_LanguageData[i].str;
            Btn.name = "LangBtn"+i;
            // With worldPositionStays false, each clone keeps the template's local position and
            // scale under the grid.
            Btn.transform.SetParent(GridTrans, false);
        }

        Destroy (BtnTempleObj);

        ScrollViewCom.ResetPosition ();
    }

    //イベント：クローズボタンクリック時
    public void OnClickCloseBtn()
    {
        /*-----処理-----*/
        m_pSoundMng.PlaySe(SoundManager.eSe.Cancel);
        Close();
    }

    //イベント：言語ボタンクリック時
    public void OnClickLangBtn(GameObject btnObj)
    {
        /*-----処理-----*/
        LoadPopupObj.SetActive (true);
        // The overlay is shown and the list hidden before the name check, so they change even if
        // the name check then returns early.
        ScrollViewCom.gameObject.SetActive (false);

        string comName = btnObj.name;
        if (comName.IndexOf("LangBtn") == -1)
        {
            return;
        }
        //-----[処理]-----------------
        // ボタン名から言語のキーを取得
        string btnNum = comName.Remove(0, 7);
        // Index i into keys pairs with list[i], which labelled the button. For example, "LangBtn1"
        // selects the second key.
        string locale = p_LanguageData.keys[int.Parse(btnNum)];

        string str = Application.persistentDataPath + "/routes/" + m_GameData.route_id + "/chapters/" + m_GameData.chapter_index + "/" + locale + "/";

        // select_lang is saved before StartUpApiPush, so the start_up form sends the newly chosen
        // language.
        m_GameData.select_lang = locale;
        GameDataManager.SaveData ();

        StartUpApiPush ();
    }

    private void StartUpApiPush()
    {
        GameObject commonObj = new GameObject("FIRST_API");
        ServerRequest reqCom = commonObj.AddComponent<ServerRequest>();

        // OnCallbackFirstApi gets the start_up result and treats a null json as a network error.
        reqCom.ApiCallback += OnCallbackFirstApi;

        WWWForm apiData = new WWWForm();
        apiData.AddField("uid", GameDataManager.GameDatas.user_id);
        apiData.AddField("language", GameDataManager.GameDatas.select_lang);
        apiData.AddField("os", SystemInfo.operatingSystem);
        apiData.AddField("app_id", GameDataManager.GameDatas.app_number);
        apiData.AddField("version", Application.version);

        reqCom.SetParam(ServerRequest.eApi.start_up, apiData);
    }

    /// api結果が帰ってきた時の処理
    void OnCallbackFirstApi(ServerRequest.eApi apiType, JSONObject json)
    {
        // With a null response the error message replaces this popup, loading overlay and all.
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
        }else {
            // The reply replaces the start-up data and is saved before Close and the page change.
            GameDataManager.SetStartUpJson (json, false);
            GameDataManager.SaveData ();
            Close ();

            // タイトルへ
            PageController.CallPage (PageController.ePage.TitlePage, null);
        }
    }
}
