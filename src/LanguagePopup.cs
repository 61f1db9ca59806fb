/*
 * Builds a scrollable list of language buttons from the start-up JSON's app.lang keys and switches
 * the locale when one is picked. Start clones a template button once per key, labels each clone
 * with that key's display name from app.available_languages, then destroys the template.
 * OnClickLangBtn recovers the key from the index in the button name. It calls
 * GameDataManager.SelectLang only when a chapter file for that locale exists; otherwise the popup
 * stays open.
 */
using UnityEngine;
using Alleren.Lib;
using System.IO;

public class LanguagePopup : LorvitiaBasePopup
{
    /*-----変数定義-----*/
    public UIScrollView ScrollViewCom;
    public GameObject LangBtnTemplateObj;


    //-----[override 関数]-----
    protected override void Start()
    {
        base.Start();

        BtnContents btnContents = null;
        string numStr = string.Empty;

        JSONObject langList = GameDataManager.start_up_json["app"]["lang"];

        // Button i is named "LangBtn"+i, so OnClickLangBtn can turn the name back into index i of
        // langList.keys.
        for (int ii = 0; ii < langList.list.Count; ++ii) {
            GameObject objLangBtn = Instantiate(LangBtnTemplateObj);
            if (objLangBtn == null) {
                continue;
            }

            numStr = ii.ToString();
            
            objLangBtn.name = "LangBtn" + numStr;
            objLangBtn.transform.parent = ScrollViewCom.transform;
            objLangBtn.transform.localScale = Vector2.one;
            // Buttons are stacked 150 units apart, starting at y=150: index 0 is at 150, index 1
            // at 0 and index 2 at -150.
            objLangBtn.transform.localPosition = new Vector2(0, 150 - (ii * 150));

            btnContents = new BtnContents(objLangBtn, langList.keys[ii]);
            // Linking UIDragScrollView to the scroll view lets a drag that starts on a button
            // still scroll the list.
            btnContents.DragScrollView.scrollView = ScrollViewCom;
        }

        // The template is destroyed only after the loop, because every Instantiate call copies it.
        Destroy (LangBtnTemplateObj);

        // Called after all buttons are parented, so the scroll view is positioned against the
        // finished content.
        ScrollViewCom.ResetPosition ();
    }

    //-----[イベントハンドラ]-----

    //イベント：クローズボタンクリック時
    public void OnClickCloseBtn()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Cancel);
        Close();
    }

    //イベント：言語ボタンクリック時
    public void OnClickLangBtn(GameObject btnObj)
    {
        string comName = btnObj.name;
        if (comName.IndexOf("LangBtn") == -1)
        {
            return;
        }
        //-----[処理]-----------------
        // ボタン名から言語のキーを取得
        string btnNum = comName.Remove(0, 7);
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        // ボタン名から言語のキーを取得
        string key = GameDataManager.start_up_json["app"]["lang"].keys[int.Parse(btnNum)];
        // If no chapter file exists for that locale, only the Decide sound plays and the current
        // language is kept.
        if (File.Exists(GameDataManager.GameDatas.GetChapterPath(key))) {
            
            // 選択したロケールに変更
            GameDataManager.SelectLang(key);
            
            // ポップアップを閉じる
            Close ();
        }
    }


    /*-----ローカルクラス-----*/
    private class BtnContents
    {
        /*-----変数定義-----*/
        public GameObject ContentsObj;
        public UILabel    BtnLbl;
        public UIDragScrollView DragScrollView;

        ///---------------------------------
        ///  コンストラクタ
        ///---------------------------------
        public BtnContents(GameObject obj, string locale)
        {
            // Caches the clone and its drag component, then labels it. locale is a key of
            // app.lang, and its display text is looked up under the same key in
            // app.available_languages.
            ContentsObj = obj;

            Transform tra = obj.transform;
            DragScrollView = tra.GetComponent<UIDragScrollView> ();

            // テキスト
            BtnLbl = tra.Find("Label").GetComponent<UILabel>();
            BtnLbl.text = GameDataManager.start_up_json["app"]["available_languages"][locale].str;
        }

        ///---------------------------------
        ///  表示状態ステータス
        ///---------------------------------
        public bool Visible
        {
            get { return ContentsObj.activeInHierarchy; }
            set { ContentsObj.SetActive(value); }
        }
    }
}
