/*
 * Shows the partner list. Initialize clones one row per JSON entry and flags the current route's
 * partner as new when recovery is ready. Tapping a row opens MessageView with that partner's id
 * and JSON. The back button destroys the rows and closes the message screen.
 */
using UnityEngine;
using System.Collections.Generic;
using Alleren.Lib;

namespace Alleren.Message
{
	public class PartnerSelectView : MonoBehaviour 
	{
		#region "メンバー変数"
		public MessageContentsCtrl		MessageContentsCtrlCom;
		public UIScrollView				ScrollViewCom;
		public GameObject				TemplateContents;

		SoundManager					m_pSoundMng					= null;
		List<PartnerContent>			m_pContentList				= null;
		#endregion

		void Awake () 
		{
			m_pSoundMng		= SoundManager.Instance;
			m_pContentList	= new List<PartnerContent>();
		}

		public void Initialize(JSONObject messageData)
		{
			// 今のパートナーID
			var routeID = int.Parse(GameDataManager.GameDatas.route_id) - 1;
			// The current partner is route_id minus one, raised to at least 1: route_id 3 gives
			// partner 2, while 1 or 2 give partner 1.
			if(routeID <= 0)
			{
				routeID = 1;
			}

			var listCnt = messageData.list.Count;
			JSONObject partnerData;
			GameObject contents;
			PartnerContent content;
			for(int i = 0; i < listCnt; i++)
			{
				partnerData					= messageData.list[i];
				contents					= GameObject.Instantiate(TemplateContents);
				contents.transform.parent	= ScrollViewCom.transform;
				contents.transform.localScale			= Vector2.one;
				// Rows are 175 apart starting at y 450, so row 2 sits at 150. The row's name is
				// its index, which OnClickContent parses back.
				contents.transform.localPosition		= new Vector2(-375f, 450f - i * 175f);
				contents.name				= i.ToString();
				contents.SetActive(true);

				content						= new PartnerContent(contents, partnerData);
				m_pContentList.Add(content);
				// Partner ids are 1-based list positions, and MessageView uses them as its log
				// keys.
				content.PartnerId			= i + 1;

				if(content.PartnerId == routeID && TimeManager.Instance.CheckTimeRecovery())
				{
					content.NewTex.enabled	= true;
				}
			}
			// The template is hidden after cloning, so OnClickHeader's active-only destroy keeps
			// it.
			TemplateContents.SetActive(false);
		}

		public void CheckReadState()
		{
			// 回復してなかったら既読かのチェックをつけない
			if(!TimeManager.Instance.CheckTimeRecovery())
			{
				// Only hides marks and never turns them back on.
				foreach(var w in m_pContentList)
				{
					w.NewTex.enabled = false;
				}
			}
		}

		/// <summary>
		/// コンテンツをタップ
		/// </summary>
		/// <param name="obj">タップしたオブジェクト</param>
		public void OnClickContent(GameObject obj)
		{
			var index = int.Parse(obj.name);
			MessageContentsCtrlCom.ShowMessageView(m_pContentList[index].PartnerId, m_pContentList[index].JsonData);
		}

		/// <summary>
		/// ヘッダーのバックボタン
		/// </summary>
		public void OnClickHeader()
		{
			// SE再生
			m_pSoundMng.PlaySe(SoundManager.eSe.Cancel);

			// Contentを全て消す
			// ※Templateが見えないように注視
			foreach(Transform tra in ScrollViewCom.transform)
			{
				if(tra.gameObject.activeInHierarchy)
				{
					Destroy(tra.gameObject);
				}
			}
			m_pContentList.Clear();

			// メッセージ終了
			MessageContentsCtrlCom.CloseMessageContents();
		}
	}
}
