/*
 * Message popup whose OK button does one thing, chosen from GameData flags. Initialize takes the
 * text and an optional callback from the args table before Start shows them. Start labels the
 * button with the localized home-button text when next_chapter_flg is set, and "OK" otherwise. On
 * OK, the first true flag among force_update, next_chapter_flg, error_flg and facebook_token_out
 * picks the action. Only the error case and the plain case run the callback.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;

public class MessagePopup : LorvitiaBasePopup
{
	/*-----変数定義-----*/
	public UILabel MessageLbl;
	public UILabel BtnLbl;
    public GameObject OKBtnObj;
    public GameObject BtnMarkObj;

	string m_pMessageText;
	System.Action m_pOkBtnCallback;

	Color m_pBgColor;

    private GameData m_pGameData;

    /*-----メソッド定義-----*/
    //引数を取得
    public override void Initialize(Hashtable args)
	{
		// An absent key reads as null from a Hashtable, so a missing message leaves the label
		// empty and a missing callback stays null.
		m_pMessageText = (string)args["message_text"];
		m_pOkBtnCallback = (System.Action)args["ok_btn_callback"];
	}

	//イベント：初期化時
	protected override void Start()
    {
		base.Start();
        BtnMarkObj.SetActive(false);
        m_pGameData = GameDataManager.GameDatas;

        MessageLbl.text = m_pMessageText;

        if (m_pGameData.next_chapter_flg)
        {   //次のチャピターへ
            OKBtnObj.SetActive(true);
            BtnMarkObj.SetActive(true);
            string strBtn = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["label_home_btn"].str;
            // Regex.Unescape turns escape sequences in the JSON text, such as \n, into real
            // characters.
            strBtn = Regex.Unescape(strBtn);
            BtnLbl.text = strBtn;
        }
        else
        {   //okだけ
            OKBtnObj.SetActive(true);
            BtnLbl.text = "OK";
            BtnMarkObj.SetActive(false);
        }
    }

    //イベント：OKボタンクリック時
    public void OnClickOKBtn()
	{

        if (m_pGameData.force_update)
        {
            // force_update keeps the popup open, so each tap only opens the fixed store link
            // again.
            Application.OpenURL("https://play.google.com/store/apps/details?id=jp.oblarex.c01a002");
        }
        else if (m_pGameData.next_chapter_flg)
        {
            //次のチャピターへ
            m_pGameData.next_chapter_flg = false;
            // Clears the next-chapter flag and sets home_page_flg before the Home scene loads.
            m_pGameData.home_page_flg = true;
            SceneManager.LoadScene("Home");
        }
        else if (m_pGameData.error_flg)
        {
            if (m_pOkBtnCallback != null)
            {
                m_pOkBtnCallback();
            }
            // In the error case the callback runs and then the app quits; Close is never called.
            Application.Quit();
        }
        else if (m_pGameData.facebook_token_out)
        {
            // The flag is cleared and saved first so it does not pick this branch again. This
            // popup itself is not closed.
            m_pGameData.facebook_token_out = false;
            GameDataManager.SaveData();

            PopupController.CallPopup(PopupController.ePopup.DataInheritancePopup);

        }
        else
        {
            if (m_pOkBtnCallback != null)
            {
                m_pOkBtnCallback();
            }
            Close();
        }
	}
}
