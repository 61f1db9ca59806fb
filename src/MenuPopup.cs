/*
 * In-game menu popup that also sets the screen orientation. Awake shows the portrait/landscape
 * toggle only in PORTRAIT_AND_LANDSCAPE mode, highlights the current orientation's button, labels
 * the language button, and moves the news button into the recommend slot when recommendations are
 * off. Button textures come from CommonResourceManager keys, with a shared fallback image when a
 * key has none. Link buttons pass a URL, looked up by label key, to TestViewPopup. The two
 * orientation buttons act only when they change the setting, and then close the menu.
 */
using UnityEngine;
using System.Collections;
using Alleren.Lib;

public class MenuPopup : LorvitiaBasePopup
{
    // ----- 外部で設定するオブジェクト -----
    public UITexture PortraitBtnTex;
    public UITexture LandscapeBtnTex;
    public UILabel LanguageBtnLbl;
    public GameObject ScreenOrientationContents;
    public Transform NewsBtnTra;
    public Transform RecommendBtnTra;


    // ----- ボタンキー -----
    public string portrait_btn_enable_key   = "button/portrait_btn_enable.png";
    public string portrait_btn_disable_key  = "button/portrait_btn_disable.png";
    public string landscape_btn_enable_key  = "button/landscape_btn_enable.png";
    public string landscape_btn_disable_key = "button/landscale_btn_disable.png";
    public string btn_enable_key            = "button/common_btn_off.png";
    public string btn_disable_key           = "button/common_btn_disable.png";
    
    
    protected override void Awake()
    {
        base.Awake();

		// The orientation toggle appears only in PORTRAIT_AND_LANDSCAPE mode; in other modes it is
		// hidden and its textures are never set.
		if( NoahSystemManager.Instance.OrientationMode != NoahSystemManager.eOrientationMode.PORTRAIT_AND_LANDSCAPE )
		{
			ScreenOrientationContents.SetActive (false);
		}
		else
		{
            // When screen_portrait is true, the portrait button gets its enabled image and
            // landscape its disabled one. When it is false, the reverse.
            if (GameDataManager.GameDatas.screen_portrait)
            {
                PortraitBtnTex.mainTexture = getEnableBtnTex(this.portrait_btn_enable_key);
                LandscapeBtnTex.mainTexture = getDisableBtnTex(this.landscape_btn_disable_key);
            }
            else
            {
                PortraitBtnTex.mainTexture = getDisableBtnTex(this.portrait_btn_disable_key);
                LandscapeBtnTex.mainTexture = getEnableBtnTex(this.landscape_btn_enable_key);
            }
        }

        // select_lang must be a key of app.available_languages, the same object LanguagePopup
        // reads display names from.
        LanguageBtnLbl.text = GameDataManager.start_up_json["app"]["available_languages"][GameDataManager.GameDatas.select_lang].str;

        // When RecommendFlag is false, the news button takes the recommend button's position and
        // the recommend button is hidden.
        if (!GameDataManager.RecommendFlag)
        {
            NewsBtnTra.localPosition = RecommendBtnTra.localPosition;
            RecommendBtnTra.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// 画面方向影響のないボタン画像を取得.
    /// </summary>
    private Texture2D getEnableBtnTex(string key)
    {
        // If the orientation-specific key gives no texture, the generic enabled image
        // btn_enable_key is used instead.
        Texture2D btnTex = CommonResourceManager.GetTexture(key);
        if (btnTex == null)
        {
            btnTex = CommonResourceManager.GetTexture(btn_enable_key);
        }
        return btnTex;
    }

    /// <summary>
    /// 画面方向影響あるボタン画像を取得.
    /// </summary>
    private Texture2D getDisableBtnTex(string key)
    {
        // Same fallback as getEnableBtnTex, but with the generic disabled image btn_disable_key.
        Texture2D btnTex = CommonResourceManager.GetTexture(key);
        if (btnTex == null)
        {
            btnTex = CommonResourceManager.GetTexture(btn_disable_key);
        }
        return btnTex;
    }

	public void OnClickCloseBtn()
	{
		m_pSoundMng.PlaySe(SoundManager.eSe.Cancel);
		Close();
	}

	/// <summary>
	/// 垂直レイアウト選択ボタン
	/// </summary>
	public void OnClickSO_PortraitBtn()
	{
		m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

		// Acts only when landscape is current. It swaps both textures, saves portrait through
		// SetScreenOrientation and closes. Tapping the already active button only plays the sound.
		if (!GameDataManager.GameDatas.screen_portrait)
		{
			PortraitBtnTex.mainTexture = getEnableBtnTex(this.portrait_btn_enable_key);
			LandscapeBtnTex.mainTexture = getDisableBtnTex(this.landscape_btn_disable_key);

            GameDataManager.SetScreenOrientation(true);

            Close();
		}
	}
	//水平レイアウト選択ボタン
	public void OnClickSO_LandscapeBtn()
	{
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        // Mirror of the portrait button: it acts only when portrait is current and saves false.
        if (GameDataManager.GameDatas.screen_portrait)
		{
			PortraitBtnTex.mainTexture = getDisableBtnTex(this.portrait_btn_disable_key);
			LandscapeBtnTex.mainTexture = getEnableBtnTex(this.landscape_btn_enable_key);

            GameDataManager.SetScreenOrientation(false);

            Close();
		}
	}

    /// <summary>
    ///  ニュースボタンクリック時
    /// </summary>
    public void OnClickNewsBtn()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        // リソースを取得
        Hashtable param = new Hashtable();
        // The URL text comes from the "news_url" label, and TestViewPopup reads it from the "url"
        // key.
        param.Add("url", CommonResourceManager.GetLabelText("news_url"));

        // WebViewを表示する
        PopupController.CallPopup(PopupController.ePopup.TestViewPopup, param);
    }

    /// <summary>
    ///  おすすめボタンクリック時
    /// </summary>
    public void OnClickRecommendBtn()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        // リソースを取得
        Hashtable param = new Hashtable();
        param.Add("url", CommonResourceManager.GetLabelText("recommend_url"));

        // WebViewを表示する
        PopupController.CallPopup(PopupController.ePopup.TestViewPopup, param);
    }

    /// <summary>
    /// ヘルプボタンクリック時
    /// </summary>
    public void OnClickHelpBtn()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        // リソースを取得
        Hashtable param = new Hashtable();
        param.Add("url", CommonResourceManager.GetLabelText("help_url"));

        // WebViewを表示する
        PopupController.CallPopup(PopupController.ePopup.TestViewPopup, param);
    }

	/// <summary>
	/// 名前変更ボタンクリック時
	/// </summary>
	public void OnClickdNameEditBtn()
	{
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        PopupController.CallPopup(PopupController.ePopup.NameInputPopup);
    }

	/// <summary>
	/// アカウント連携ボタンクリック時
	/// </summary>
	public void OnClickAccountBtn()
	{
        // Only the sound plays, and no popup or request follows.
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);
    }

	/// <summary>
	/// 設定ボタンクリック時
	/// </summary>
	public void OnClickSettingBtn()
	{
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        // The settings popup variant follows the saved orientation flag.
        if (GameDataManager.GameDatas.screen_portrait){
			PopupController.CallPopup(PopupController.ePopup.SettingPopup_Portrait);
		}else{
			PopupController.CallPopup(PopupController.ePopup.SettingPopup_Landscape);
		}
		
	}

	//アプリ情報ボタンクリック時
	public void OnClickAppInfoBtn()
	{
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        // This button opens LanguagePopup, the same popup the language list uses.
        PopupController.CallPopup(PopupController.ePopup.LanguagePopup);
    }

    //プライバシーポリシー
    public void OnClickPolicyBtn()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        // リソースを取得
        Hashtable param = new Hashtable();
        // Same pattern as the news button, using the "policy_url" label.
        param.Add("url", CommonResourceManager.GetLabelText("policy_url"));

        // WebViewを表示する
        PopupController.CallPopup(PopupController.ePopup.TestViewPopup, param);
    }
}
