/*
 * Final-chapter branch popup that decides whether the special route is open for free or must be
 * bought. Awake builds the product id from the app number, shows the loading overlay and requests
 * fresh start-up data. The callback stores that data globally, runs AllGoodFeelingCheck and picks
 * the message text. The special-route button either reports the branch as opened without purchase
 * or starts a store purchase whose completion reports it as bought. Every route choice ends by
 * invoking ChoseRoute with the matching Select from the select data, then closing.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Alleren.Adventure;
using Alleren.Lib;
using System.Security.Cryptography;
using System;

using System.Text.RegularExpressions;

public class FinalChapterTurningPointPopup : LorvitiaBasePopup
{
    public enum eTurningPoint
    {
        ToAdvance,
        SpecialRoute,
    }

    /// <summary>
    /// Receives SpecialRoute with the good select or ToAdvance with the normal select. When unset
    /// nothing is called, but the popup still closes.
    /// </summary>
    public System.Action<eTurningPoint, Select> ChoseRoute;

    public UILabel MessageLbl;
    public UILabel SpecialRouteBtnLbl;
    public UILabel NormalRouteBtnLbl;
    public GameObject First;
    public GameObject Second;
    public GameObject LoadingObj;
    public GameObject LoadCloseBtnObj;

    /// <summary>
    /// Built in Awake, so it is ready before any button can start BuyItem.
    /// </summary>
    private string product_Id;

    private FinalChapterLoveSelectData m_pFinalChapterLoveSelectData;
    /// <summary>
    /// True when the summed chapter maxima reach the tag's threshold or the branch is already
    /// recorded as bought. It decides between the free and purchase paths.
    /// </summary>
    private bool m_bHaveEnoughGoodFeeling;
    private GameObject TalkSystemObj;
    /// <summary>
    /// Branch name from TalkSystem.route_love_select_name. The ownership check and the branch_open
    /// report both use it.
    /// </summary>
    private string m_RouteFreeingName;

    private float time;
    private bool time_flg;

    void OnEnable()
    {
        AndroidPurchaseMng.Instance.PurchaseComplete += OnPurchaseComplete;
        AndroidPurchaseMng.Instance.PurchaseFailed += OnPurchaseFailed;
    }

    void OnDisable()
    {
        AndroidPurchaseMng.Instance.PurchaseComplete -= OnPurchaseComplete;
        AndroidPurchaseMng.Instance.PurchaseFailed -= OnPurchaseFailed;
    }

    public override void Initialize(Hashtable args)
    {
        // Initialize must supply a FinalChapterLoveSelectData under "select_data", because
        // AllGoodFeelingCheck and the route handlers dereference it.
        m_pFinalChapterLoveSelectData = (FinalChapterLoveSelectData)args["select_data"];
    }

    protected override void Awake()
    {
        base.Awake();
        // Looked up in Awake, before the start-up request returns, because AllGoodFeelingCheck
        // reads the branch name from it.
        TalkSystemObj = GameObject.Find("TalkSystem");
        product_Id = GameDataManager.GameDatas.app_number + ".special_branch_tier360";
        // The overlay stays up until the start-up response has been handled.
        LoadingObj.SetActive(true);
        StartUpJson();
    }

    protected override void Update()
    {
        base.Update();

        if (time_flg)
        {
            if (time >= 30.0f)
            {
                time_flg = false;
                LoadCloseBtnObj.SetActive(true);
            }
            else
            {
                AndroidPurchaseMng.Instance.PurchaseComplete += OnPurchaseComplete;
                AndroidPurchaseMng.Instance.PurchaseFailed += OnPurchaseFailed;

                AndroidPurchaseMng.Instance.PurchaseComplete -= OnPurchaseComplete;
                AndroidPurchaseMng.Instance.PurchaseFailed -= OnPurchaseFailed;
                time += Time.deltaTime;
            }
        }
    }

    public void OnClickSpcialRouteBtn()
    {

        // Free path: reports the branch opened with is_purchased "0" and goes straight to the
        // special route.
        if (m_bHaveEnoughGoodFeeling)
        {
            Debug.Log("ナイス好感度!");
                    ServerPush("0");
                    goSpecialRoute();
        }
        else
        {
            Debug.Log("購入せよ...");
            LoadingObj.SetActive(true);
            time_flg = true;
            // Starts the 30 second timer in Update. The result arrives as OnPurchaseComplete or
            // OnPurchaseFailed.
            AndroidPurchaseMng.Instance.BuyItem(product_Id);
        }
    }

    /// <summary>
    /// Sums max_good_feeling over the user's chapters of the current route whose id is at most
    /// chapter_index, then compares the sum with the tag's special_branch. For example, maxima 10,
    /// 15 and 20 for chapters 1 to 3 with chapter_index 2 give 25, so a threshold of 25 passes and
    /// 26 fails.
    /// </summary>
    private void AllGoodFeelingCheck()
    {
        int GoodFeelingMax = 0;

        //Userデータからroute_idが同じの全てのマックス好感度を取得し合計数値を計算

        JSONObject routes = GameDataManager.start_up_json["user"]["route"];

        foreach (JSONObject route in routes.list)
        {
            Debug.Log(route["id"].n + "==" + GameDataManager.GameDatas.route_id);
            // This writes to the shared game data, so route_id stays "4" for the session and is
            // stored by later SaveData calls.
            if (GameDataManager.GameDatas.route_id == "8")
            {
                GameDataManager.GameDatas.route_id = "4";
            }
            // route_id is a string and the JSON id a number, so both become int. A non-numeric
            // route_id makes int.Parse throw.
            if ((int)route["id"].n == int.Parse(GameDataManager.GameDatas.route_id))
            {
                JSONObject chapters = route["chapters"];
                foreach (JSONObject chapter in chapters.list)
                {
                    Debug.Log(chapter["id"].n + "<=" + GameDataManager.GameDatas.chapter_index);
                    // The bound is inclusive, so the current chapter counts toward the total.
                    if ((int)chapter["id"].n <= GameDataManager.GameDatas.chapter_index)
                    {
                        Debug.Log(chapter["max_good_feeling"].n);
                        GoodFeelingMax += (int)chapter["max_good_feeling"].n;
                    }
                }
            }
        }

        // 算出した数値がタグから取得したspecial_branchの数値以上か判定
        m_bHaveEnoughGoodFeeling = GoodFeelingMax >= m_pFinalChapterLoveSelectData.GetGoodSelect().special_branch;
        Debug.Log("User合算数値 : " + GoodFeelingMax + " >= タグで指定されている数値 : " + m_pFinalChapterLoveSelectData.GetGoodSelect().special_branch);

        m_RouteFreeingName = TalkSystemObj.GetComponent<TalkSystem>().route_love_select_name;

        //route_branchに登録済みの分岐は購入済みとしてルートを開く
        {
            JSONObject m_RouteBuy = GameDataManager.start_up_json["user"]["route_branch"];
            // Exact string comparison. A match only raises the flag and never lowers it.
            for (int i = 0; i < m_RouteBuy.Count; i++)
            {
                if (m_RouteBuy[i].str == m_RouteFreeingName)
                {
                    Debug.Log("課金していた！");
                    m_bHaveEnoughGoodFeeling = true;
                }
            }
            Debug.Log("have enough good feeling = " + m_bHaveEnoughGoodFeeling);
        }
    }

    private void OnPurchaseComplete()
    {
        Debug.Log("OnPurchaseComplete");
        LoadingObj.SetActive(false);
        // Reports the branch as purchased ("1") before saving and moving on. The report is not
        // awaited.
        ServerPush("1");
        GameDataManager.SaveData();
        goSpecialRoute();
    }

    private void OnPurchaseFailed()
    {
        Debug.Log("購入失敗");
        LoadingObj.SetActive(false);
        // A failed or cancelled purchase closes the popup without calling ChoseRoute.
        Close();
    }

    private void goSpecialRoute()
    {
        if (ChoseRoute != null)
        {
            ChoseRoute.Invoke(eTurningPoint.SpecialRoute, m_pFinalChapterLoveSelectData.GetGoodSelect());
        }
        Close();
    }

    public void OnClickToAdvanceBtn()
    {
        if (ChoseRoute != null)
        {
            ChoseRoute.Invoke(eTurningPoint.ToAdvance, m_pFinalChapterLoveSelectData.GetNormalSelect());
        }
        Close();
    }

    public void OnClickCloseBtn()
    {
        // Only hides the overlay. A pending purchase can still finish and fire OnPurchaseComplete
        // while the popup is enabled.
        LoadingObj.SetActive(false);
    }

    public void OnClickFirstBtn()
    {
        First.SetActive(false);
        Second.SetActive(true);
    }

    private void ServerPush(string Buy)
    {
        // Fire-and-forget branch_open report: no callback is attached, so its result is never
        // checked.
        GameObject obj = new GameObject("Brunch_Open_Push");
        var request = obj.AddComponent<ServerRequest>();

        WWWForm form = new WWWForm();

        GameData gameData = GameDataManager.GameDatas;

        form.AddField("branch_id", m_RouteFreeingName);
        form.AddField("is_route_branch", "1");
        form.AddField("is_purchased", Buy);
        form.AddField("scenario_id", gameData.scenario_id);
        form.AddField("route_id", gameData.route_id);
        form.AddField("chapter_id", gameData.chapter_index);
        form.AddField("uid", gameData.user_id);
        form.AddField("language", gameData.select_lang);
        form.AddField("os", SystemInfo.operatingSystem);
        form.AddField("app_id", GameDataManager.GameDatas.app_number);
        form.AddField("version", Application.version);

        request.SetParam(ServerRequest.eApi.branch_open, form, true, true, false, false, 0);
    }

    private void StartUpJson()
    {
        GameObject obj = new GameObject("API_CHANGE");
        var request = obj.AddComponent<ServerRequest>();
        request.ApiCallback += OnCallbackApiChange;

        WWWForm form = new WWWForm();

        form.AddField("uid", GameDataManager.GameDatas.user_id);
        form.AddField("language", GameDataManager.GameDatas.select_lang);
        form.AddField("os", SystemInfo.operatingSystem);
        form.AddField("app_id", GameDataManager.GameDatas.app_number);
        form.AddField("version", Application.version);

        request.SetParam(ServerRequest.eApi.start_up, form, true, true, false, false, 0);
    }

    private void OnCallbackApiChange(ServerRequest.eApi apiType, JSONObject json)
    {
        if (json == null)
        {
            LoadingObj.SetActive(false);

            Debug.Log("First Download Failed!!!");

            Hashtable popupParams = new Hashtable();
            popupParams.Add("message_text", "Network communication error...");
            PopupController.CallPopup(PopupController.ePopup.MessagePopup, popupParams, null);
            return;
        }

        // Replaces the global start-up data first, so AllGoodFeelingCheck reads the just-fetched
        // user routes and route_branch list.
        GameDataManager.start_up_json = json;
        GameDataManager.SaveData();

        // Must run after start_up_json is replaced and before the message is chosen, since the
        // message depends on m_bHaveEnoughGoodFeeling.
        AllGoodFeelingCheck();

        LoadingObj.SetActive(false);
        LoadCloseBtnObj.SetActive(false);
        time = 0f;
        // Resets the purchase timer so a later purchase counts from zero.
        time_flg = false;

        First.SetActive(true);
        Second.SetActive(false);

        // Uses key label_endselect_descri1 when the special route is free and descri2 when it must
        // be bought, both from the selected language block. On the dev server a missing key shows
        // its name; elsewhere the label keeps its previous text.
        if (m_bHaveEnoughGoodFeeling)
        {
            if (GameDataManager.start_up_json["app"]["lang"][GameDataManager.GameDatas.select_lang]["label_endselect_descri1"] != null)
            {
                string tmp = GameDataManager.start_up_json["app"]["lang"][GameDataManager.GameDatas.select_lang]["label_endselect_descri1"].str;
                // Regex.Unescape turns escaped sequences such as \n in the server text into real
                // characters.
                tmp = Regex.Unescape(tmp);
                MessageLbl.text = tmp;
            }
            else
            {
                if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER)
                {
                    MessageLbl.text = "Label is NULL(label_endselect_descri1)";
                }
            }
        }
        else
        {
            if (GameDataManager.start_up_json["app"]["lang"][GameDataManager.GameDatas.select_lang]["label_endselect_descri2"] != null)
            {
                string tmp = GameDataManager.start_up_json["app"]["lang"][GameDataManager.GameDatas.select_lang]["label_endselect_descri2"].str;
                tmp = Regex.Unescape(tmp);
                MessageLbl.text = tmp;
            }
            else
            {
                if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER)
                {
                    MessageLbl.text = "Label is NULL(label_endselect_descri2)";
                }
            }
        }

        LoadingObj.SetActive(false);
    }
}
