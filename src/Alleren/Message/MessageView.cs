/*
 * Runs the chat screen for one partner as a state machine that advances once per frame. Initialize
 * supplies the partner id and that partner's JSON and restarts at INIT. Update then parses the
 * messages and redraws saved exchanges from the game data's message log. When TimeManager reports
 * recovery, it plays one new exchange: the partner's message, the player's chosen answer, a read
 * mark, the partner's reply, a reward, and a saved log entry. createBalloon stacks balloons
 * downward in the scroll view using one shared Y cursor. A reply-choice panel slides up from
 * OnClickReplyBtn and back down from OnClickReply, and the choice made there lets USER_SAY
 * continue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Alleren.Lib;

namespace Alleren.Message
{
	public class MessageView : MonoBehaviour 
	{
		#region "メンバ変数"
		/// <summary>
		/// Update advances states with m_eSeq++, so the declaration order here is the order it
		/// walks through. Inserting or reordering members changes the flow.
		/// </summary>
		public enum Sequence
		{
			INIT,
			LOG_LOAD,
			PARTNER_SAY,
			USER_SAY,
			PARTNER_REPLY,
			GET_BONUS,
			SAVE_LOG,
			END,
		}

		public UILabel 								PartnerNameLbl;
		public UILabel[]							ReplyLbls;
		public MessageContentsCtrl					MessageContentsCtrlCom;
		public UIScrollView 						ScrollViewCom;
		public GameObject							TemplatePartnerBalloon;
		public GameObject							TemplateUserBalloon;
		public Transform							SelectContentsTra;

		public float								DefBalloonPosY			= 450f;
		public float								BalloonDistance			= 10f;
		public float								ReadTime				= 2f;
		public float								ReplyTime				= 3f;
		public float								BonusDelayTime			= 3f;
		public float								SelectContentsOpenY		= 150f;
		public float								SelectContentsCloseY	= -200f;
		public float								MoveRate				= 200f;

		public UITexture 							ReplyBtnTex;

		Texture2D									m_pReadImg				= null;
		Texture2D									m_pNoReadImg			= null;
		SoundManager 								m_pSoundMng				= null;

		Sequence									m_eSeq					= Sequence.INIT;
		int											m_sPartnerId;
		/// <summary>
		/// Holds the answer id chosen by OnClickReply. -1 means nothing is chosen yet, which keeps
		/// USER_SAY waiting.
		/// </summary>
		int											m_sSelReply				= -1;

		/// <summary>
		/// These are set by the reply button and the reply choice, and Update clears them once the
		/// panel reaches m_fTargetPosY. Both directions share that one target.
		/// </summary>
		bool										m_bOpen;
		bool										m_bClose;
		float										m_fTargetPosY;

		/// <summary>
		/// Y position for the next balloon. INIT sets it to DefBalloonPosY, and it falls by each
		/// balloon's height plus BalloonDistance.
		/// </summary>
		float										m_fCurBalloonPosY;
		string										m_pMessageTimeStr;
		string										m_pAnswerTimeStr;
		string										m_pReplyTimeStr;
		/// <summary>
		/// Seconds counted in PARTNER_REPLY and GET_BONUS, reset to 0 at each phase change.
		/// </summary>
		float										m_fTimer;
		bool										m_bRead;

		List<BalloonContent>						m_pBalloonContentList	= null;

		JSONObject									m_pMessageData			= null;
		string										m_pSelectLang			= null;
		bool										m_bReply;						// 返信を今日既に終えたか

		Dictionary<int, PartnerMsgData>				m_pMessageList			= null;
		/// <summary>
		/// Parsed from GameData.message_log. It is an object keyed by the partner id string, and
		/// each key holds an array of logged exchanges that SAVE_LOG caps at three.
		/// </summary>
		JSONObject									m_pMessageLogList		= null;
		PartnerMsgData								m_pCurMessageData		= null;

		GameData									m_pGameData				= null;
		TimeManager									m_pTimeMng				= null;
		#endregion

		#region "初期処理"
		void Start () 
		{
			m_pSoundMng						= SoundManager.Instance;
			m_pBalloonContentList			= new List<BalloonContent>();
			TemplatePartnerBalloon.SetActive(false);
			TemplateUserBalloon.SetActive(false);

			// リストの初期化
			m_pGameData						= GameDataManager.GameDatas;
			m_pSelectLang					= m_pGameData.select_lang;
			m_pMessageList					= new Dictionary<int, PartnerMsgData>();
			m_pMessageLogList				= new JSONObject(m_pGameData.message_log);

			// イメージのロード
			m_pReadImg						= CommonResourceManager.GetTexture("resource/texture/message/read_on.png");
			m_pNoReadImg					= CommonResourceManager.GetTexture("resource/texture/message/read_off.png");

			// TimeManager
			m_pTimeMng						= TimeManager.Instance;
		}

		/// <summary>
		/// Update does nothing until message data is set. Resetting to INIT repeats parsing and log
		/// loading for the new partner.
		/// </summary>
		public void Initialize(int partnerId, JSONObject messageData)
		{
			m_sPartnerId	= partnerId;
			m_pMessageData	= messageData;
			m_eSeq			= Sequence.INIT;
		}
		#endregion

		#region "更新処理"
		void Update () 
		{
			if(m_pMessageData == null)
			{
				return;
			}

			switch(m_eSeq)
			{
				// 初期化
				case Sequence.INIT:
				{
					// パートナーの名前取得
					PartnerNameLbl.text	= m_pMessageData["partner_name"][m_pSelectLang].str;
					
					// 会話の取得
					var messages		= m_pMessageData["partner_messages"];
					m_pMessageList.Clear();
					PartnerMsgData data	= null;
					// Dictionary.Add throws on a duplicate message_id, so each message in the JSON
					// needs a distinct id.
					foreach(var w in messages.list)
					{
						data = new PartnerMsgData(w, m_pSelectLang);
						m_pMessageList.Add(data.message_id, data);
					}

					m_fCurBalloonPosY	= DefBalloonPosY;
					m_sSelReply			= -1;
					m_fTimer			= 0;
					m_bRead				= false;
					m_eSeq++;
				}
				break;

				// セーブの会話を取得する
				case Sequence.LOG_LOAD:
				{
					// Stays 1 when this partner has no log. Otherwise it becomes one past the last
					// logged message_id.
					int nextId = 1;
					string pIdStr = m_sPartnerId.ToString();
					if(m_pMessageLogList != null && !m_pMessageLogList.IsNull && m_pMessageLogList.keys.Contains(pIdStr))
					{
						var logData	= m_pMessageLogList[pIdStr];
						PartnerMsgData msgData	= null;
						string timeStr;
						// Each log entry redraws its three balloons with their stored times. The
						// logged message_id and answer_id must exist in the parsed data, or the
						// lookup throws.
						foreach( var w in logData.list)
						{
							msgData = m_pMessageList[(int)w["message_id"].n];

							// A missing time field gives an empty time label.
							if(w["message_time"] != null)
							{
								timeStr = w["message_time"].str;
							}
							else
							{
								timeStr = string.Empty;
							}
							createBalloon(TemplatePartnerBalloon	, "partner_say"		, msgData.message	 	, timeStr);

							if(w["answer_time"] != null)
							{
								timeStr = w["answer_time"].str;
							}
							else
							{
								timeStr = string.Empty;
							}
							// isRead true shows past answers with the read image at once.
							createBalloon(TemplateUserBalloon		, "user_say"		, msgData.answers[(int)w["answer_id"].n].AnswerText, timeStr, m_pReadImg, m_pNoReadImg, true);

							if(w["reply_time"] != null)
							{
								timeStr = w["reply_time"].str;
							}
							else
							{
								timeStr = string.Empty;
							}
							createBalloon(TemplatePartnerBalloon	, "partner_reply"	, msgData.answers[(int)w["answer_id"].n].ResultText	, timeStr);

							nextId = msgData.message_id;
						}
						// For example, logged ids 3, 4, 5 give nextId 6.
						nextId++;
					}

					// 返信から一日経ったかを取得
					if(TimeManager.Instance.CheckTimeRecovery())
					{
						if(m_pMessageList.ContainsKey(nextId))
						{
							m_pCurMessageData = m_pMessageList[nextId];
						}
						else
						{
							// Wraps back to message 1 when the next id is past the last message,
							// for example nextId 6 when the messages are 1 to 5.
							m_pCurMessageData = m_pMessageList[1];
						}

						// The choices are the answers with ids 1 and 2, so every message needs
						// both, and the ids OnClickReply reads from names must match them.
						ReplyLbls[0].text = m_pCurMessageData.answers[1].AnswerText;
						ReplyLbls[1].text = m_pCurMessageData.answers[2].AnswerText;

						m_bReply	= false;
						ReplyBtnTex.color = Color.white;

						// 返信可能な状態までシーケンス移行
						m_eSeq ++;
					}
					else
					{
						m_bReply	= true;
						ReplyBtnTex.color = Color.gray;

						// 終了
						m_eSeq = Sequence.END;
					}
				}
				break;


				// パートナーの文章
				case Sequence.PARTNER_SAY:
				{
					// 取得したメッセージの生成
					m_pMessageTimeStr = m_pTimeMng.GetRecoveryTimeStr();
					// The partner message is stamped with the recovery time, not the current time.
					createBalloon(TemplatePartnerBalloon, "partner_say", m_pCurMessageData.message, m_pMessageTimeStr);

					m_eSeq++;
				}
				break;

				// ユーザーの文章
				case Sequence.USER_SAY:
				{
					// Stays in this state frame after frame until OnClickReply sets m_sSelReply.
					if(m_sSelReply != -1)
					{
						// 返信文の生成
						m_pAnswerTimeStr = m_pTimeMng.GetNowTimeStr();
						// No isRead is passed, so this balloon starts with the unread image until
						// PARTNER_REPLY marks it.
						createBalloon(TemplateUserBalloon, "user_say", m_pCurMessageData.answers[m_sSelReply].AnswerText, m_pAnswerTimeStr, m_pReadImg, m_pNoReadImg);
						m_fTimer = 0;

						m_eSeq++;
					}
				}
				break;

				// パートナーの返信
				case Sequence.PARTNER_REPLY:
				{
					// 開封時間の取得
					m_fTimer += Time.deltaTime;
					// The wait has two stages. After ReadTime the user's answer is marked read,
					// and after ReplyTime more the reply appears. With the defaults of 2 and 3,
					// the reply comes about 5 s after the answer.
					if(!m_bRead)
					{
						if(m_fTimer > ReadTime)
						{
							// 開封時間の更新
							m_fTimer = 0;

							// 開封!
							m_pBalloonContentList[m_pBalloonContentList.Count - 1].Read();
							m_bRead = true;
							Debug.Log("READ !");
						}
					}
					else
					{
						if(m_fTimer > ReplyTime)
						{
							// 返事時間の更新
							m_pReplyTimeStr = m_pTimeMng.GetNowTimeStr();
							createBalloon(TemplatePartnerBalloon, "partner_reply", m_pCurMessageData.answers[m_sSelReply].ResultText, m_pReplyTimeStr);
							Debug.Log("REPLY !");
							m_fTimer = 0;

							m_eSeq++;
						}
					}
				}
				break;

				// ボーナスの表示
				case Sequence.GET_BONUS:
				{
					// バルーンが全て表示されてから
					m_fTimer += Time.deltaTime;
					// This return leaves Update entirely, so the panel slide code below does not
					// run on these frames.
					if(m_fTimer < BonusDelayTime)
					{
						return;
					}

					// current popupが無くなったのを確認したら
					if(!PopupController.IsCurrentPopup)
					{
						string	label	= string.Empty;

						int reward = m_pCurMessageData.answers[m_sSelReply].RewardValue;
						// heart adds the reward to tap_stamina, and special_branch adds it to
						// special_branch. GameDataManager.SaveData runs in the next step.
						switch(m_pCurMessageData.answers[m_sSelReply].RewardType)
						{
							case AnswerData.eReward.heart:
								label	= CommonResourceManager.GetLabelText("label_get_heart");
								m_pGameData.tap_stamina += reward;
								break;

							case AnswerData.eReward.special_branch:
								label	= CommonResourceManager.GetLabelText("label_get_special_branch");
								m_pGameData.special_branch += reward;
								break;
						}

						// 次へ
						m_eSeq++;
					}
				}
				break;

				// 会話ログの保存
				case Sequence.SAVE_LOG:
				{
					// One log entry holds the message id, the chosen answer id and the three time
					// strings, which LOG_LOAD reads back.
					JSONObject saveObj	= JSONObject.Create(JSONObject.Type.ARRAY);
					JSONObject data 	= JSONObject.Create(JSONObject.Type.OBJECT);
					data.AddField("message_id"	, m_pCurMessageData.message_id);
					data.AddField("answer_id"	, m_sSelReply);
					data.AddField("message_time", m_pMessageTimeStr);
					data.AddField("answer_time"	, m_pAnswerTimeStr);
					data.AddField("reply_time"	, m_pReplyTimeStr);
					saveObj.Add(data);

					string pIdStr = m_sPartnerId.ToString();
					if(m_pMessageLogList == null || m_pMessageLogList.IsNull)
					{
						m_pMessageLogList	= JSONObject.Create(JSONObject.Type.OBJECT);
					}

					// A new partner key gets a one-element array, and an existing key gets the
					// entry appended.
					if(!m_pMessageLogList.keys.Contains(pIdStr))
					{
						m_pMessageLogList.AddField(pIdStr, saveObj);
					}
					else
					{
						m_pMessageLogList[pIdStr].Add(data);
					}

					// 3個以上ログを保存しない
					if(m_pMessageLogList[pIdStr].Count > 3)
					{
						// 先頭から削除していく
						m_pMessageLogList[pIdStr].list.RemoveAt(0);
					}

					// ゲームデータに保存
					m_pGameData.message_log	= m_pMessageLogList.ToString();

					// ローカルに保存
					GameDataManager.SaveData();

					// 時間もリセットしておく
					TimeManager.Instance.ResetRecoveryTime();
					
					// Moves to END once the recovery time that LOG_LOAD checks has been reset.
					m_eSeq++;
				}
				break;


				case Sequence.END:
				break;
			}


			// 下から滑ってくるアレ
			if(m_bOpen)
			{
				// Moves up at MoveRate units per second and snaps to the target once past it.
				// Going from -200 to 150 at 200 takes 1.75 s.
				Vector2 localPos = SelectContentsTra.localPosition;
				localPos.y += MoveRate * Time.deltaTime;

				if(localPos.y > m_fTargetPosY)
				{
					m_bOpen = false;
					localPos.y = m_fTargetPosY;
				}
				SelectContentsTra.localPosition = localPos;
			}

			// Works like the opening slide, but moves down toward SelectContentsCloseY.
			if(m_bClose)
			{
				Vector2 localPos = SelectContentsTra.localPosition;
				localPos.y -= MoveRate * Time.deltaTime;
				
				if(localPos.y < m_fTargetPosY)
				{
					m_bClose = false;
					localPos.y = m_fTargetPosY;
				}
				SelectContentsTra.localPosition = localPos;
			}
		}

		void OnGetBonus()
		{
			Hashtable args = new Hashtable();
		}
		#endregion

		#region "メイン処理"
		/// <summary>
		/// Clones a template under the scroll view at the cursor and fills it through
		/// BalloonContent. It records the balloon so PARTNER_REPLY can mark the last one read. Once
		/// the cursor is below 0, the scroll view pivot switches to Bottom and resets, keeping the
		/// newest balloons in view. The cursor then falls by the balloon's height plus
		/// BalloonDistance: at 450, with a 100-high balloon and distance 10, the next balloon goes
		/// to 340.
		/// </summary>
		private void createBalloon( GameObject template, 
									string objName,
									string message,
									string time,
									Texture2D readImg = null,
									Texture2D noReadImg = null,
									bool isRead = false)
		{
			GameObject content							= GameObject.Instantiate(template);
			content.transform.parent					= ScrollViewCom.transform;
			content.transform.localScale				= Vector2.one;
			content.transform.localPosition				= new Vector2(0f, m_fCurBalloonPosY);
			content.name								= objName;

			var balloonContent							= new BalloonContent(content, readImg, noReadImg, isRead);
			balloonContent.SetMessage(message, time);
			m_pBalloonContentList.Add(balloonContent);
			// Clones copy the template's inactive state from Start, so they are switched on here.
			content.SetActive(true);
			
			// 座標を調整
			if(m_fCurBalloonPosY < 0)
			{
				// 下から離していくときはPivot操作とリセット
				if(ScrollViewCom.contentPivot == UIWidget.Pivot.TopLeft)
				{
					ScrollViewCom.contentPivot = UIWidget.Pivot.Bottom;
				}
				ScrollViewCom.ResetPosition();
			}
			m_fCurBalloonPosY -= balloonContent.GetHeight() + BalloonDistance;
		}

		/// <summary>
		/// 返信ボタン
		/// </summary>
		public void OnClickReplyBtn()
		{
			// Ignored once today's reply is done or a choice has been made.
			if(m_bReply)
			{
				return;
			}

			if(!m_bOpen)
			{
				m_bOpen			= true;
				m_fTargetPosY	= SelectContentsOpenY;
			}
		}

		/// <summary>
		/// 返信選択肢
		/// </summary>
		/// <param name="obj">選択肢オブジェクト</param>
		public void OnClickReply(GameObject obj)
		{
			var objName = obj.name;
			// The answer id is the last character of the button's name, so names must end in a
			// single digit matching an answer id. A name ending in 2 selects answer 2.
			var index	= int.Parse(objName.Substring(objName.Length - 1, 1));

			// A second tap while the panel is closing is ignored, so the first choice is kept.
			if(!m_bClose)
			{
				m_bClose		= true;
				m_fTargetPosY	= SelectContentsCloseY;

				m_sSelReply		= index;
				m_bReply		= true;
				ReplyBtnTex.color = Color.gray;
			}
		}

		/// <summary>
		/// ヘッダーのバックボタン
		/// </summary>
		public void OnClickHeader()
		{
			// SE再生
			m_pSoundMng.PlaySe(SoundManager.eSe.Cancel);

			// 会話文以下を全て消す
			foreach(Transform tra in ScrollViewCom.transform)
			{
				// Only active children are destroyed, so any inactive template under the scroll
				// view is kept.
				if(tra.gameObject.activeInHierarchy)
				{
					Destroy(tra.gameObject);
				}
			}

			// パートナー一覧画面を表示
			MessageContentsCtrlCom.ShowPartnerSelectView();
		}
		#endregion
	}

	/// <summary>
	/// Wraps one balloon clone: it finds the Bg, Message, Time and optional Read children and sizes
	/// the background to the text. A stored read image marks a user balloon, which gets wider
	/// margins and can switch to the read image.
	/// </summary>
	public class BalloonContent
	{
		#region "初期処理"
		public GameObject		Content;
		public UITexture		BgTex;
		public UILabel			MessageLbl;
		public UILabel			TimeLbl;
		public UITexture		ReadTex;

		const int PARTNER_WIDTH_MARGIN	= 55;
		const int PARTNER_HEIGHT_MARGIN	= 40;

		const int USER_WIDTH_MARGIN		= 90;
		const int USER_HEIGHT_MARGIN	= 40;

		Texture2D				m_pReadImg		= null;

		/// <summary>
		/// With no Read child, or a null noReadImg, m_pReadImg stays null and the balloon is sized
		/// as a partner balloon. A missing Bg, Message or Time child throws here.
		/// </summary>
		public BalloonContent(GameObject content, Texture2D readImg = null, Texture2D noReadImg = null, bool isRead = false)
		{
			Content			= content;
			var tra			= content.transform;
			BgTex			= tra.Find("Bg"			).GetComponent<UITexture>();
			MessageLbl		= tra.Find("Message"	).GetComponent<UILabel>();
			TimeLbl			= tra.Find("Time"		).GetComponent<UILabel>();
			Transform tempTra = tra.Find("Read");
			if(tempTra != null)
			{
				ReadTex		= tempTra.GetComponent<UITexture>();
				if(noReadImg == null)
				{
					return;
				}
				ReadTex.mainTexture = isRead ? readImg : noReadImg;
			}

			if(readImg != null)
			{
				m_pReadImg		= readImg;
			}
		}
		#endregion

		#region "メイン処理"
		public void SetMessage(string message, string time)
		{
			// 区切りの変換
			var tempMessage = message.Replace("<br>", "\n");
			MessageLbl.text = tempMessage;

			// 背景の大きさ合わせ
			if(m_pReadImg == null)
			{
				// For example, printed text of 200 by 60 on a user balloon gives 290 by 100, and
				// the width is then raised to the 300 minimum.
				BgTex.width		= (int)MessageLbl.printedSize.x + PARTNER_WIDTH_MARGIN;
				BgTex.height	= (int)MessageLbl.printedSize.y + PARTNER_HEIGHT_MARGIN;
			}
			else
			{
				BgTex.width		= (int)MessageLbl.printedSize.x + USER_WIDTH_MARGIN;
				BgTex.height	= (int)MessageLbl.printedSize.y + USER_HEIGHT_MARGIN;
			}

			if(BgTex.width < 300)
			{
				BgTex.width = 300;
			}

			TimeLbl.text = time;
		}

		/// <summary>
		/// Has an effect only on balloons built with a read image and a Read child. The texture
		/// widget is resized to the image.
		/// </summary>
		public void Read()
		{
			if(ReadTex != null)
			{
				if(m_pReadImg != null)
				{
					ReadTex.mainTexture = m_pReadImg;
					ReadTex.width		= m_pReadImg.width;
					ReadTex.height		= m_pReadImg.height;
				}
			}
		}
		#endregion

		/// <summary>
		/// Returns the background height set by SetMessage, which createBalloon uses to step the
		/// cursor.
		/// </summary>
		public float GetHeight()
		{
			return BgTex.height;
		}
	}

	/// <summary>
	/// Parses one answer. The reward type string must name an eReward member or Enum.Parse throws,
	/// and the reward value must be a numeric string for int.Parse.
	/// </summary>
	class AnswerData
	{
		public enum eReward
		{
			heart,
			special_branch,
		}

		internal AnswerData(JSONObject data, string select_lang)
		{
			AnswerId			= (int)data["answer_id"].n;
			var reward			= data["reward"];
			RewardType			= (eReward)System.Enum.Parse(typeof(eReward), reward["type"].str);
			RewardValue			= int.Parse(reward["value"].str);
			AnswerText			= data["answer"][select_lang].str;
			ResultText			= data["result"][select_lang].str;
		}

		internal int			AnswerId;			// キーとして使うため		
		internal eReward		RewardType;
		internal int			RewardValue;
		internal string			AnswerText;
		internal string 		ResultText;
	}

	/// <summary>
	/// Holds one partner message with its answers keyed by answer id. A duplicate answer id throws
	/// in Dictionary.Add.
	/// </summary>
	class PartnerMsgData
	{
		#region "メンバー変数"
		internal int 							message_id;
		internal string 						message;
		internal Dictionary<int, AnswerData>	answers;
		#endregion

		#region "初期処理"
		internal PartnerMsgData(JSONObject data, string select_lang)
		{
			message_id = (int)data["message_id"].n;
			message = data["message"][select_lang].str;

			var answerDataList = data["answers"];
			answers = new Dictionary<int, AnswerData>();
			AnswerData answerData = null;
			foreach(var w in answerDataList.list)
			{
				answerData = new AnswerData(w, select_lang);
				answers.Add(answerData.AnswerId, answerData);
			}
		}
		#endregion
	}
}
