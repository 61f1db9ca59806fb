/*
 * Offers the extra scenario tied to the current epilogue branch for purchase. Start reads the
 * branch name from the scene's TalkSystem and scans every route and chapter in the cached start-up
 * JSON for the matching extra scenario, taking its store product id and texts. It also checks the
 * user's owned extra scenarios in that same cached data. YesBuy either takes the completion path
 * directly for an owned scenario or starts a store purchase, whose result arrives through purchase
 * manager events subscribed while the popup is enabled. Completion records the scenario and loads
 * Adventure, while declining sends the player Home.
 */
using System.Collections.Generic;
using UnityEngine;
using Alleren.Lib;
using Alleren.Adventure;
using System.Security.Cryptography;
using System;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;

public class EpiloguePopupCtr : LorvitiaBasePopup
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

    public UILabel TitleLbl;
    public UILabel DiscriLbl;

    private string m_scenario_id;
    private string m_product_id;
    /// <summary>
    /// Seconds elapsed since a purchase started. The timer runs while time_flg is set, and at 30
    /// seconds the cancel button is revealed.
    /// </summary>
    private float time;
    private bool time_flg;
    private JSONObject UserJson;
    /// <summary>
    /// True when the user's start-up data already lists this scenario as owned, so YesBuy skips the
    /// store. It is only ever set to true here.
    /// </summary>
    private bool ScenarioPurchased;

    void OnEnable()
    {
        // Subscribed on enable and removed on disable, so a disabled popup does not react to
        // purchase results.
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

        UserJson = GameDataManager.start_up_json;
        Dictionary<string, ProductData> productList = null;
        productList = AndroidPurchaseMng.ProductList;
        Debug.Log("productList\n" + productList);
        time = 0f;
        time_flg = false;

        LoadCancelBtnObj.SetActive(false);
        LoadingObj.SetActive(false);

        // Requires a GameObject named TalkSystem with a TalkSystem component. Otherwise Find
        // returns null and Start throws.
        m_scenario_id = GameObject.Find("TalkSystem").GetComponent<TalkSystem>().epilogue_branch_name;
        Debug.Log("Epilogue : " + m_scenario_id);

        JSONObject routes = GameDataManager.start_up_json["route"]["routes"];
        // Every match overwrites the previous one, so if the id occurs in several chapters the
        // last in route order wins. With no match, m_product_id stays null and the labels keep
        // their existing text.
        foreach (JSONObject route in routes.list)
        {
            JSONObject chapters = route["chapter"];
            foreach (JSONObject chapter in chapters.list)
            {
                JSONObject scenarios = chapter["extra_scenarios"];
                // Chapters whose extra_scenarios is JSON null are skipped before scenarios.list is
                // enumerated.
                if (!chapter["extra_scenarios"].IsNull)
                {
                    foreach (JSONObject scenario in scenarios.list)
                    {
                        if (scenario["id"].str == m_scenario_id)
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

        // Linear scan of the user's owned scenario ids. One match is enough to mark the scenario
        // as purchased.
        for (int i = 0; i < UserJson["user"]["extra_scenarios"].Count; i++)
        {
            Debug.Log(UserJson["user"]["extra_scenarios"].Count);
            if(UserJson["user"]["extra_scenarios"][i].str == m_scenario_id)
            {
                ScenarioPurchased = true;
            }
        }
    }

    protected override void Update()
    {
        base.Update();

        if (time_flg)
        {
            // At 30 seconds the timer stops and the cancel button appears, giving a way out of the
            // loading overlay while a purchase is pending.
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

    public void OnCLickLoadClose()
    {
        LoadingObj.SetActive(false);
    }

    public void YesBuy()
    {
        if (!ScenarioPurchased)
        {
            // A scenario not found in the start-up JSON leaves the product id null. That case goes
            // to the failure handler instead of BuyItem.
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
            // Owned scenario: clears the epilogue flag and saves before reusing the completion
            // path, which clears it again and saves the rest.
            GameDataManager.GameDatas.epilogue_flg = false;
            GameDataManager.SaveData();
            OnPurchaseComplete();
        }
    }

    public void NoBuy()
    {
        GameDataManager.GameDatas.action_index = 0;
        GameDataManager.SaveData();
        GameDataManager.GameDatas.home_page_flg = true;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Home");
        return;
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

        GameDataManager.GameDatas.epilogue_flg = false;
        GameDataManager.GameDatas.extra_scenario_go = false;
        GameDataManager.GameDatas.extra_scenario_on = true;

        // The content folder is derived from the id. For example, id "12" gives
        // "extra_scenario_12".
        string folder_name = "extra_scenario_" + m_scenario_id;
        GameDataManager.GameDatas.ExScenarioBuySave();
        GameDataManager.GameDatas.scenario_id = m_scenario_id;
        GameDataManager.GameDatas.extra_scenario_path = folder_name;
        GameDataManager.GameDatas.action_index = 0;
        GameDataManager.SaveData();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Adventure");
    }

    private void OnPurchaseFailed()
    {
        Debug.Log("購入失敗");
        LoadingObj.SetActive(false);

        // Sets extra_scenario_go in memory only, because no SaveData is called on this path before
        // closing.
        GameDataManager.GameDatas.extra_scenario_go = true;
        Close();
    }
}
