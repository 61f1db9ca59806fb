/*
 * Holds the player's saved state as one serializable object: settings, heart counts, the current
 * reading position in route, chapter and scenario, and a slot for parking that position during an
 * extra scenario. The constructor fills the defaults and picks a language code from the device
 * language. GetChapterPath turns route, chapter and language into a local folder path.
 * ExScenarioBuySave either copies the reading position into the save_* fields or copies it back,
 * depending on extra_scenario_on. DayRecoveryCheck sends a time request whose reply goes to
 * HeartRecoveryCheck, which applies server-forced heart refills, reports them through
 * RecoveryServerPush, or raises a login-expired popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The attribute marks the type as serializable, so its public fields are the state that gets
/// stored and restored with it; fields the constructor leaves unset keep the C# defaults (null, 0,
/// false).
/// </summary>
[Serializable]
public class GameData
{
    /// <summary>
    /// Starts at 0 in the constructor; nothing in this class changes it.
    /// </summary>
    public int video_ad_count;

    /// <summary>
    /// screen portrait or not.
    /// </summary>
    /// <value><c>true</c> if portrait; otherwise, <c>false</c>.</value>
    public bool screen_portrait;

    /// <summary>
    /// アプリID
    /// </summary>
    public string app_number;

    /// <summary>
    /// 解放後初起動かどうか
    /// </summary>
    /// <value><c>true</c> if install first day; otherwise, <c>false</c>.</value>
    public bool install_first_day;

    /// <summary>
    /// プロローグ読んだかどうか
    /// </summary>
    /// <value><c>true</c> if read prologue; otherwise, <c>false</c>.</value>
    public bool read_prologue;
    /// <summary>
    /// チュートリアル読んだかどうか
    /// </summary>
    /// <value><c>true</c> if read tutorial; otherwise, <c>false</c>.</value>
    public bool read_tutorial;
    /// <summary>
    /// 初回のみルート選択させる
    /// </summary>
    public bool read_route;


    /// <summary>
    /// BGMのオンオフ
    /// </summary>
    public bool sound_mute;
    /// <summary>
    /// The constructor sets this and the next two volumes to 0.5 with one chained assignment.
    /// </summary>
    public double bgm_volume;
    public double se_volume;

    public double voice_volume;


    /// <summary>
    /// ユーザーのID
    /// </summary>
    public string user_id;

    /// <summary>
    /// ユーザの苗字
    /// </summary>
    public string user_last_name;

    /// <summary>
    /// ユーザの名前
    /// </summary>
    public string user_first_name;

    /// <summary>
    /// 言語設定
    /// </summary>
    public string select_lang;

    /// <summary>
    /// メインハートの数（-1）=>(null or 未取得)
    /// </summary>
    public int tap_stamina;

    /// <summary>
    /// 拡張ハート
    /// </summary>
    public int extra_tap_stamina;

    
    
    /// <summary>
    /// ハート切れしてる数（回復ペナルティ用）
    /// </summary>
    public int heart_shortage_count;



    /// <summary>
    /// 起動時に取得したJson文字列
    /// </summary>
    public string start_up_json_str;

    /// <summary>
    /// 回想アイテム解放リスト
    /// </summary>
    public List<string> release_album_list;

    /// <summary>
    /// ニュースアイテム解放リスト
    /// </summary>
    public List<string> release_news_list;

    /// <summary>
    /// 特異点ID
    /// </summary>
    public int special_branch;

    /// <summary>
    /// 特異点の最大数
    /// </summary>
    public int max_special_branch;

    /// <summary>
    /// 読んでいるルートID
    /// </summary>
    public string route_id;

    /// <summary>
    /// 読んでいるチャプターID
    /// </summary>
    public int chapter_index;

    /// <summary>
    /// 読んでいるアクションID
    /// </summary>
    public int action_index;

    /// <summary>
    /// 読んでいるシナリオタイプ
    /// </summary>
    public string scenario_type;

    /// <summary>
    /// 読んでいるシナリオID
    /// </summary>
    public string scenario_id;
    
    /// <summary>
    /// 直前の背景ファイル名
    /// </summary>
    public string prev_bg_file_name;

    /// <summary>
    /// 直前のBGMファイル名
    /// </summary>
    public string prev_bgm_file_name;

    /// <summary>
    /// 直前の立ち絵ファイル名
    /// </summary>
    public string prev_chara_file_name;

    /// <summary>
    /// The constructor allocates three slots, each null until set elsewhere.
    /// </summary>
    public string[] prev_chara_file_names;
    /// <summary>
    /// アプリのビルドバージョン
    /// </summary>
    public int app_build_version;

    /// <summary>
    /// ルート関連のビルドバージョン
    /// </summary>
    public int route_build_version;

    /// <summary>
    /// バージョンアップするルートのリスト
    /// </summary>
    public List<string> route_version_up_list;

    /// <summary>
    /// Chartboostの特定タイミングで呼ぶカウンタ
    /// </summary>
    public int chartboost_timing_cnt;
    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    public string message_log;


    /// <summary>
    /// エクストラシナリオ
    /// </summary>
    public bool extra_scenario_on;

    /// <summary>
    /// The constructor sets this to 20.
    /// </summary>
    public int extra_scenario_stamina;
    /// <summary>
    /// The save_* fields form the slot that ExScenarioBuySave fills from the current reading
    /// position and later copies back.
    /// </summary>
    public string save_route_id;
    public int save_chapter_index;

    public string save_scenario_id;

    public int save_action_index;

    public string save_bg_file_name;
    public string save_chara_file_name;
    /// <summary>
    /// The constructor does not assign this, so it stays null until set elsewhere.
    /// </summary>
    public string purchase_receipt;

    /// <summary>
    /// エクストラシナリオ中、読んでいるシナリオのpath
    /// </summary>
    /// <value>The extra scenario path.</value>
    public string extra_scenario_path;

    /// <summary>
    /// エクストラシナリオ中かどうか、会話読み込みでのみ使用。
    /// </summary>
    /// <value><c>true</c> if extra scenario continue; otherwise, <c>false</c>.</value>
    public bool extra_scenario_continue;


    /// <summary>
    /// エクストラシナリオ中どうか
    /// </summary>
    /// <value><c>true</c> if extra scenario go; otherwise, <c>false</c>.</value>
    public bool extra_scenario_go;

    /// <summary>
    /// 拡張機能（塾）のフラグ
    /// 立っている場合、オプションにて拡張機能ボタンが表示される
    /// </summary>
    /// <value><c>true</c> if extra collection start; otherwise, <c>false</c>.</value>
    public bool extra_collection_start;
    /// <summary>
    /// マジのホーム画面からルート選択したかどうか
    /// </summary>
    public bool home_page_flg;
    /// <summary>
    /// 次章があるルートかどうか（最大チャプターを返すAPIで判定）、行為区切りの章から次の章に行くときに使用
    /// </summary>
    public bool next_chapter_flg;
    /// <summary>
    /// 時刻確認時のServerTimestamp
    /// </summary>
    public string ServerTimeStamp;

    /// <summary>
    /// デイリー回復用の変数
    /// </summary>
    public string daily_recovery_time;
    /// <summary>
    /// ログインボーナス取得日用の変数
    /// </summary>
    public DateTime last_recovery_time;


    /// <summary>
    /// The constructor gives this a fixed moment in the past.
    /// </summary>
    public DateTime next_recovery_time_on; 
    /// <summary>
    /// APP更新の際の強制ハート回復フラグ
    /// 範囲外へのハート加減を防ぐ
    /// </summary>
    public bool force_update;
    /// <summary>
    /// デイリーレビューの為の変数
    /// </summary>
    public bool review_daily_flg;

    /// <summary>
    /// exポイントによるレビュー経過回数（例：35exptをトリガーにした時のkeycount、該当回数の最大値）
    /// </summary>
    public int review_counts;

    /// <summary>
    /// レビューが終了したかどうか（リプライ済み）
    /// </summary>
    public bool review_end;

    /// <summary>
    /// 消費ハートペナルティ カウンタ（押し付けリーダー）
    /// </summary>
    public int consumption_heart;

    /// <summary>
    /// False by default; HeartRecoveryCheck clears it again whenever the server forces a main-heart
    /// refill.
    /// </summary>
    public bool lead_present_flg;

    public bool error_flg;

    public bool epilogue_flg;

    /// <summary>
    /// HeartRecoveryCheck sets this when the time reply reports fb_linked as 1 and fb_logged_in as
    /// 0, and saves at once.
    /// </summary>
    public bool facebook_token_out;

    /// <summary>
    /// 現在読んでいるシナリオAのテキストタグインデックス（＝読んだ数）
    /// </summary>
    public int now_scenario_text_tag_cnt;

    /// <summary>
    /// This counter and the next start at zero in the constructor.
    /// </summary>
    public int scenario_progress_cnt;

    public int now_chapter_text_tag_cnt;


    /// <summary>
    /// Reads a singleton's default screen orientation and Application.systemLanguage, so it needs
    /// the Unity runtime and that manager instance. Fields left unassigned here, such as user_id,
    /// special_branch and purchase_receipt, keep their C# defaults.
    /// </summary>
    public GameData()
    {
        video_ad_count = 0;
        //デフォルトの画面縦横は端末依存
        screen_portrait = NoahSystemManager.Instance.DefaultScreenOrientation == NoahSystemManager.eDefaultScreenOrientation.PORTRAIT;

        read_prologue = false;
        read_tutorial = false;
        force_update = false;

        install_first_day = false;

        // A fixed moment in the past, so it is earlier than any current time.
        last_recovery_time = new DateTime(1995, 11, 3, 1, 0, 0);

        // Fixed default sent as app_id in both server requests below.
        app_number = "c01a002";
        sound_mute = false;

        bgm_volume = se_volume = voice_volume = 0.5f;

        //メインストーリー始動ハートは（ー１じゃ）いけん気がするうう
        tap_stamina = -1;
        // tap_stamina is -1 for "not yet obtained", unlike the extra hearts, which start at a real
        // count of 0.
        extra_tap_stamina = 0;

        // Both lists are created empty so callers can Add to them without a null check.
        release_album_list = new List<string>();
        release_news_list = new List<string>();
        // The starting position is route "1", chapter 1, action 0, scenario "1". GetChapterPath
        // forces chapter folder 1 whenever route_id is "1" anyway.
        route_id = "1"; // 依存ID
        action_index = 0;
        chapter_index = 1;
        scenario_id = "1";
        prev_bg_file_name = prev_bgm_file_name;
        prev_chara_file_name = prev_chara_file_name;
        // Three entries, all null until assigned.
        prev_chara_file_names = new string[3];
        start_up_json_str = string.Empty;
        home_page_flg = false;
        extra_scenario_continue = false;
        extra_scenario_go = false;
        // The constructor sets 20 here, so the stamina starts at a non-zero value.
        extra_scenario_stamina = 20;
        ServerTimeStamp = string.Empty;
        daily_recovery_time = string.Empty; 
        // Another fixed past moment, like last_recovery_time.
        next_recovery_time_on = new DateTime(1995, 2, 14, 1, 1, 1);
        consumption_heart = 0;
        review_counts = 0;
        review_daily_flg = false;
        review_end = false;
        lead_present_flg = false;
        error_flg = false;
        epilogue_flg = false;
        facebook_token_out = false;

        now_scenario_text_tag_cnt = 0;
        scenario_progress_cnt = 0;
        now_chapter_text_tag_cnt = 0;

        // Maps the device language to the code used as the last folder segment in GetChapterPath
        // and as the key into the start-up JSON "lang" table; for example,
        // SystemLanguage.ChineseTraditional gives "zh-tw".
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Japanese:
                select_lang = "ja";
                break;
            case SystemLanguage.English:
                select_lang = "en";
                break;
            case SystemLanguage.Portuguese:
                select_lang = "pt";
                break;
            case SystemLanguage.ChineseSimplified:
                select_lang = "zh-cn";
                break;
            case SystemLanguage.ChineseTraditional:
                select_lang = "zh-tw";
                break;
            case SystemLanguage.Korean:
                select_lang = "ko";
                break;
            case SystemLanguage.Italian:
                select_lang = "it";
                break;
            case SystemLanguage.French:
                select_lang = "fr";
                break;
            case SystemLanguage.German:
                select_lang = "de";
                break;
            case SystemLanguage.Russian:
                select_lang = "ru";
                break;
            case SystemLanguage.Greek:
                select_lang = "el";
                break;
            case SystemLanguage.Spanish:
                select_lang = "es";
                break;
            case SystemLanguage.Arabic:
                select_lang = "ar";
                break;
            // Any language not listed above, for example SystemLanguage.Dutch, falls back to "en".
            default:
                select_lang = "en";
                break;
        }

        heart_shortage_count = 0;

        app_build_version = 0;
        route_build_version = 0;

        // Created empty, like the release lists.
        route_version_up_list = new List<string>();


        message_log = string.Empty;

        // scenario_type has no earlier assignment in the constructor, so this check always sets it
        // to "scenario".
        if (scenario_type == null)
        {
            scenario_type = "scenario";
        }
    }

    /// <summary>
    /// 現在読んでいるシナリオのフォルダ（.mom）までのPATHを返す
    /// </summary>
    /// <returns>The chapter path.</returns>
    public string GetChapterPath()
    {
        // Route "1" always reads chapter folder 1, whatever chapter_index holds; other routes use
        // chapter_index as is.
        int local_chapter_index;
        if (this.route_id == "1")
        {
            local_chapter_index = 1;
        }
        else
        {
            local_chapter_index = this.chapter_index;
        }

        // Example: with persistentDataPath P, route_id "3", chapter_index 2 and select_lang "ja",
        // the result is "P/routes/3/chapters/2/ja/". The trailing slash lets callers append a file
        // name directly.
        string path = string.Format("{0}/routes/{1}/chapters/{2}/{3}/", Application.persistentDataPath, this.route_id, local_chapter_index, this.select_lang);
        return path;
    }

    /// <summary>
    /// GetChapterPath(string lang)
    /// 引数が指定言語の場合
    /// </summary>
    /// <returns>The chapter path.</returns>
    public string GetChapterPath(string lang)
    {
        // Differs from the overload above only in taking the language segment from lang instead of
        // select_lang; the route "1" rule is duplicated, so both must change together.
        int local_chapter_index;

        if (this.route_id == "1")
        {
            local_chapter_index = 1;
        }
        else
        {
            local_chapter_index = this.chapter_index;
        }

        // Example: route_id "1", chapter_index 4 and lang "en" give "P/routes/1/chapters/1/en/",
        // because route "1" overrides the chapter.
        string path = string.Format("{0}/routes/{1}/chapters/{2}/{3}/", Application.persistentDataPath, this.route_id, local_chapter_index, lang);

        return path;
    }

    /// <summary>
    /// エクストラシナリオにおける、セーブorロード
    /// </summary>
    public void ExScenarioBuySave()
    {
        // The flag picks the direction: true stores the current position, false restores it. A
        // restore with no earlier store copies whatever the slot holds, which after construction
        // is a null route id and chapter 0.
        if (this.extra_scenario_on)
        {
            Debug.Log("ExScenarioSave開始");
            // Saves route, chapter, action, scenario, background and character; the BGM name and
            // prev_chara_file_names are not part of the slot.
            this.save_route_id = this.route_id;

            this.save_chapter_index = this.chapter_index;

            this.save_action_index = this.action_index;

            this.save_scenario_id = this.scenario_id;

            this.save_bg_file_name = this.prev_bg_file_name;

            this.save_chara_file_name = this.prev_chara_file_name;

            Debug.Log("save_route_id : " + save_route_id +
                "\nsave_chapter_id : " + save_chapter_index +
                "\nsave_scenario_id : " + save_scenario_id +
                "\nsave_action_index : " + save_action_index +
                "\nsave_bg_file_name : " + save_bg_file_name +
                "\nsave_chara_file_name : " + save_chara_file_name +
                "\n");

            Debug.Log("route_id : " + route_id +
                "\nchapter_id : " + chapter_index +
                "\nscenario_id : " + scenario_id +
                "\naction_index :" + action_index +
                "\nprev_bg_file_name : " + prev_bg_file_name +
                "\nprev_chara_file_name : " + prev_chara_file_name);

        }
        else
        {
            Debug.Log("ExScenarioLoad開始");
            // Copies the slot back into the live reading position.
            this.route_id = this.save_route_id;

            this.chapter_index = this.save_chapter_index;

            this.scenario_id = this.save_scenario_id;

            this.prev_bg_file_name = this.save_bg_file_name;

            this.prev_chara_file_name = this.save_chara_file_name;

            // Example: with save_action_index 4, the restored action_index is 4 when
            // extra_collection_start is set, otherwise 5, one past the saved action.
            if(this.extra_collection_start)
            { 
                this.action_index = this.save_action_index;
            }
            else
            {
                this.action_index = this.save_action_index + 1;
            }


            // After restoring, the slot gets an empty route and scenario id, chapter 1, action 0
            // and an empty background name.
            this.save_route_id = string.Empty;

            this.save_chapter_index = 1;

            this.save_scenario_id = string.Empty;

            this.save_bg_file_name = string.Empty;

            this.save_action_index = 0;

            Debug.Log("scenario_id : " + scenario_id +
                "\nprev_bg_file_name : " + prev_bg_file_name +
                "\nprev_chara_file_name : " + prev_chara_file_name +
                "\naction_index : " + action_index);

        }
    }
    /// <summary>
    /// 時刻確認をしてハートの日付回復をする
    /// </summary>
    public void DayRecoveryCheck()
    {
        // Creates a new GameObject carrying a ServerRequest on every call. The reply arrives later
        // through ApiCallback, so this method returns before any heart value changes.
        GameData gd = GameDataManager.GameDatas;
        GameObject nt = new GameObject("now_time_check");
        ServerRequest recoveryTime = nt.AddComponent<ServerRequest>();
        // The callback runs HeartRecoveryCheck on this instance, while that method also reads and
        // saves through GameDataManager.
        recoveryTime.ApiCallback += (api_type, json) => { HeartRecoveryCheck(api_type, json);};

        //マジ：api/v1/timeを叩くAPI（Dummy = false）
        WWWForm input_data_time = new WWWForm();
        // app_id comes from GameDataManager.GameDatas, but uid and language come from this
        // instance.
        input_data_time.AddField("app_id", GameDataManager.GameDatas.app_number);
        input_data_time.AddField("uid", user_id);
        input_data_time.AddField("language", select_lang);
        input_data_time.AddField("os", SystemInfo.operatingSystem);
        // APPのバージョンをサーバーに伝える
        input_data_time.AddField("version", Application.version);
        // Sends the form to the timenow API; the four trailing flags are ServerRequest options
        // passed as they stand.
        recoveryTime.SetParam(ServerRequest.eApi.timenow, input_data_time, true, true, false, false);




    }
    //ハート,extraハート強制回復


    private void HeartRecoveryCheck(ServerRequest.eApi apiType, JSONObject json)
    {
        // A null reply is only logged; no heart, flag or saved data changes.
        if (json != null)
        {
            //time_now_jsonへの値保存
            GameDataManager.time_now_json = json;
            // The reply is stored and saved before any field is read, and every field below is
            // read from the stored copy.
            GameDataManager.SaveData();

            // These two flags choose which popup is shown after the refill branch.
            bool energyChargedBool = false;
            bool energyChargedOwabiBool = false;
            // Each force flag is a JSON number cast to int; only the value 1 triggers a refill.
            int force_update_heart = (int)GameDataManager.time_now_json["user"]["force_update_heart"].n;
            int force_update_extra_heart = (int)GameDataManager.time_now_json["user"]["force_update_extra_heart"].n;

            //どっちかはね回復は行う・回復ペナルティは起動一回目のみ行う
            if (force_update_heart == 1 || force_update_extra_heart == 1)
            {
                //回復はせず状態を初期化
                this.consumption_heart = 0;
                // Clears the daily review and first-day flags, along with the consumption counter
                // above, whenever either forced refill happens.
                this.review_daily_flg = false;
                this.install_first_day = false;

                //程度の違いで常時表示なしか、不具合報告かになる。
                energyChargedOwabiBool = true;

                //どっちかの回復もしくは両方の回復の処理
                // The report carries the main heart count before and after; an extra-heart refill
                // alone leaves it as it was.
                int before_heart_num = this.tap_stamina;
                int after_heart_num = this.tap_stamina;
                // Example: tap_stamina 0 and server heart 5 give before 0 and after 5; if only the
                // extra refill runs, both stay 0.
                if (force_update_heart == 1)
                {
                    this.lead_present_flg = false;
                    after_heart_num = (int)GameDataManager.time_now_json["user"]["heart"].n;
                    this.tap_stamina = after_heart_num;


                    Debug.Log("ハート強制回復");
                    // Each refill saves on its own, so when both flags are 1, SaveData runs twice.
                    GameDataManager.SaveData();
                }
                if (force_update_extra_heart == 1)
                {
                    // The extra heart count is replaced by the server value, not added to.
                    this.extra_tap_stamina = (int)GameDataManager.time_now_json["user"]["extra_heart"].n;

                    Debug.Log("ボーナスハート強制回復");
                    GameDataManager.SaveData();
                }

                //共通の処理
                this.RecoveryServerPush(before_heart_num, after_heart_num); 
            }
            //facebook_tokenの有効性チェック
            else if ((int)GameDataManager.time_now_json["user"]["fb_linked"].n == 1 && (int)GameDataManager.time_now_json["user"]["fb_logged_in"].n == 0)
            {
                //戻った時にポップアップで知らせる所に入る用のフラグ
                GameDataManager.GameDatas.facebook_token_out = true;
                // The popup text is looked up in start-up JSON by the current language and a label
                // key; Regex.Unescape turns escape sequences such as \n in that text into real
                // characters before display.
                GameDataManager.SaveData();
                //ポップアップのメッセージ
                Hashtable popup = new Hashtable();
                string popup_message = GameDataManager.start_up_json["app"]["lang"][GameDataManager.GameDatas.select_lang]["label_fb_token_out"].str;
                popup_message = System.Text.RegularExpressions.Regex.Unescape(popup_message);
                popup.Add("message_text", popup_message);
                // Being an else-if, this token check runs only when neither forced refill applied.
                PopupController.CallPopup(PopupController.ePopup.MessagePopup, popup, null);
            }

            //ハート回復ポップアップ出力処理
            //回復ペナルティと回復は重ねない（不具合扱い）
            if (energyChargedBool && energyChargedOwabiBool)
            {
                // Both flags are reset before the combined popup, so neither single popup below
                // also shows.
                energyChargedOwabiBool = false;
                energyChargedBool = false;

                // Uses the combined label key, which differs from the single-case keys below.
                Hashtable popup1 = new Hashtable();
                string popup_message = GameDataManager.start_up_json["app"]["lang"][this.select_lang]["label_energycharge_owabi_descri"].str;
                popup_message = System.Text.RegularExpressions.Regex.Unescape(popup_message);
                popup1.Add("message_text", popup_message);
                PopupController.CallPopup(PopupController.ePopup.MessagePopup, popup1, null);
            }
            else
            {
                //どっちかの回復の有無で、常時通知設定の場合に入り込む。
                if (energyChargedBool)
                {
                    // The flag is reset before its popup is shown.
                    energyChargedBool = false;

                    Hashtable popup = new Hashtable();
                    string popup_message = GameDataManager.start_up_json["app"]["lang"][this.select_lang]["label_energycharge_descri"].str;
                    popup_message = System.Text.RegularExpressions.Regex.Unescape(popup_message);
                    popup.Add("message_text", popup_message);
                    PopupController.CallPopup(PopupController.ePopup.MessagePopup, popup, null);
                }
                if (energyChargedOwabiBool)
                {
                    // Shown after any forced refill, because the refill branch sets this flag.
                    energyChargedOwabiBool = false;

                    Hashtable popup = new Hashtable();
                    string popup_message = GameDataManager.start_up_json["app"]["lang"][this.select_lang]["label_energy_owabi_descri"].str;
                    popup_message = System.Text.RegularExpressions.Regex.Unescape(popup_message);
                    popup.Add("message_text", popup_message);
                    PopupController.CallPopup(PopupController.ePopup.MessagePopup, popup, null);
                }
            }
        }
        else
        {

            // Nothing is retried here; a later DayRecoveryCheck call sends a new request.
            Debug.Log("通信不良");
        }

    }

    /// <summary>
    /// 強制回復年ワ用に、後求めたハート数をサーバーに送信
    /// </summary>
    /// <param name="heart_after">Heart after.</param>
    private void RecoveryServerPush(int heart_before, int heart_after)
    {
        // Sends the same base fields as DayRecoveryCheck plus the main heart count before and
        // after the refill to users_report_recover_heart. No ApiCallback is attached, so the reply
        // is not handled here.
        GameData gd = GameDataManager.GameDatas;
        GameObject nt = new GameObject("recovery_finish");
        ServerRequest recoveryTime = nt.AddComponent<ServerRequest>();
        WWWForm input_data_time = new WWWForm();
        input_data_time.AddField("app_id", GameDataManager.GameDatas.app_number);
        input_data_time.AddField("uid", user_id);
        input_data_time.AddField("language", select_lang);
        input_data_time.AddField("os", SystemInfo.operatingSystem);

        // Both values come from tap_stamina, so an extra-heart-only refill reports equal numbers.
        input_data_time.AddField("heart_before", heart_before);
        input_data_time.AddField("heart_after", heart_after);
        // APPのバージョンをサーバーに伝える
        input_data_time.AddField("version", Application.version);
        // Uses the same four ServerRequest flags as the time request.
        recoveryTime.SetParam(ServerRequest.eApi.users_report_recover_heart, input_data_time, true, true, false, false);

    }
    #region 時刻計算用関数
    /// <summary>
    /// Converts between DateTime and whole seconds counted from UnixEpoch; the input's time zone
    /// kind is not consulted.
    /// </summary>
    public static class TimeUtil
    {
        /// <summary>
        /// 時間をunixTimeに変換
        /// </summary>
        /// <param name="dateTime">時間</param>
        /// <returns>UnixTimeStamp</returns>
        public static long GetUnixTime(DateTime dateTime)
        {
            // The cast truncates toward zero, so 1.9 seconds past the epoch gives 1, and a time
            // before the epoch gives a negative value.
            return (long)(dateTime - UnixEpoch).TotalSeconds;
        }
        /// <summary>
        /// UnixTimeを時間(DateTime)に変換
        /// </summary>
        /// <param name="unixTime">unixTime</param>
        /// <returns>DateTime型</returns>
        public static DateTime GetDateTime(long unixTime)
        {
            // Inverse of GetUnixTime: for example, 86400 gives the epoch plus one day, with the
            // same unspecified kind as UnixEpoch.
            return UnixEpoch.AddSeconds(unixTime);
        }

        /// <summary>
        /// A static field is initialized before the first use of the class, so both methods can
        /// rely on it despite its place after them.
        /// </summary>
        private static DateTime UnixEpoch = new DateTime(1970, 1, 1);
    }
    #endregion
}
