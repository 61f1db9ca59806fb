/*
 * Keeps the game's saved GameData and the server's start-up JSON in static state, and applies that
 * start-up data to the heart settings, the store URL, the forced-update flag, the route list and
 * the current route. LoadData reads the saved JSON from PlayerPrefs and passes the stored start-up
 * string back through SetStartUpJson with firstLoad set. It then raises LoadEnd. SaveData writes
 * the GameData back as JSON and raises SaveEnd. When the route build version rises, SetStartUpJson
 * starts coroutines on temporary ResourceLoader objects that compare old and new version lists and
 * delete stale route folders or files, and s_sVersionCheckNum counts the checks still running.
 * Heart spending and buying change the saved counts and post form updates through ServerRequest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

using UnityEngine;
using LitJson;

public class GameDataManager
{
	// 開発用
	public bool IS_DEBUG = false;

    /// <summary>
    /// 1334 divided by 750 is about 1.7787, which rounds to this 1.78 ratio.
    /// </summary>
    public static float LandscapeRate = 1.78f;
    public static float PortraitScreenWidth = 750f;
    public static float LandscapeScreenWidth = 1334f;

	/// <summary>
	/// Both are raised at the end of load and save with the current GameData. SaveEnd is raised
	/// even when there was nothing to write, so it can receive null.
	/// </summary>
	public static Action<GameData> LoadEnd, SaveEnd;

    // 多言語
    public enum Locale
    {
        ja,
        en,
        es,
        pt,
        tw,
        ko,
        it,
        fr,
        de,
        ru,
        ms,
		ar,
    }

	/// <summary>
	/// The recovery and tap values below start with fixed numbers; the four without an initializer
	/// are filled only by SetStartUpJson.
	/// </summary>
	public static int ShareRecoveryHeart = 10;
    public static int InviteRecoveryHeart = 10;
	public static int ShareAgainEffectiveTime = 10;
	/// <summary>
	/// These stay 0 until SetStartUpJson has run, so heart logic that runs earlier sees a tap cost
	/// of 0.
	/// </summary>
	public static int MaxHeart;
	public static int DefaultBonusHeart;
	public static int DefaultHeart;
	public static int TapConsumeHeart;
    public static int TapMaxNum = 3;
    public static int GetHeart = 1;
    public static int heartMax = 3;
    /// <summary>
    /// This value refills extra_scenario_stamina in ConsumeStamina when that counter is used up.
    /// </summary>
    private static int ExScenarioLife = 20;

	/// <summary>
	/// Read as "major.minor.patch" and compared part by part with Application.version in
	/// SetStartUpJson.
	/// </summary>
	public static string ForcedUpdateBundleVersion = string.Empty;

    //ジャンル別ゲーム評価ポップアップ表示フラグ
    public static bool ReviewFlag = false;

    //招待キャンペーン表示フラグ
    public static bool InviteFlag = false;

    public static bool ReviewPopupFlg = false;
    public static bool MessageFlag = false;
    public static bool PurchaseFlag = false;
    public static bool RecommendFlag = false;

    public static bool IOSFlag = false;

    public static string StoreUrl = string.Empty;

    public static string SocialConnectUrl = "https://github.com/example-user/social-connector";


    //メンテナンスフラグ
    public static bool MaintenanceMode = false;

    //メンテナンス情報
    public static JSONObject MaintenanceInfo;

    //強制アップデートフラグ
    public static bool ForcedUpdate = false;

    /// <summary>
    /// Null until load runs; every static helper reaches the saved progress through this single
    /// field of s_pInstance.
    /// </summary>
    private GameData	m_pGameData = null;
	private static JSONObject s_pSelectRouteData;
	/// <summary>
	/// Keyed by route id text and rebuilt on each SetStartUpJson call; ChangeRoute indexes it
	/// directly, so an id missing from it throws KeyNotFoundException.
	/// </summary>
	private static Dictionary<string, JSONObject> s_pRouteList = new Dictionary<string, JSONObject>();
	/// <summary>
	/// These back VersionCheckProgress. Each coroutine adds twice its old list length to the total,
	/// resets the current count to 0, and steps it once per entry of either list. A single check
	/// with 5 old and 5 new entries runs from 0/10 to 10/10. Before any check both are 0, and the
	/// float division gives NaN.
	/// </summary>
	private static float s_fCurVerCheckNum = 0, s_fVerCheckNum = 0;
	private static Font s_pFont;
    private static bool m_bTJPlacement;

    private static GameObject pObj;
    private static MonoBehaviour pCheckCom;
    public static JSONObject start_up_json;
    public static JSONObject time_now_json;

    /// <summary>
    /// Together these drive FinishVersionCheck: the flag says the check has begun or was skipped,
    /// and the count holds the coroutines still running.
    /// </summary>
    private static bool s_bCheckVersion = false;
    private static int s_sVersionCheckNum = 0;

    private static PageController.ePage s_eBootPage = PageController.ePage.NONE;
    /// <summary>
    /// Filled by route_version_check_and_delete_dir with each route id found in both the old and
    /// the new route lists.
    /// </summary>
    public static List<string> RouteVersionList {
        get;
        private set;
    }
    /// <summary>
    /// The only instance is created by the static initializer of s_pInstance, so the list exists
    /// before any static call reads it.
    /// </summary>
    private GameDataManager()
    {
        m_pGameData = null;
        RouteVersionList = new List<string>();
    }

    // 言語(Locale)取得
    public static Locale GetSelectedLocale(string localeText)
    {
        // Enum.Parse matches member names case-sensitively, so "ja" parses and "JA" or an unknown
        // code throws ArgumentException.
        return (Locale)Enum.Parse(typeof(Locale), localeText);
    }

    public static bool FinishVersionCheck
    {
        // False before any start-up data or skip, and false while any version-check coroutine has
        // not yet lowered the count.
        get { return s_bCheckVersion && s_sVersionCheckNum == 0; }
    }
    public static void SkipVersionCheck()
    {
        s_bCheckVersion = true;
        s_sVersionCheckNum = 0;
    }
    public static GameData GameDatas
    {
        get { return ((s_pInstance == null) ? null : s_pInstance.m_pGameData); }
    }
    /// <summary>
    /// False until load has assigned the GameData, even though the instance itself exists from type
    /// initialization.
    /// </summary>
    public static bool IsGameData
    {
        get { return (s_pInstance.m_pGameData == null) ? false : true; }
    }

    public static PageController.ePage BootPage
    {
        get { return s_eBootPage; }
        set { s_eBootPage = value; }
    }

    //説明：スタートアップから取得した情報をセットする
    public static void SetStartUpJson(JSONObject json, bool firstLoad = false)
    {
        Debug.Log("SetStartUpJson()");
        // A null argument is rebuilt from the start-up string saved in GameData, so callers may
        // pass null only after load has stored that string.
        if (json == null)
        {
            json = new JSONObject(GameDatas.start_up_json_str);
            Debug.Log("StartUpJsonがNULLだった");
        }
        else
        {
            Debug.Log("StartUpJsonがNULLじゃない");
        }
        // Both sections are taken from the incoming data before start_up_json is replaced.
        JSONObject app = json["app"];
        JSONObject route = json["route"];
		// The start-up data held until now is the old side of the route version checks below.
		JSONObject pOldJson = (start_up_json != null) ? start_up_json : json;
		// From here on start_up_json is the new data, so the additional_resources loop below reads
		// keys from it.
		start_up_json = json;

		// Each heart setting falls back to a fixed default when its key is absent. For example,
		// with no heart_consume_per_tap each tap costs 10.
		if(app["heart_max"] != null) {
			MaxHeart = (int)app ["heart_max"].n;
		} else {
			MaxHeart = 300;
		}

		if(app["extra_heart_default"] != null) {
			DefaultBonusHeart = (int)app ["extra_heart_default"].n;
		} else {
			DefaultBonusHeart = 6000;
		}

		if(app["heart_default"] != null) {
			DefaultHeart = (int)app ["heart_default"].n;
		} else {
			DefaultHeart = 300;
		}

		if(app["heart_consume_per_tap"] != null) {
			TapConsumeHeart = (int)app ["heart_consume_per_tap"].n;
		} else {
			TapConsumeHeart = 10;
		}

		IOSFlag = false;
		StoreUrl = "0";

		// JSONObject is used here as a condition, so the store URL keeps "0" unless app and
		// google_url are both present.
		if(app){
			if( app["google_url"]) StoreUrl = app["google_url"].str;
		}

				if(app["forced_update_bundle_version_android"] != null) {
					ForcedUpdateBundleVersion = app ["forced_update_bundle_version_android"].str;
				} else {
					// Without the key no update is forced.
					ForcedUpdateBundleVersion = "0.0.0";
				}
				

        // The GameData must already be loaded, because its fields are read and written without a
        // null check.
        GameData pGameData = s_pInstance.m_pGameData;

		// A tap_stamina of -1 is treated as the first start, so the default and bonus hearts are
		// granted once.
		if ( pGameData.tap_stamina == -1)
        {
			pGameData.tap_stamina = DefaultHeart;
			pGameData.extra_tap_stamina = DefaultBonusHeart;
			Debug.Log("初回起動時のハート付与 : " + DefaultHeart);
			s_bCheckVersion = true;
			s_sVersionCheckNum = 0;
        }else if (!firstLoad) {
			// The cached start-up data of an app load holds old counts; the saved ones stay.
			pGameData.tap_stamina = (int)json["user"]["heart"].n;
			pGameData.extra_tap_stamina = (int)json["user"]["extra_heart"].n;
		}

		// The check state is reset on every call, so the count that follows holds only the
		// coroutines started below.
		s_bCheckVersion = true;
		s_sVersionCheckNum = 0;

        // The saved build is replaced when the server build is the same or higher. A saved 12 with
        // a server 12 still enters this branch; a server 11 goes to the else branch.
        int sBuildVersion = (int)app["build_version"].n;
        bool bSave = false;
        if (sBuildVersion >= pGameData.app_build_version)
        {
            pGameData.app_build_version = sBuildVersion;
            bSave = true;
			s_sVersionCheckNum = 0;

            // The route build must be strictly higher to start the clean-up. A saved 5 with a
            // server 5 starts no coroutine.
            sBuildVersion = (int)route["route_build_version"].n;
            Debug.Log("sBuildVersion > pGameData.route_build_version\n" + sBuildVersion + " > " + pGameData.route_build_version);
            if (sBuildVersion > pGameData.route_build_version)
            {
                Debug.Log("更新をかけます。");
                pGameData.route_build_version = sBuildVersion;
                bSave = true;

				s_sVersionCheckNum++;
				GameObject pObj = new GameObject("VersionCheck_route");
				MonoBehaviour pCheckCom = pObj.AddComponent<ResourceLoader>();
				// The old lists come from the start-up data held before this call. Each coroutine
				// raises s_sVersionCheckNum by one before it starts and lowers it by one when done,
				// so FinishVersionCheck stays false until every check has finished.
				pCheckCom.StartCoroutine(route_version_check_and_delete_dir(pOldJson["route"]["routes"], json["route"]["routes"], pObj));
                
                if (start_up_json["route"]["additional_resources"]["routes"] != null)
                {
                    foreach (string Key in start_up_json["route"]["additional_resources"]["routes"].keys)
                    {
                        s_sVersionCheckNum++;
                        pObj = new GameObject("VersionCheck_additional_" + Key);
                        pCheckCom = pObj.AddComponent<ResourceLoader>();
                        // A route new to this data is checked against itself.
                        JSONObject pOldList = pOldJson["route"]["additional_resources"]["routes"][Key] ?? json["route"]["additional_resources"]["routes"][Key];
                        pCheckCom.StartCoroutine(resource_version_check_and_delete_file(pOldList, json["route"]["additional_resources"]["routes"][Key], string.Empty, pObj, Key));
                    }
                }
            }
            // The new start-up string is stored for the next load. bSave is already true in this
            // branch, so the data is saved each time it is taken.
            pGameData.start_up_json_str = json.ToString();
            if (bSave)
            {
				SaveData();
            }

			{
				// Missing parts stay 0, so "2.4" reads as 2.4.0. A version with more than three
				// parts throws IndexOutOfRangeException, and a non-numeric part makes Int32.Parse
				// throw FormatException.
				string[] bundleVerStr = ForcedUpdateBundleVersion.Split ('.');
				int[] bundleVer = new int[3];

				for (int i = 0; i < bundleVerStr.Length; i++) {
					bundleVer [i] = Int32.Parse (bundleVerStr [i]);
				}

				{
					// The app version is read like the bundle version: "2.4.9" gives {2,4,9}, and
					// "2.4" leaves the patch part 0.
					string[] appVerStr = Application.version.Split ('.');
					int[] appVer = new int[3];

					for (int i = 0; i < appVerStr.Length; i++) {
						appVer [i] = Int32.Parse (appVerStr [i]);
					}

					{
						Debug.Log(Application.version + "<" + ForcedUpdateBundleVersion);

						// Parts are compared major, then minor, then patch. App 2.4.9 against
						// 2.5.0 forces an update on the minor part. App 3.0.0 against 2.5.0 sets
						// nothing, so ForcedUpdate keeps its earlier value; it is cleared only
						// when major and minor are equal and the patch is not lower.
						if (appVer [0] < bundleVer [0]) {
							ForcedUpdate = true;
							Debug.Log ("ForcedUpdate !!!");
						} else if (appVer [0] == bundleVer [0]) {
							if (appVer [1] < bundleVer [1]) {
								ForcedUpdate = true;
								Debug.Log ("ForcedUpdate !!!");
							} else if (appVer [1] == bundleVer [1]) {
								if (appVer [2] < bundleVer [2]) {
									ForcedUpdate = true;
									Debug.Log ("ForcedUpdate !!!");
								} else {
									ForcedUpdate = false;
								}
							}
						} 
					}
				}
			}
        }
        else
        {
			if ( (!firstLoad) && (start_up_json == null) ) {
	            pGameData.start_up_json_str = json.ToString();
				SaveData();
			}
        }
        string sID = string.Empty;
        string sName = string.Empty;
        // The route list is cleared first, so routes dropped from the new data disappear from
        // RouteList.
        s_pRouteList.Clear();
        if (route)
        {
            if (route["routes"])
            {
                if (route["routes"].Count > 0)
                {
					foreach (JSONObject release_data in route["routes"].list)
                    {
                        /**
                        * @brief 説明：ルートデータ初期化(ID、Name)
                        */
                        if (release_data["id"].str != null)
                        {
                            sID = release_data["id"].str;
                        }
                        else
                        {
                            // A numeric id is turned into text, so 3 becomes "3" and can match the
                            // string route_id in GameData.
                            sID = release_data["id"].n.ToString();
                        }

						// On a duplicate id the first entry is kept.
						if(!s_pRouteList.ContainsKey(sID))s_pRouteList.Add(sID, release_data);

                        if (sID == pGameData.route_id)
                        {
							// Because sID equals the saved route id, ChangeRoute takes its early
							// return and only sets the selected route data; progress is left
							// alone.
							ChangeRoute(sID);
                        }
                    }
                }
            }
        }
    }

    //説明：容量チェックいらないファイルの削除　引数はリソースのJson、非同期を制御するためのゲームオブジェクト
    private static IEnumerator route_version_check_and_delete_dir(JSONObject oldJson, JSONObject newJson, GameObject parent)
    {
        // StartCoroutine runs up to the first yield at once, so this wait moves all work to a
        // later frame, after SetStartUpJson has returned.
        yield return null;

		string pLocalRoot = Application.persistentDataPath;
        Dictionary<string, string> pOldResourceList = new Dictionary<string, string>();
        string[] pSplitStr = new string[1] { "?ver=" };

        string pRouteId = string.Empty;
        string pVersion = string.Empty;

        s_fVerCheckNum += oldJson.list.Count * 2;
        s_fCurVerCheckNum = 0;

        foreach (JSONObject data in oldJson.list)
        {
            yield return null;
            // The ids and versions in both loops use the same ToString form, so old and new
            // entries match only when they are written alike.
            pRouteId = data["id"].ToString();

            pVersion = data["version"].ToString();

            // Dictionary.Add throws on an id that appears twice in the old list, which ends this
            // coroutine before the count is lowered.
            pOldResourceList.Add(pRouteId, pVersion);
            s_fCurVerCheckNum++;
        }

        foreach (JSONObject data in newJson.list)
        {
            yield return null;
            pRouteId = data["id"].ToString();

            pVersion = data["version"].ToString();

            // Every id in both lists is recorded, but the route and routes folders are deleted as
            // a whole. Only the first such id whose turn finds the route folder present lands in
            // route_version_up_list; later ids find it gone.
            if (pOldResourceList.ContainsKey(pRouteId))
            {
                RouteVersionList.Add(pRouteId);

                string path = pLocalRoot + "/route/";
                string dpath = pLocalRoot + "/routes/";
                Debug.Log(path);

                if (Directory.Exists(path))
                {
                    Debug.Log("更新により該当フォルダを削除致しました。\n" + path + "\n" + dpath);

                    Directory.Delete(path, true);
                    // The routes folder is removed only when the route folder existed.
                    if (Directory.Exists(dpath))
                    {
                        Directory.Delete(dpath, true);
                    }

                    if (!GameDatas.route_version_up_list.Contains(pRouteId))
                    {
                        GameDatas.route_version_up_list.Add(pRouteId);
                    }
                }
            }
            s_fCurVerCheckNum++;
        }

        // Lowering the count lets FinishVersionCheck turn true once the last check ends.
        // Destroying the host object also ends its coroutine host.
        s_sVersionCheckNum--;
        UnityEngine.Object.Destroy(parent);
    }

    //説明：容量いらないバージョンの古い仮使用ファイルを削除
    private static IEnumerator resource_version_check_and_delete_file(JSONObject oldJson, JSONObject newJson, string targetParamName, GameObject parent, string route_id = "")
    {
        // As in the route check, the work starts on a later frame.
        yield return null;

		string pLocalRoot = Application.persistentDataPath;
        Dictionary<string, string> pOldResourceList = new Dictionary<string, string>();
        string[] pSplitStr = new string[1] { "?ver=" };
        string pValue = string.Empty;

        s_fVerCheckNum += oldJson.list.Count * 2;
        s_fCurVerCheckNum = 0;

        foreach (JSONObject data in oldJson.list)
        {
            yield return null;
            // An empty targetParamName compares each whole entry; otherwise only that field is
            // compared, and entries without it are skipped.
            if (targetParamName == string.Empty)
            {
                pValue = data.ToString();
            }
            else
            {
                if (data[targetParamName] == null)
                {
                    pValue = null;
                }
                else
                {
                    pValue = data[targetParamName].ToString();
                }
            }
			if (pValue != null && pValue.IndexOf(pSplitStr[0]) != -1)
			{
				// A value such as "a.png?ver=3" splits into the key "a.png" and the version "3";
				// values without "?ver=" are ignored.
				string[] pTmpDatas = pValue.Split(pSplitStr, StringSplitOptions.None);
                if (pOldResourceList.ContainsKey(pTmpDatas[0]))
                {
                    Debug.Log("daburi ! " + pTmpDatas[0]);
                }
                else
                {
                    pOldResourceList.Add(pTmpDatas[0], pTmpDatas[1]);
                }
            }
            s_fCurVerCheckNum++;
        }

        bool bVersionUpdate = false;
        foreach (JSONObject data in newJson.list)
        {
            yield return null;
            if (targetParamName == string.Empty)
            {
                pValue = data.ToString();
            }
            else
            {
                if (data[targetParamName] == null)
                {
                    pValue = null;
                }
                else
                {
                    pValue = data[targetParamName].ToString();
                }
            }
            if (pValue != null && pValue.IndexOf(pSplitStr[0]) != -1)
            {
                string[] pTmpDatas = pValue.Split(pSplitStr, StringSplitOptions.None);
                // A file is deleted only when its key is in both lists with different versions.
                // For example, old "a.png?ver=3" and new "a.png?ver=4" remove
                // persistentDataPath/a.png, while a key found only in the new list deletes
                // nothing.
                if (pOldResourceList.ContainsKey(pTmpDatas[0]) && pOldResourceList[pTmpDatas[0]] != pTmpDatas[1])
                {
                    if (s_pInstance.IS_DEBUG)
                    {
                        Debug.Log("version up !!! delete file = " + pTmpDatas[0]);
                    }
                    string pFilePath = pLocalRoot + "/" + pTmpDatas[0];
                    // Deletes only files that exist at paths inside persistentDataPath, so a key
                    // containing ".." cannot reach files outside it and a file never stored there
                    // does not stop the check.
                    if (IsInsideFolder(pLocalRoot, pFilePath) && File.Exists(pFilePath))
                    {
                        File.Delete(pFilePath);
                    }
                    // The route counts as updated even when no file was present to delete.
                    bVersionUpdate = true;
                }
            }
            s_fCurVerCheckNum++;
        }
        s_sVersionCheckNum--;
        // The route id is recorded once, and only for the additional-resource checks that pass
        // one.
        if (bVersionUpdate && route_id != string.Empty && !GameDatas.route_version_up_list.Contains(route_id))
        {
            GameDatas.route_version_up_list.Add(route_id);
        }

        UnityEngine.Object.Destroy(parent);
    }

    private static bool IsInsideFolder(string baseFolder, string path)
    {
        // GetFullPath resolves ".." parts, and the trailing separator stops a sibling such as
        // "/data/app2" from matching the base "/data/app". The ordinal comparison is
        // case-sensitive.
        string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.Ordinal);
    }

    //説明：セーブ情報の取込とコールバック
	private void load(){
		string pJsonStr = PlayerPrefs.GetString(NoahSystemManager.GAME_DATA, string.Empty);

		// With no saved entry a fresh GameData is used, and JsonMapper fills fields from the
		// stored JSON otherwise.
		if(pJsonStr == string.Empty){
			m_pGameData = new GameData();
		} else {
			m_pGameData = JsonMapper.ToObject<GameData>( pJsonStr );
			if(IS_DEBUG){
				Debug.Log("load data = " + pJsonStr);
			}
		}

		// m_pGameData is assigned before this call, so any SaveData run inside SetStartUpJson
		// writes the data just loaded.
		if(m_pGameData == null || m_pGameData.start_up_json_str == string.Empty){
			start_up_json = null;
		}else{
			SetStartUpJson( new JSONObject(m_pGameData.start_up_json_str), true);
		}

		// LoadEnd runs after the start-up data has been applied, so handlers see the route list
		// and heart settings.
		if (LoadEnd != null) 			LoadEnd(m_pGameData);
    }
    //説明：セーブ情報のデータセット
    private void save()
    {
        if (m_pGameData != null)
        {
            string pJsonStr = JsonMapper.ToJson(m_pGameData);
            // Nothing is written when there is no GameData or the JSON text is empty, but SaveEnd
            // is still raised.
            if (pJsonStr != string.Empty)
            {
                PlayerPrefs.SetString(NoahSystemManager.GAME_DATA, pJsonStr);
            }
        }
        if (SaveEnd != null)
        {
            SaveEnd(m_pGameData);
        }
    }
    //説明：現在選択中のルート情報を変更
    public static void ChangeRoute(string route_id, bool server_request = false)
    {
        // The GameData must be loaded and route_id must be in RouteList, or the lookups below
        // throw.
        GameData pGameData = s_pInstance.m_pGameData;

        // Choosing the route already in play keeps its progress and only takes its route data.
        if (pGameData.route_id == route_id)
        {
            s_pSelectRouteData = s_pRouteList[route_id];
            return;
        }

        // Before switching, the current route's chapter, line and branch are written back into the
        // startup JSON, under the keys read below, so they are kept for the next switch.
        if (start_up_json["user"])
        {
            if (start_up_json["user"]["route"])
            {
                foreach (JSONObject route in start_up_json["user"]["route"].list)
                {
                    if (route["route_id"].str == pGameData.route_id)
                    {
                        route["chapter_id"].str = pGameData.chapter_index.ToString();
                        route["line"].str = pGameData.action_index.ToString();
                        route["special_branch"].str = pGameData.special_branch.ToString();
                        break;
                    }
                }
            }
        }
        // The write-back above uses the old route_id, so route_id is assigned only after it,
        // further down.
        JSONObject pData = s_pRouteList[route_id];
        s_pSelectRouteData = pData;

        // ルートを切り換えたら、それに合わせて、章、アクションも変更する
		if (start_up_json["user"] && (bool)start_up_json["user"]["route"]) {
			foreach(JSONObject route in start_up_json["user"]["route"].list){
				if(route["route_id"].str == route_id){
					string pChapterId = route["chapter_id"].str;
					if( (pChapterId != null) && (pChapterId != "0")) {
						pGameData.chapter_index = Int32.Parse(pChapterId);
					} else {
						route["chapter_id"].str = "1";
						pGameData.chapter_index = 1;
					}

					pGameData.action_index = route["line"].str != null ? Int32.Parse(route["line"].str) : 0;
					pGameData.special_branch = route["special_branch"].str != null ? Int32.Parse(route["special_branch"].str) : 0;
					if(pData["max_special_branch"] != null) {
						pGameData.max_special_branch = pData["max_special_branch"].str != null ? Int32.Parse(pData["max_special_branch"].str) : 0;
					} else {
						pGameData.max_special_branch = 0;
					}

					break;
				}
			}
		}

        // The start-up string is saved again so the written-back progress survives the next load.
        pGameData.start_up_json_str = start_up_json.ToString();
        pGameData.route_id = route_id;

        // Clears the previous background, music and character so nothing from the old route
        // carries over.
        pGameData.prev_bg_file_name = string.Empty;
        pGameData.prev_bgm_file_name = string.Empty;
		pGameData.prev_chara_file_name = string.Empty;

        SaveData();

        // Only on request is the server told; is_vibrate is sent as the text "False" from
        // bool.ToString.
        if (server_request)
        {

			GameObject pObj = new GameObject("user_update");
			ServerRequest pRequest = pObj.AddComponent<ServerRequest>();
			WWWForm pForm = new WWWForm();
			pForm.AddField("last_name", pGameData.user_last_name);
			pForm.AddField("first_name", pGameData.user_first_name);
			pForm.AddField("is_sound", pGameData.sound_mute.ToString());
			pForm.AddField("is_vibrate", false.ToString());
			pForm.AddField("uid", GameDatas.user_id);
			pForm.AddField("language", GameDatas.select_lang);
			pForm.AddField("os", SystemInfo.operatingSystem);
			pForm.AddField("app_id", GameDatas.app_number);
			pForm.AddField("version", Application.version);
			pRequest.SetParam(ServerRequest.eApi.user_update, pForm, true, true, false, false, 0);
        }
		

    }

    //説明：選択中のフォントのアセットを取得
    public static Font GetFont(string localeText)
    {
        // Null is returned when the resource cannot be loaded as a Font.
        Font pFont = Resources.Load("Font/NotoSansCJKjp-Bold") as Font;
        if (pFont == null)
        {
            pFont = Resources.Load("Font/NotoSansCJKjp-Bold") as Font;
        }
        return pFont;
    }
    //説明：言語の初期化
    public static void SelectLang(string localeText)
    {
        //多言語未実装
        s_pFont = GetFont(localeText);

        // An unsupported locale falls back to the server's available_languages value; without
        // start-up data the locale is taken as it is.
        if (start_up_json != null && start_up_json["app"]["lang"][localeText] == null)
        {
            string strLang = start_up_json["app"]["available_languages"].str;
            // Regex.Unescape turns escape sequences in the server text into their characters
            // before the value is used as a locale key.
            strLang = System.Text.RegularExpressions.Regex.Unescape(strLang);
            Debug.Log(string.Format("lang not support = {0}. select = {1}.", localeText, strLang));
            localeText = strLang;
        }
        // The locale is stored even when no start-up data is present; the labels are then not
        // loaded.
        s_pInstance.m_pGameData.select_lang = localeText;
        if (start_up_json == null)
        {
            Debug.Log("start_up_json is null...");
        }
        else
        {
            CommonResourceManager.Instance.LoadLabelList(start_up_json["app"]["lang"][localeText]);
        }
    }
    //説明：データのロード
	public static void LoadData(){
		// Both static entry points use the one instance created at type initialization.
		s_pInstance.load();
	}
    //説明：データのセーブ
	public static void SaveData(){
		s_pInstance.save();
	}

	//　心
	//説明：スタミナを消費するメソッド。アクションタップで呼ばれている。
	public static void ConsumeStamina(int action_index, string text)
	{
		if (s_pInstance == null)
		{
			return;
		}

		GameData pGameData = s_pInstance.m_pGameData;

		pGameData.action_index = action_index;
		// During an extra scenario that is not being continued, each tap lowers its own counter. A
		// counter of 1 drops to 0 on one tap, and the next tap ends the scenario and refills it to
		// ExScenarioLife.
		if (pGameData.extra_scenario_go && !pGameData.extra_scenario_continue)
		{
			if (pGameData.extra_scenario_stamina == 0)
			{
				pGameData.extra_scenario_go = false;
				pGameData.epilogue_flg = false;
				pGameData.extra_scenario_stamina = ExScenarioLife;
			}
			else
			{
				pGameData.extra_scenario_stamina += -1;
			}
		}

		// Route "1" never uses regular hearts. On other routes each tap takes TapConsumeHeart. For
		// example, 300 hearts at 10 per tap lasts 30 taps.
		if (pGameData.route_id != "1" && pGameData.tap_stamina > 0){
			// Regular hearts can go below zero. For example, 5 hearts at 10 per tap become -5; on
			// the next tap the else branch sets them to 0 and takes 10 from the bonus hearts
			// instead.
			pGameData.tap_stamina += -TapConsumeHeart;
			pGameData.consumption_heart += TapConsumeHeart;
			SaveData ();
		}
		else if (pGameData.tap_stamina <= 0) {
			pGameData.tap_stamina = 0;
			pGameData.extra_tap_stamina += -TapConsumeHeart;
			pGameData.consumption_heart += TapConsumeHeart;
			SaveData ();
		}

		// Bonus hearts are clamped at 0, so one tap can call SaveData twice.
		if (pGameData.extra_tap_stamina <= 0) {
			pGameData.extra_tap_stamina = 0;
			SaveData ();

		}

		// Only when both counts are exactly 0 is the route progress posted and the shop popup
		// opened.
		if( (pGameData.tap_stamina == 0 ) && ( pGameData.extra_tap_stamina == 0 ) ){
			GameObject pObj = new GameObject("user_route_update");
			ServerRequest pRequest = pObj.AddComponent<ServerRequest>();
			WWWForm pForm = new WWWForm();
			// Route "4" is played as "7" or "8"; the server knows it as "4".
			string route_id = pGameData.route_id == "7" || pGameData.route_id == "8" ? "4" : pGameData.route_id;
			if (! pGameData.extra_scenario_on ) {
				pForm.AddField("app_id", GameDatas.app_number);
				pForm.AddField("route_id", route_id);
				pForm.AddField("chapter_id", pGameData.chapter_index);
				pForm.AddField("scenario_id", pGameData.scenario_id);
				pForm.AddField("line", pGameData.action_index.ToString());
				if( pGameData.purchase_receipt != null ) pForm.AddField("purchase_receipt", pGameData.purchase_receipt);
				pForm.AddField("heart", pGameData.tap_stamina);
				pForm.AddField("extra_heart", pGameData.extra_tap_stamina);
				pForm.AddField("enjoyment", pGameData.special_branch);
				pForm.AddField("uid", GameDatas.user_id);
				pForm.AddField("language", pGameData.select_lang);
				pForm.AddField("os", SystemInfo.operatingSystem);
				pForm.AddField("version", Application.version);
			}else{
				pForm.AddField("app_id", GameDatas.app_number);
				pForm.AddField("route_id", route_id);
				pForm.AddField("chapter_id", pGameData.chapter_index);
				pForm.AddField("scenario_id", pGameData.save_scenario_id);
				pForm.AddField("line", pGameData.save_action_index.ToString());
				pForm.AddField("extra_scenario_id", pGameData.scenario_id);
				pForm.AddField("extra_line", pGameData.action_index);
				if( pGameData.purchase_receipt != null ) pForm.AddField("purchase_receipt", pGameData.purchase_receipt);
				pForm.AddField("heart", pGameData.tap_stamina);
				pForm.AddField("extra_heart", pGameData.extra_tap_stamina);
				pForm.AddField("enjoyment", pGameData.special_branch);
				pForm.AddField("uid", GameDatas.user_id);
				pForm.AddField("language", pGameData.select_lang);
				pForm.AddField("os", SystemInfo.operatingSystem);
			}
			pRequest.SetParam(ServerRequest.eApi.route_update, pForm, true, true, false, false, 0);
			PopupController.CallPopup (PopupController.ePopup.ShopPopup_Portrait, null, null);
		} 
	}

	public static void RecoveryStamina(int recovery_num)
	{
		Debug.Log ("購入したスタミナ値 : " + recovery_num);

		// A zero amount returns before any save or request; other amounts, negative ones included,
		// are added to the bonus hearts as given.
		if ( recovery_num == 0 ) return;

		if (s_pInstance == null)
		{
			return;
		}

		GameData pGameData = s_pInstance.m_pGameData;

		pGameData.extra_tap_stamina += recovery_num;
		SaveData ();



		GameObject pObj = new GameObject("user_update");
		ServerRequest pRequest = pObj.AddComponent<ServerRequest>();
		WWWForm pForm = new WWWForm();
		pForm.AddField("last_name", pGameData.user_last_name);
		pForm.AddField("first_name", pGameData.user_first_name);
		pForm.AddField("is_sound", pGameData.sound_mute.ToString());
		pForm.AddField("is_vibrate", false.ToString());
		pForm.AddField("uid", GameDatas.user_id);
		pForm.AddField("language", pGameData.select_lang);
		pForm.AddField("os", SystemInfo.operatingSystem);

		pForm.AddField("app_id", GameDatas.app_number);

		pForm.AddField("heart", pGameData.tap_stamina.ToString() );
		// This update posts the bonus count under ex_heart, whereas route_update uses extra_heart.
		pForm.AddField("ex_heart", pGameData.extra_tap_stamina.ToString());
		pForm.AddField("version", Application.version);

		pRequest.SetParam(ServerRequest.eApi.user_update, pForm, true, true, false, false, 0);
	}

	//説明：スマホのスクリーンのロック可否及び方向
	public static void SetScreenOrientation(bool portrait) {
		// Without loaded data nothing changes, nothing is saved and no event is raised.
		if(GameDatas == null) {
			return;
		}
		// The device mode decides the result: only the mixed mode honors the portrait argument.
		// Any other mode value changes nothing on screen but still saves and raises the event.
		switch(NoahSystemManager.Instance.OrientationMode) {
		case NoahSystemManager.eOrientationMode.PORTRAIT_AND_LANDSCAPE:
			if (portrait) {
				Screen.orientation = ScreenOrientation.Portrait;
			} else {
				Screen.orientation = ScreenOrientation.LandscapeRight;
			}
			GameDatas.screen_portrait = portrait;
			break;

		case NoahSystemManager.eOrientationMode.PORTRAIT_ONLY:
			Screen.orientation = ScreenOrientation.Portrait;
			GameDatas.screen_portrait = true;
			break;

		case NoahSystemManager.eOrientationMode.LANDSCAPE_ONLY:
			Screen.orientation = ScreenOrientation.LandscapeRight;
			GameDatas.screen_portrait = false;
			break;
		} 	// switch
		SaveData();
		if(ChangeScreenOrientation != null) {
			ChangeScreenOrientation();
		}
	} 	// SetScreenOrientation

	/// <summary>
	/// Zero until ChangeRoute has selected a route.
	/// </summary>
	public static int SelectedRouteChapterCount { get { return (s_pSelectRouteData == null) ? 0 : s_pSelectRouteData["chapter"].list.Count; } }
	public static Dictionary<string, JSONObject> RouteList { get { return s_pRouteList; } }
	/// <summary>
	/// The ratio is NaN before any version check has added to the total.
	/// </summary>
	public static float VersionCheckProgress { get { return (s_fCurVerCheckNum / s_fVerCheckNum); } }
	public static Font GameFont { get { return s_pFont; } }


    /// <summary>
    /// Static fields initialize in text order, so s_pRouteList already exists when this constructor
    /// runs.
    /// </summary>
    private static GameDataManager s_pInstance = new GameDataManager();

	/// <summary>
	/// Raised after the orientation is saved in SetScreenOrientation.
	/// </summary>
	public static System.Action ChangeScreenOrientation;
}
