using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// API client. Posts a form to the game's server (NoahSystemManager.CurrentServerUrl plus the
/// api's path), calls ApiCallback once with the parsed reply, or with null when the request
/// fails, then destroys its own GameObject.
/// </summary>
public class ServerRequest : MonoBehaviour
{
	public enum eApi
	{
		start_up,
		timenow,
		route_update,
		user_update,
		chapters_list,
		chapter_select,
		albums_list,
		album_open,
		posts_list,
		presents_list,
		presents_receive,
		supports_list,
		messages_list,
		users_login_facebook,
		users_merge_account,
		users_report_recover_heart,
		users_news,
		users_extras,
		users_branches,
		branch_open,
		tutorial_traking,
		user_purchase,
		user_purchase_complete,
		users_disable_app_review,
	}

	public System.Action<eApi, JSONObject> ApiCallback;

	// APIごとの最後に受け取ったデータ
	private static Dictionary<eApi, JSONObject> s_pLastDataList = new Dictionary<eApi, JSONObject>();

	/// <summary>
	/// 通信開始
	/// </summary>
	/// <param name="useVersion">use version set</param>
	/// <param name="useLastData">if not connect internet then return the last data</param>
	/// <param name="noConnectCheck">not use check should connect internet</param>
	/// <param name="useLoading">use loading</param>
	public void SetParam(eApi api, WWWForm form, bool useVersion = true, bool useLastData = false, bool noConnectCheck = false, bool useLoading = false, int retryCount = 0)
	{
		StartCoroutine(request(api, form, useLastData, useLoading));
	}

	private IEnumerator request(eApi api, WWWForm form, bool useLastData, bool useLoading)
	{
		if (useLoading)
		{
			PopupController.CreateConnectingPopup();
		}

		// timenow だけは api/v1/time
		string path = (api == eApi.timenow) ? "time" : api.ToString();
		JSONObject json = null;
		using (WWW www = new WWW(NoahSystemManager.CurrentServerUrl + path, form))
		{
			yield return www;
			if (www.error == null)
			{
				json = new JSONObject(www.text);
				if (json.IsNull)
				{
					json = null;
				}
			}
			else
			{
				Debug.LogWarning(api + " : " + www.error);
			}
		}

		if (json != null)
		{
			s_pLastDataList[api] = json;
		}
		else if (useLastData && s_pLastDataList.ContainsKey(api))
		{
			json = s_pLastDataList[api];
		}

		if (useLoading)
		{
			PopupController.CloseConnectingPopup();
		}

		if (ApiCallback != null)
		{
			ApiCallback(api, json);
		}
		Destroy(gameObject);
	}
}
