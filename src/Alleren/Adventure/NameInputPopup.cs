/*
 * Lets the player edit their surname and given name, save them, and send them to the server. Start
 * fills the two labels from GameData, and OnClickDecideBtn writes them back and posts a
 * user_update request. Both methods swap the fields the same way when select_lang is "ja", so a
 * round trip leaves each name in its own GameData field. In the Adventure scene, confirming also
 * turns touch back on for the TalkSystem before the popup closes.
 */
namespace Alleren.Adventure
{
	using UnityEngine;
	using Alleren.Lib;
	using UnityEngine.SceneManagement;

	public class NameInputPopup : LorvitiaBasePopup
	{
		/*-----変数定義-----*/
		public UILabel LastNameLbl;
		public UILabel FirstNameLbl;

		private GameData m_pGameData;
        private TouchScreenCtrl TouchScreenCtrlCom;

		//イベント：Initialize時
		protected override void Start()
		{
			/*-----処理-----*/
			base.Start ();
			m_pGameData = GameDataManager.GameDatas;

			//ユーザ表示名を初期化
            if (m_pGameData.select_lang != "ja")
            {
                LastNameLbl.text = m_pGameData.user_last_name;
                FirstNameLbl.text = m_pGameData.user_first_name;
            }
            else
            {
                // For "ja" the upper label shows user_first_name and the lower shows
                // user_last_name. OnClickDecideBtn undoes exactly this swap.
                LastNameLbl.text = m_pGameData.user_first_name;
                FirstNameLbl.text = m_pGameData.user_last_name;
            }
		}

		//イベント：決定ボタンクリック時
		public void OnClickDecideBtn()
		{
            string lastStr = LastNameLbl.text;
            string firstStr = FirstNameLbl.text;

            if (m_pGameData.select_lang != "ja")
            {
                // The label texts are saved as they are, with no check. An empty label stores an
                // empty name.
                m_pGameData.user_last_name = lastStr;
                m_pGameData.user_first_name = firstStr;
                GameDataManager.SaveData();
            }
            else
            {
                m_pGameData.user_last_name = firstStr;
                m_pGameData.user_first_name = lastStr;
                GameDataManager.SaveData();
            }

            // The request lives on a new GameObject with a ServerRequest component. No ApiCallback
            // is attached, so the reply is never read and the popup closes without waiting for it.
            GameObject commonObj = new GameObject("user_up_date_request");
            ServerRequest reqCom = commonObj.AddComponent<ServerRequest>();

            WWWForm apiData = new WWWForm();
            apiData.AddField("last_name", m_pGameData.user_last_name);
            apiData.AddField("first_name", m_pGameData.user_first_name);
            apiData.AddField("uid", m_pGameData.user_id);
            apiData.AddField("language", m_pGameData.select_lang);
            apiData.AddField("os", SystemInfo.operatingSystem);
            apiData.AddField("app_id", GameDataManager.GameDatas.app_number);
            apiData.AddField("version", Application.version);

            reqCom.SetParam(ServerRequest.eApi.user_update, apiData);

            // TalkSystem is found by object name and used only in the Adventure scene. Outside
            // that scene the popup just closes.
            if (SceneManager.GetActiveScene().name == "Adventure")
            {
                GameObject TalkSystemObj = GameObject.Find("TalkSystem");
                TalkSystemObj.GetComponent<TalkSystem>().TouchScreenCtrlCom.IsTouch = true;
            }
			//ポップアップを閉じる
			Close();
		}
	}
}
