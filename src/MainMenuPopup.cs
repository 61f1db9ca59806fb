/*
 * Main menu popup that shows the user id from the start-up JSON and the app version. Each content
 * button opens another popup through PopupController without closing this menu; only
 * OnClickCloseBtn closes it. The privacy button opens a fixed external page with
 * Application.OpenURL, and the top button loads the Home scene directly.
 */
using UnityEngine;
using Alleren.Lib;
using UnityEngine.SceneManagement;

public class MainMenuPopup : LorvitiaBasePopup
{
    /*-----変数定義-----*/

    //メニューコンテンツ
    public UILabel UserIdLbl;
    public UILabel VersionLbl;
    public GameObject TopbtnObj;

    protected override void Start()
    {
        base.Start();
        // The id comes from start_up_json's user.uid, not from GameData.
        UserIdLbl.text = "UserID : " + GameDataManager.start_up_json["user"]["uid"].str;
        VersionLbl.text = "Ver : " + Application.version;
    }

    /*-----メソッド定義-----*/
    //イベント：クローズボタンクリック時
    public void OnClickCloseBtn()
    {
        /*-----処理-----*/
        Close();
    }

    // ====================================================
    // チャプター
    // ====================================================
    public void OnClickChapterBtn()
    {
        // The menu is not closed here, so it stays open under the popup that is called.
        PopupController.CallPopup(PopupController.ePopup.ChapterPopup);
    }
    // ====================================================
    // コレクション
    // ====================================================
    public void OnClickCllectionBtn()
    {
        PopupController.CallPopup(PopupController.ePopup.CollectionPopup);
    }
    // ====================================================
    // 課金ショップ
    // ====================================================
    public void OnClickShopBtn()
    {
        // The shop and support buttons always open the portrait variants of their popups.
        PopupController.CallPopup(PopupController.ePopup.ShopPopup_Portrait);
    }
    // ====================================================
    //名前を変える
    // ====================================================
    public void OnClickChangeNameBtn()
    {
        // Opens the same name-editing popup that MenuPopup's name button calls.
        PopupController.CallPopup(PopupController.ePopup.NameInputPopup);
    }
    // ====================================================
    //言語
    // ====================================================
    public void OnClickLanguageBtn()
    {
        PopupController.CallPopup(PopupController.ePopup.LanguagePopup);
    }
    // ====================================================
    //サポート
    // ====================================================
    public void OnClickSupportBtn()
    {
        PopupController.CallPopup(PopupController.ePopup.SupportPopup_Portrait);
    }
    // ====================================================
    //引き継ぎ
    // ====================================================
    public void OnClickInheritanceBtn()
    {
        // Opens the data-inheritance popup. MessagePopup also routes here after a Facebook token
        // timeout.
        PopupController.CallPopup(PopupController.ePopup.DataInheritancePopup);
    }
    // ====================================================
    // 規約
    // ====================================================
    public void OnClickPrivacyPolicy()
    {
        // The page opens outside the app, and the menu stays open.
        Application.OpenURL ("http://elsatec.jp/otome/sweetromance/privacy.html");
    }

    // ====================================================
    //TOPへ
    // ====================================================
    public void OnClickTop()
    {
        //TOP以外では、TOPへ
        SceneManager.LoadScene ("Home");
    }
}
