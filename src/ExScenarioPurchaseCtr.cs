/*
 * Builds one list node per extra scenario found in the startup JSON and sends a route update when
 * a node's buy button is pressed. Start reads the user's extra scenario IDs and every route, then
 * NodeCreate copies the template once for each extra scenario and marks the ones the user already
 * has. OnClickBuyBtn reads the route and chapter back out of the node's label texts and posts them
 * through UserRouteUpdate. The server callback uses PurchaseObj, set on click, to mark that node
 * as bought.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ExScenarioPurchaseCtr : MonoBehaviour {

	/// <summary>
	/// 生成オブジェクト
	/// </summary>
	public GameObject TempletObj;

	/// <summary>
	/// 親オブジェクト
	/// </summary>
	public Transform SetParentTns;


	/// <summary>
	/// ローディング
	/// </summary>
	public GameObject Loading;

	//ユーザーデータ
	JSONObject UserExScenarioJson;

	//すべてのルートデータ
	JSONObject RoutesJson;


	//パーチェスボタンのオブジェクト
	GameObject PurchaseObj;

	/// <summary>
	/// オブジェクト作成
	/// </summary>
	void Start () {
		// Kept hidden until a buy request starts.
		Loading.SetActive (false);
		UserExScenarioJson = GameDataManager.start_up_json["user"]["extra_scenarios"];
		RoutesJson = GameDataManager.start_up_json ["route"]["routes"];

		NodeCreate ();
	}

	/// <summary>
	/// ノードを作成する
	/// </summary>
	void NodeCreate(){

		//既読のエキストラシナリオだけを抜き出しリストに入れる
		List<string> UserExList = new List<string> ();
		// An empty user list skips the loop, so every node is shown as not owned.
		if (UserExScenarioJson.Count != 0) {
			foreach(JSONObject obj in UserExScenarioJson.list){
				UserExList.Add (obj.str);
			}
		}

		//すべてのルートからエキストラシナリオデータを持つチャプターだけを抜き出す
		List<string> RouteList = new List<string>();
		List<string> ChapterList = new List<string>();
		List<string> ExIDList = new List<string>();
		List<string> TitleList = new List<string>();
		List<string> DiscriList = new List<string>();
		foreach (JSONObject obj in RoutesJson.list) {
			foreach (JSONObject ch_obj in obj["chapter"].list) {
				// Chapters with a null extra_scenarios entry add nothing.
				if (ch_obj["extra_scenarios"].IsNull == false) {
					foreach (JSONObject ex_obj in ch_obj["extra_scenarios"].list) {
						// The five lists are filled in step, so index i in each describes the same
						// extra scenario; numeric ids become strings here, e.g. 3 becomes "3".
						RouteList.Add (obj["id"].n.ToString());
						ChapterList.Add (ex_obj ["chapter"].n.ToString ());
						ExIDList.Add (ex_obj ["id"].str);
						TitleList.Add (ex_obj ["name"].str);
						// Unescape turns escape sequences such as \n in the description into real
						// characters.
						DiscriList.Add (System.Text.RegularExpressions.Regex.Unescape (ex_obj ["description"].str));
					}
				}
			}
		}

		//エキストラシナリオの数の分ノードを作成する
		for(int i = 0; i < ExIDList.Count; i++){
			GameObject exnode_Obj = GameObject.Instantiate (TempletObj);
			// Passing false keeps the template's local layout under the parent.
			exnode_Obj.transform.SetParent (SetParentTns,false);

			// The node name holds the scenario id, which OnClickBuyBtn passes on as ex_id.
			exnode_Obj.name = ExIDList [i];

			// The "Route:" and "Chapter:" prefixes are stripped again in OnClickBuyBtn, so both
			// places must use the same text.
			exnode_Obj.transform.Find ("Assets/RouteText").GetComponent<Text> ().text = "Route:" + RouteList [i];
			exnode_Obj.transform.Find ("Assets/ChapterText").GetComponent<Text> ().text = "Chapter:" + ChapterList [i];
			exnode_Obj.transform.Find ("Assets/TitleText").GetComponent<Text> ().text = TitleList [i];
			exnode_Obj.transform.Find ("Assets/DiscriText").GetComponent<Text> ().text = DiscriList [i];

			//既読で無ければ購入不可にする
			if (UserExList.Contains (ExIDList [i]) == false) {
				exnode_Obj.transform.Find ("Image").gameObject.SetActive (false);
			} else {
				exnode_Obj.transform.Find ("Assets/BuyBtn/Text").GetComponent<Text> ().text = "購\n入\n済";
			}
		}
		// The template is destroyed after all copies are made, so nodes cannot be built from it
		// later.
		GameObject.Destroy (TempletObj);
	}

	//---ボタン一覧-------------------------------

	/// <summary>
	/// 課金ボタンが押された
	/// </summary>
	public void OnClickBuyBtn(GameObject Obj){

		// Hidden again only when the callback gets a non-null response.
		Loading.SetActive (true);

		//パーチェスボタンの保持
		PurchaseObj = Obj;

		string TempRoutestr = Obj.transform.Find ("Assets/RouteText").GetComponent<Text> ().text;
		// For example "Route:2" becomes "2".
		TempRoutestr = TempRoutestr.Replace ("Route:", string.Empty);

		string TempChapterid = Obj.transform.Find ("Assets/ChapterText").GetComponent<Text> ().text;
		TempChapterid = TempChapterid.Replace ("Chapter:", string.Empty);

		UserRouteUpdate (Obj.name, TempRoutestr, TempChapterid);
	}

	/// <summary>
	/// 解除条件を満たしたので解除申請
	/// </summary>
	void UserRouteUpdate(string ex_id, string route, string chapter){
		GameData instance = GameDataManager.GameDatas;
		// Each request gets its own new GameObject carrying the ServerRequest.
		GameObject uu = new GameObject ("USER_ROUTE_UPDATE");
		ServerRequest server_request = uu.AddComponent<ServerRequest> ();
		server_request.ApiCallback += OnCallbackDebugExBuy;

		WWWForm form = new WWWForm ();
		form.AddField ("route_id", route);
		form.AddField ("chapter_id", chapter);
		form.AddField ("scenario_id", instance.scenario_id);
		form.AddField ("line", instance.action_index.ToString ());
		form.AddField ("extra_scenario_id", ex_id);
		form.AddField ("extra_line", "0");
		form.AddField ("heart", instance.tap_stamina);
		form.AddField ("extra_heart", instance.extra_tap_stamina);
		form.AddField ("enjoyment", instance.special_branch);
		form.AddField ("app_id", instance.app_number);
		form.AddField ("uid", instance.user_id);
		form.AddField ("language", instance.select_lang);
		form.AddField ("os", SystemInfo.operatingSystem);
		form.AddField ("version", Application.version);
		server_request.SetParam (ServerRequest.eApi.route_update, form, true, true, false, false);
	}

	//コールバック
	void OnCallbackDebugExBuy(ServerRequest.eApi apiType, JSONObject json) {
		// On a null response nothing changes and the loading overlay stays visible.
		if (null != json) {
			PurchaseObj.transform.Find ("Image").gameObject.SetActive (true);
			PurchaseObj.transform.Find ("Assets/BuyBtn/Text").GetComponent<Text> ().text = "購\n入\n済";
			// Cleared so a later callback cannot change this node again.
			PurchaseObj = null;
			Loading.SetActive (false);
		}
	}


}
