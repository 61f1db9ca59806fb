/*
 * Drives the in-story menu panel. It slides the menu window between a closed and an open height,
 * and closes it again after MenuOpenTime idle seconds. Each frame it polls
 * GameDataManager.GameDatas to keep the heart labels and the extra-scenario button current. Button
 * handlers open popups through PopupController and do nothing while the window is sliding. The
 * home button sends a route_update request, and CallBack then saves and loads the Home scene.
 */
using Alleren.Lib;
using System.Collections;
using UnityEngine;

public class MenuContentsCtrl : MonoBehaviour
{

    public Transform MenuWindowTra;
    /// <summary>
    /// Local y of the closed window; Start places the window here.
    /// </summary>
    public float MenuWindowDefHeight;
    /// <summary>
    /// Local y of the open window. Opening subtracts from y and clamps at this value, so it must
    /// lie below MenuWindowDefHeight for the slide to show.
    /// </summary>
    public float MenuWindowOpenHeight;
    public UITexture MenuBtnNewMarkTex;
    public UILabel MaxStaminaLbl;
    public UILabel StaminaLbl;
    public UILabel ExHeartLbl;

    public GameObject ShopBtnObj;
    public GameObject NewsObj;
    public GameObject SupportObj;
    public GameObject ExScenarioBtnObj;

    /// <summary>
    /// Slide speed in local units per second, scaled by Time.deltaTime; at 100 and a 0.02 s frame,
    /// the window moves 2 units.
    /// </summary>
    public float MoveSpeed = 100.0f;
    /// <summary>
    /// Seconds the menu may stay open without a click before Update closes it through
    /// OnClickMenuBtn.
    /// </summary>
    public float MenuOpenTime = 5.0f;

    public UITexture MenuBgTex;

    public GameObject LoadPopup;

    bool m_bIsOpen;
    /// <summary>
    /// True while a slide is in progress; most click handlers return early while it is set.
    /// </summary>
    bool m_bIsMove;
    Vector2 m_vCurPos;

    SoundManager m_pSoundMng;
    float m_fCurMenuCloseTimer;

    /// <summary>
    /// Last values written to the heart labels; Update compares them with GameData and rewrites a
    /// label only when its value changed.
    /// </summary>
    int m_sPrevStamina;
    int m_sPrevExStamina;
    Texture2D m_pMuteBtnOffImg;
    Texture2D m_pMuteBtnOnImg;

    string m_pShopBtnText;

    float m_fPrevGoodFeeling;
    float m_fGoodFeelingMax;


    GameData m_pGameData;

    #region LifeCycle

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps the language handler registered only
    /// while the object is enabled.
    /// </summary>
    private void OnEnable()
    {
        // Set delegate for when language changes
        CommonResourceManager.Instance.ChangeLanguage += OnChangeLanguage;
    }

    private void OnDisable()
    {
        // Remove delegate for when language changes
        CommonResourceManager.Instance.ChangeLanguage -= OnChangeLanguage;
    }

    private void OnChangeLanguage()
    {
        // Update Shop button txt
        m_pShopBtnText = CommonResourceManager.GetLabelText("label_shop_btn");

        // Update UI text
        StaminaLbl.text = m_sPrevStamina.ToString();
        ExHeartLbl.text = "+" + m_sPrevExStamina.ToString();
    }

    void Start()
    {
        ExScenarioBtnObj.SetActive(false);
        LoadPopup.SetActive(false);
        m_bIsOpen = false;
        m_vCurPos = MenuWindowTra.localPosition;
        // The menu starts closed: only y is forced to the closed height, while x and z stay as
        // placed.
        m_vCurPos.y = MenuWindowDefHeight;
        MenuWindowTra.localPosition = m_vCurPos;
        m_pSoundMng = SoundManager.Instance;

        m_pGameData = GameDataManager.GameDatas;

        m_sPrevStamina = m_pGameData.tap_stamina;
        m_sPrevExStamina = m_pGameData.extra_tap_stamina;

        m_pShopBtnText = CommonResourceManager.GetLabelText("label_shop_btn");

        StaminaLbl.text = m_sPrevStamina.ToString();

        ExHeartLbl.text = "+" + m_sPrevExStamina.ToString();
        MaxStaminaLbl.text = "/ " + GameDataManager.start_up_json["app"]["heart_max"].ToString();


    }

    void Update()
    {
        // Each G key press raises special_branch by one, and RouteUpdate later sends it as
        // "enjoyment".
        if (Input.GetKeyDown(KeyCode.G))
        {
            m_pGameData.special_branch++;
        }

        if (m_bIsMove)
        {
            m_vCurPos = MenuWindowTra.localPosition;

            // Opening subtracts from y and closing adds to it; each direction clamps at its target
            // height, which ends the slide.
            if (m_bIsOpen)
            {
                m_vCurPos.y -= MoveSpeed * Time.deltaTime;
                if (m_vCurPos.y < MenuWindowOpenHeight)
                {
                    m_vCurPos.y = MenuWindowOpenHeight;
                    m_bIsMove = false;
                }

            }
            else
            {
                m_vCurPos.y += MoveSpeed * Time.deltaTime;

                if (m_vCurPos.y > MenuWindowDefHeight)
                {
                    m_vCurPos.y = MenuWindowDefHeight;
                    m_bIsMove = false;
                }
            }

            MenuWindowTra.localPosition = m_vCurPos;

        }
        else
        {
            // The close timer runs only while the window is open and not moving, so slide time
            // does not count toward MenuOpenTime.
            if (m_bIsOpen)
            {
                m_fCurMenuCloseTimer += Time.deltaTime;
                if (m_fCurMenuCloseTimer >= MenuOpenTime)
                {
                    OnClickMenuBtn();
                }
            }
        }

        if (m_sPrevStamina != m_pGameData.tap_stamina)
        {
            m_sPrevStamina = m_pGameData.tap_stamina;
            StaminaLbl.text = m_sPrevStamina.ToString();
        }

        if (m_sPrevExStamina != m_pGameData.extra_tap_stamina)
        {
            m_sPrevExStamina = m_pGameData.extra_tap_stamina;
            ExHeartLbl.text = "+" + m_sPrevExStamina.ToString();
        }

        //追加シナリオ
        if (GameDataManager.GameDatas.extra_scenario_go)
        {
            // The button is shown only when extra_scenario_go is true and extra_scenario_continue
            // is false, and its state is reapplied every frame.
            if (!GameDataManager.GameDatas.extra_scenario_continue)
            {
                ExScenarioBtnObj.SetActive(true);
            }
            else
            {
                ExScenarioBtnObj.SetActive(false);
            }
        }
        else
        {
            ExScenarioBtnObj.SetActive(false);
        }

    }

    #endregion

    public void OnClickMenuBtn()
    {
        // Chapter window is moving, don't continue
        if (m_bIsMove) { return; }

        // Flips the target state and starts the slide; the guard above ignores further clicks
        // until the slide ends.
        m_bIsOpen = !m_bIsOpen;
        m_bIsMove = true;
        m_fCurMenuCloseTimer = 0.0f;

        // MESSE1 plays on opening and MESSE2 on closing.
        m_pSoundMng.PlaySe(m_bIsOpen ? SoundManager.eSe.MESSE1 : SoundManager.eSe.MESSE2);
    }

    /// <summary>
    /// Shows LoadPopup and sends the route update; the move to Home happens in CallBack once the
    /// request answers.
    /// </summary>
    public void OnClickHomeBtn()
    {
        // Chapter window is moving, don't continue
        if (m_bIsMove) { return; }

        LoadPopup.SetActive(true);

        RouteUpdate();

    }

    public void OnClickScreenShotBtn()
    {

    }

    public void OnClickCollectionBtn()
    {
        // Chapter window is moving, don't continue
        if (m_bIsMove) { return; }

        PopupController.CallPopup(PopupController.ePopup.CollectionPopup);

        // OnClickMenuBtn toggles, so this closes the menu when it is open but opens it when it was
        // closed.
        OnClickMenuBtn();
    }

    public void OnClickShopBtn()
    {
        // Chapter window is moving, don't continue
        if (m_bIsMove) { return; }

        PopupController.CallPopup(PopupController.ePopup.ShopPopup_Portrait);

        OnClickMenuBtn();
    }

    public void OnClickExtraScenarioBuy()
    {
        // Chapter window is moving, don't continue
        if (m_bIsMove) { return; }
        //追加シナリオ課金できるかどうか

        //エンディング後は追加シナリオ課金できなく
        //課金ポップアップが出現する
        if (m_pGameData.epilogue_flg)
        {
            PopupController.CallPopup(PopupController.ePopup.EpiloguePopup);
        }
        else
        {
            PopupController.CallPopup(PopupController.ePopup.ExtraScenarioBuyPopup);
        }

        // These handlers toggle only when the menu is open, so a closed menu stays closed.
        if(m_bIsOpen)
            OnClickMenuBtn();
    }

    public void OnClickSupportBtn()
    {
        // Chapter window is moving, don't continue
        if (m_bIsMove) { return; }

        PopupController.CallPopup(PopupController.ePopup.SupportPopup_Portrait);

        if (m_bIsOpen)
            OnClickMenuBtn();
    }

    public void OnClickChapterBtn()
    {
        // Chapter window is moving, don't continue
        if (m_bIsMove) { return; }

        PopupController.CallPopup(PopupController.ePopup.ChapterPopup);

        if(m_bIsOpen)
        OnClickMenuBtn();
    }

    #region API

    /// <summary>
    /// Builds the route_update form from GameData and hands it to a ServerRequest component on a
    /// new GameObject; the answer comes back through CallBack.
    /// </summary>
    void RouteUpdate()
    {
        var requestObj = new GameObject("user_route_update");
        var request = requestObj.AddComponent<ServerRequest>();
        request.ApiCallback += CallBack;
        var data = new WWWForm();
        // Route "4" is played as "7" or "8"; the server knows it as "4".
        string route_id = m_pGameData.route_id == "7" || m_pGameData.route_id == "8" ? "4" : m_pGameData.route_id;

        // In the main story, the current scenario and line are sent together with is_finished 0
        // and the app version. In an extra scenario, scenario_id and line carry the saved
        // main-story position, and the extra_ fields carry the current one.
        if (!m_pGameData.extra_scenario_on)
        {
            data.AddField("app_id", GameDataManager.GameDatas.app_number);
            data.AddField("route_id", route_id);
            data.AddField("chapter_id", m_pGameData.chapter_index);
            data.AddField("scenario_id", m_pGameData.scenario_id);
            data.AddField("line", m_pGameData.action_index.ToString());

            // The receipt field is added only when a receipt string is present.
            if(m_pGameData.purchase_receipt != null)
                data.AddField("purchase_receipt", m_pGameData.purchase_receipt);

            data.AddField("heart", m_pGameData.tap_stamina);
            data.AddField("extra_heart", m_pGameData.extra_tap_stamina);
            data.AddField("enjoyment", m_pGameData.special_branch);
            data.AddField("is_finished", 0);
            data.AddField("uid", GameDataManager.GameDatas.user_id);
            data.AddField("language", m_pGameData.select_lang);
            data.AddField("os", SystemInfo.operatingSystem);
            data.AddField("version", Application.version);
        }
        else
        {
            data.AddField("app_id", GameDataManager.GameDatas.app_number);
            data.AddField("route_id", route_id);
            data.AddField("chapter_id", m_pGameData.chapter_index);
            data.AddField("scenario_id", m_pGameData.save_scenario_id);
            data.AddField("line", m_pGameData.save_action_index.ToString());
            data.AddField("extra_scenario_id", m_pGameData.scenario_id);
            data.AddField("extra_line", m_pGameData.action_index);

            if (m_pGameData.purchase_receipt != null)
                data.AddField("purchase_receipt", m_pGameData.purchase_receipt);

            data.AddField("heart", m_pGameData.tap_stamina);
            data.AddField("extra_heart", m_pGameData.extra_tap_stamina);
            data.AddField("enjoyment", m_pGameData.special_branch);

            data.AddField("uid", GameDataManager.GameDatas.user_id);
            data.AddField("language", m_pGameData.select_lang);
            data.AddField("os", SystemInfo.operatingSystem);
        }

        request.SetParam(ServerRequest.eApi.route_update, data);
    }


    void CallBack(ServerRequest.eApi apiType, JSONObject json)
    {

        
        // A null json means no usable answer, and the loading popup is hidden. If start-up data
        // was never loaded, a network error message is shown. Otherwise the game still saves and
        // returns to Home.
        if (json == null)
        {
            LoadPopup.SetActive(false);

            if (GameDataManager.start_up_json == null)
            {
                Debug.Log("First Download Failed!!!");

                System.Collections.Hashtable setHash = new System.Collections.Hashtable();
                setHash.Add("message_text","Network communication error...");

                PopupController.CallPopup(PopupController.ePopup.MessagePopup, setHash);
            }
            else
            {
                GameDataManager.SaveData();
                m_pGameData.home_page_flg = true;
                UnityEngine.SceneManagement.SceneManager.LoadScene("Home");
            }
            
        }
        else
        {
            if(m_pGameData.route_id == "1" && !m_pGameData.read_prologue)
            {
                m_pGameData.read_prologue = false;
                GameDataManager.SaveData();
            }
            
            // On success, data is saved and home_page_flg is set before Home is loaded.
            GameDataManager.SaveData();
            m_pGameData.home_page_flg = true;
            UnityEngine.SceneManagement.SceneManager.LoadScene("Home");
        }
    }
    #endregion
}
