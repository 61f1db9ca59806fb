/*
 * Purchase popup for an extra scenario reached during play. Ownership is checked against fresh
 * server data instead of the cached start-up JSON. Start sends a users_extras request, and only
 * when it answers does the callback read the scenario id from TalkSystem. The callback then looks
 * up the product id, name and description in the start-up JSON and marks the scenario owned if the
 * returned user list contains it. Buying, declining and closing then follow completion and failure
 * paths driven by purchase manager events subscribed while enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Alleren.Lib;
using Alleren.Adventure;
using System.Security.Cryptography;
using System;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;

public class ExtraScenarioBuyPopup : LorvitiaBasePopup
{
    public enum eExScenarioBuy
    {
        ToAdvance,
        ExScenarioRoute,
    }

    public System.Action<eExScenarioBuy, Select> ChoseRoute;

    public GameObject First;
    public GameObject Second;
    public GameObject LoadingObj;
    public GameObject LoadCancelBtnObj;

    private GameObject ExBuyBtnObj;
    public UILabel TitleLbl;
    public UILabel DiscriLbl;

    private string m_scenario_id;
    private string m_product_id;
    private float time;
    private bool time_flg;
    private JSONObject UserJson;
    private bool ScenarioPurchased;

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

    protected override void Start()
    {
        base.Start();

        // The request completes asynchronously. Until OnCallbackApiChange runs, m_product_id is
        // null and ScenarioPurchased is false, so a YesBuy in that window takes the failure path.
        ExtraScenarioPurchase();
        Dictionary<string, ProductData> productList = null;
        productList = AndroidPurchaseMng.ProductList;
        Debug.Log("productList\n" + productList);
        time = 0f;
        time_flg = false;
    }

    protected override void Update()
    {
        base.Update();

        if (time_flg)
        {
            // The 30 second cutoff counts from YesBuy, and the cancel button then lets the player
            // leave the loading overlay.
            if (time >= 30.0f)
            {
                time_flg = false;
                LoadCancelBtnObj.SetActive(true);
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

    public void OnClickCloseBtn()
    {
        // Closing marks extra_scenario_go and saves it, whereas NoBuy sets the same flag without
        // saving.
        GameDataManager.GameDatas.extra_scenario_go = true;
        GameDataManager.SaveData();
        Close();
    }

    public void OnCLickLoadClose()
    {
        LoadingObj.SetActive(false);
    }

    public void YesBuy()
    {
        if (!ScenarioPurchased)
        {
            if (m_product_id != null)
            {
                LoadingObj.SetActive(true);
                time_flg = true;
                AndroidPurchaseMng.Instance.BuyItem(m_product_id);
            }
            else
            {
                Debug.Log("purchase skip(Product ID = NULL)");
                OnPurchaseFailed();
            }
        }
        else
        {
            // Already owned: no store call is made, and the completion handler opens the scenario
            // directly.
            OnPurchaseComplete();
        }
    }

    public void NoBuy()
    {
        GameDataManager.GameDatas.extra_scenario_go = true;
        Close();
    }

    public void OnClickFirstBtn()
    {
        First.SetActive(false);
        Second.SetActive(true);
    }

    private void OnPurchaseComplete()
    {
        Debug.Log("購入成功");

        LoadingObj.SetActive(false);

        GameDataManager.GameDatas.extra_scenario_go = false;
        GameDataManager.GameDatas.extra_scenario_on = true;

        string folder_name = "extra_scenario_" + m_scenario_id;
        GameDataManager.GameDatas.ExScenarioBuySave();
        GameDataManager.GameDatas.scenario_id = m_scenario_id;
        GameDataManager.GameDatas.extra_scenario_path = folder_name;
        // Resets to the first line before saving, so the Adventure scene starts the extra scenario
        // from the beginning.
        GameDataManager.GameDatas.action_index = 0;
        GameDataManager.SaveData();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Adventure");
    }

    private void OnPurchaseFailed()
    {
        Debug.Log("購入失敗");

        LoadingObj.SetActive(false);

        GameDataManager.GameDatas.extra_scenario_go = true;
        Close();
    }

    private void ExtraScenarioPurchase()
    {
        // The overlay stays up until the callback clears it, on success or failure.
        LoadingObj.SetActive(true);

        // Each request gets its own GameObject hosting a ServerRequest. The callback is attached
        // before SetParam issues the request.
        GameObject obj = new GameObject("API_CHANGE");
        var request = obj.AddComponent<ServerRequest>();
        request.ApiCallback += OnCallbackApiChange;

        WWWForm form = new WWWForm();

        // uid, language, os, app id and app version identify the user and client to the
        // users_extras API.
        form.AddField("uid", GameDataManager.GameDatas.user_id);
        form.AddField("language", GameDataManager.GameDatas.select_lang);
        form.AddField("os", SystemInfo.operatingSystem);
        form.AddField("app_id", GameDataManager.GameDatas.app_number);
        form.AddField("version", Application.version);

        request.SetParam(ServerRequest.eApi.users_extras, form, true, true, false, false, 0);
    }

    private void OnCallbackApiChange(ServerRequest.eApi apiType, JSONObject json)
    {
        // A null response means the request failed. The overlay is removed and a message popup is
        // shown, leaving the product id null so a later YesBuy fails.
        if (json == null)
        {
            LoadingObj.SetActive(false);
            Debug.Log("First Download Failed!!!");
            Hashtable popupParams = new Hashtable();
            popupParams.Add("message_text", "Network communication error...");
            PopupController.CallPopup(PopupController.ePopup.MessagePopup, popupParams, null);
            return;
        }

        LoadingObj.SetActive(false);

        // The response is used only for the ownership check. Titles and the product id still come
        // from GameDataManager.start_up_json.
        UserJson = json;

        ExBuyBtnObj = GameObject.Find("UI Root/UIBase/MenuContents");
        // Requires a scene object named TalkSystem. Its ex_scenario_name selects which extra
        // scenario is offered.
        m_scenario_id = GameObject.Find("TalkSystem").GetComponent<TalkSystem>().ex_scenario_name;
        Debug.Log("ExScenarioName : " + m_scenario_id);

        JSONObject routes = GameDataManager.start_up_json["route"]["routes"];
        foreach (JSONObject route in routes.list)
        {
            JSONObject chapters = route["chapter"];
            foreach (JSONObject chapter in chapters.list)
            {
                JSONObject scenarios = chapter["extra_scenarios"];
                if (!chapter["extra_scenarios"].IsNull)
                {
                    foreach (JSONObject scenario in scenarios.list)
                    {
                        // As in the route scan elsewhere, the last matching entry sets the product
                        // id and texts.
                        if(scenario["id"].str == m_scenario_id)
                        {
                            m_product_id = scenario["play_store_product_id"].str;
                            Debug.Log("購入品 : " + m_product_id);
                            TitleLbl.text = Regex.Unescape(scenario["name"].str);
                            DiscriLbl.text = Regex.Unescape(scenario["description"].str);
                        }
                    }
                }
            }
        }

        First.SetActive(true);
        Second.SetActive(false);

        // Requires the response to contain user.extra_scenarios. Any entry equal to the scenario
        // id marks it as owned.
        for(int i = 0; i < UserJson["user"]["extra_scenarios"].Count; i++)
        {
            if(UserJson["user"]["extra_scenarios"][i].str == m_scenario_id)
            {
                ScenarioPurchased = true;
                Debug.Log("購入済み");
            }
        }
    }
}
