/*
 * Normal-ending popup that steps through two panels and then asks whether to replay. OnClickFirst
 * swaps the first panel for the second. Yes resets action_index to 0, saves, and sends
 * route_update, then loads the Adventure scene. No sends route_update with the current progress
 * and returns to Home with home_page_flg set. Both requests show a loading overlay and hide it
 * again if the reply is null, leaving the player on the popup to retry.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class NormalEndPopupCtr : LorvitiaBasePopup {

    public GameObject First;
    public GameObject Second;
    public GameObject LoadingObj;

    protected override void Start()
    {
        base.Start();
        First.SetActive(true);
        Second.SetActive(false);
        LoadingObj.SetActive(false);
    }

    public void OnClickYesBtn()
    {
        // Resetting before the request makes the form's "line" field "0".
        GameDataManager.GameDatas.action_index = 0;

        GameDataManager.SaveData();

        OneMoreRouteUpdate();
    }

    public void OnClickNoBtn()
    {
        RouteUpdate();
    }

    public void OnClickFirst()
    {
        First.SetActive(false);
        Second.SetActive(true);
    }

    void OneMoreRouteUpdate()
    {
        LoadingObj.SetActive(true);
        GameObject userRouteCom = new GameObject("user_route_update");
        ServerRequest reqCom = userRouteCom.AddComponent<ServerRequest>();

        reqCom.ApiCallback += OneMoreCallBack;

        WWWForm param = new WWWForm();
        param.AddField("app_id", GameDataManager.GameDatas.app_number);
        param.AddField("route_id", GameDataManager.GameDatas.route_id);
        param.AddField("chapter_id", GameDataManager.GameDatas.chapter_index);
        param.AddField("scenario_id", GameDataManager.GameDatas.scenario_id);
        // action_index is sent as a string. The other GameData values use whichever AddField
        // overload matches their type.
        param.AddField("line", GameDataManager.GameDatas.action_index.ToString());
        // The receipt field is added only when purchase_receipt is not null.
        if (GameDataManager.GameDatas.purchase_receipt != null)
        {
            param.AddField("purchase_receipt", GameDataManager.GameDatas.purchase_receipt);
        }
        // The form sends both stamina values and the special-branch value along with the route
        // position.
        param.AddField("heart", GameDataManager.GameDatas.tap_stamina);
        param.AddField("extra_heart", GameDataManager.GameDatas.extra_tap_stamina);
        param.AddField("enjoyment", GameDataManager.GameDatas.special_branch);
        param.AddField("uid", GameDataManager.GameDatas.user_id);
        param.AddField("language", GameDataManager.GameDatas.select_lang);
        param.AddField("os", SystemInfo.operatingSystem);
        reqCom.SetParam(ServerRequest.eApi.route_update, param);
    }

    void OneMoreCallBack(ServerRequest.eApi apiType, JSONObject json)
    {
        if(json == null)
        {
            LoadingObj.SetActive(false);
            return;
        }

        // The reply's contents are not read: success only saves and loads the Adventure scene.
        GameDataManager.SaveData();
        SceneManager.LoadScene("Adventure");
    }

    /// <summary>
    /// Builds the same route_update form as OneMoreRouteUpdate but keeps the current action_index,
    /// and its reply goes to CallBack.
    /// </summary>
    void RouteUpdate()
    {
        LoadingObj.SetActive(true);
        GameObject userRouteCom = new GameObject("user_route_update");
        ServerRequest reqCom = userRouteCom.AddComponent<ServerRequest>();

        reqCom.ApiCallback += CallBack;

        WWWForm param = new WWWForm();
        param.AddField("app_id", GameDataManager.GameDatas.app_number);
        param.AddField("route_id", GameDataManager.GameDatas.route_id);
        param.AddField("chapter_id", GameDataManager.GameDatas.chapter_index);
        param.AddField("scenario_id", GameDataManager.GameDatas.scenario_id);
        param.AddField("line", GameDataManager.GameDatas.action_index.ToString());
        if (GameDataManager.GameDatas.purchase_receipt != null)
        {
            param.AddField("purchase_receipt", GameDataManager.GameDatas.purchase_receipt);
        }
        param.AddField("heart", GameDataManager.GameDatas.tap_stamina);
        param.AddField("extra_heart", GameDataManager.GameDatas.extra_tap_stamina);
        param.AddField("enjoyment", GameDataManager.GameDatas.special_branch);
        param.AddField("uid", GameDataManager.GameDatas.user_id);
        param.AddField("language", GameDataManager.GameDatas.select_lang);
        param.AddField("os", SystemInfo.operatingSystem);
        reqCom.SetParam(ServerRequest.eApi.route_update, param);
    }

    void CallBack(ServerRequest.eApi apiType, JSONObject json)
    {
        if (json == null)
        {
            LoadingObj.SetActive(false);
            return;
        }

        GameDataManager.SaveData();
        // home_page_flg is set just before the Home scene loads.
        GameDataManager.GameDatas.home_page_flg = true;
        SceneManager.LoadScene("Home");
    }
}
