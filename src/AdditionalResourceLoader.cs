using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Downloads a route's scenario data: its script zip (unzipped under persistentDataPath) and the
/// files listed in the start-up JSON's route.additional_resources.routes. Loads run one after
/// another; LoadEnd is raised when the last one has finished, unless every load was a background
/// one or one failed. A route's files are put in place only once its whole zip has been read.
/// </summary>
public class AdditionalResourceLoader
{
	public System.Action LoadEnd;

	private static AdditionalResourceLoader s_pInstance = new AdditionalResourceLoader();

	private List<string> m_pRouteQueue = new List<string>();	// ロード待ちルート(先頭がロード中)
	private List<string> m_pFileList = new List<string>();		// ロード中ルートの追加リソース
	private bool m_bWaited;		// LoadEndを待つロードがある
	private bool m_bFailed;		// 失敗したロードがある
	private int m_sFileNum;
	private int m_sLoadedNum;

	public static AdditionalResourceLoader Instance { get { return s_pInstance; } }

	/// <summary>
	/// 0..1
	/// </summary>
	public float Progress { get { return (m_sFileNum == 0) ? 1f : (float)m_sLoadedNum / m_sFileNum; } }

	/// <summary>
	/// ルートのデータをダウンロードする
	/// </summary>
	/// <param name="routeId">ルートID</param>
	/// <param name="background">裏で読むだけ(LoadEndを待つ者がいない)</param>
	public void Load(string routeId, bool background)
	{
		if (!background)
		{
			m_bWaited = true;
		}
		if (m_pRouteQueue.Contains(routeId))
		{
			return;
		}
		m_pRouteQueue.Add(routeId);
		if (m_pRouteQueue.Count == 1)
		{
			startRoute();
		}
	}

	/// <summary>
	/// バージョンアップしたルートのシナリオを読み直す
	/// </summary>
	public void ScenarioLoad()
	{
		foreach (string routeId in GameDataManager.GameDatas.route_version_up_list.ToArray())
		{
			Load(routeId, true);
		}
	}

	private void startRoute()
	{
		string routeId = m_pRouteQueue[0];
		JSONObject resources = GameDataManager.start_up_json["route"]["additional_resources"]["routes"];
		m_pFileList.Clear();
		if (resources != null && resources[routeId] != null)
		{
			foreach (JSONObject file in resources[routeId].list)
			{
				m_pFileList.Add(stripVersion(file.str));
			}
		}
		m_sFileNum = m_pFileList.Count + 1;
		m_sLoadedNum = 0;

		string zipPath = stripVersion(GameDataManager.RouteList[routeId]["script"].str);
		Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Application.persistentDataPath, zipPath)));
		ResourceLoader loader = new GameObject("AdditionalResourceLoader").AddComponent<ResourceLoader>();
		loader.BytesLoadEnd += (seq, bytes) => OnScriptLoadEnd(zipPath, bytes);
		loader.DownLoad(ResourceLoader.eResourceType.bytes, zipPath);
	}

	private void OnScriptLoadEnd(string zipPath, byte[] bytes)
	{
		m_sLoadedNum++;
		if (bytes == null || !unzip(Application.persistentDataPath + "/" + zipPath))
		{
			Debug.LogWarning("route data load failed : " + zipPath);
			m_bFailed = true;
			nextRoute();
			return;
		}
		loadNextFile();
	}

	/// <summary>
	/// persistentDataPathに解凍し、zipは消す。
	/// </summary>
	private bool unzip(string zipFile)
	{
		bool ok = true;
		try
		{
			ZipUtil.Unzip(zipFile, Application.persistentDataPath);
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("unzip failed : " + e.Message);
			ok = false;
		}
		File.Delete(zipFile);
		return ok;
	}

	private void loadNextFile()
	{
		if (m_pFileList.Count == 0)
		{
			GameData pGameData = GameDataManager.GameDatas;
			pGameData.route_version_up_list.Remove(m_pRouteQueue[0]);
			GameDataManager.SaveData();
			nextRoute();
			return;
		}
		string path = m_pFileList[0];
		m_pFileList.RemoveAt(0);
		ResourceLoader loader = new GameObject("AdditionalResourceLoader").AddComponent<ResourceLoader>();
		loader.TextureLoadEnd += (seq, tex) => { m_sLoadedNum++; loadNextFile(); };
		loader.DownLoad(ResourceLoader.eResourceType.texture, path);
	}

	private void nextRoute()
	{
		m_pRouteQueue.RemoveAt(0);
		if (m_pRouteQueue.Count > 0)
		{
			startRoute();
			return;
		}
		bool raise = m_bWaited && !m_bFailed;
		m_bWaited = false;
		m_bFailed = false;
		if (raise && LoadEnd != null)
		{
			LoadEnd();
		}
	}

	private static string stripVersion(string path)
	{
		int index = path.IndexOf('?');
		return (index == -1) ? path : path.Substring(0, index);
	}
}
