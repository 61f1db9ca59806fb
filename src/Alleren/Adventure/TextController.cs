/*
 * Reveals a speaker name and a line of dialogue a few characters at a time on NGUI labels.
 * PlayText fills in the user's name placeholders, sets the total reveal time from the text length
 * and records the start time. Each frame, Update works out how many characters are due, rebuilds
 * the label text from that prefix while hiding markup, and pads it to MaxRowCnt lines. Enter cuts
 * the remaining time to zero; once time runs out, Update calls TextActionFinish, stops, and sets
 * m_bStamina on the TalkSystem of the same GameObject.
 */
using UnityEngine;
using System;

using System.Text.RegularExpressions;

namespace Alleren.Adventure
{
	/// <summary>
	/// テキスト表示担当コンポーネント
	/// </summary>
	public class TextController : MonoBehaviour
	{
		#region PublicVariable

		/// <summary>
		/// テキスト表示終了時に行いたい処理
		/// </summary>
		public Action TextActionFinish;

		/// <summary>
		/// 名前表示用
		/// </summary>
		public UILabel NameField;
		public UITexture NameBaseTex;
		/// <summary>
		/// テキスト表示用
		/// </summary>
		public UILabel TextField;
		public UITexture TextBaseTex;
	
		public UITexture CursorTex;
	
		public string ProhibitionRuleStr = "[,)｝、〕〉》」』】〙〗〟’”｠»ゝゞーァィゥェォッャュョヮヵヶぁぃぅぇぉっゃゅょゎゕゖㇰㇱㇲㇳㇴㇵㇶㇷㇸㇹㇷ゚ㇺㇻㇼㇽㇾㇿ々〻‐゠–〜～ ?!‼⁇⁈⁉・:;/。.？]";
		public int DefaultTextWindowWidth = 1245;
		public int ProhibitionRuleWindowWidth = 1290;

		private bool m_bIsPlay = false;
		#endregion


		/// <summary>
		/// チュートリアル画面表示用の文字表示間隔
		/// </summary>
		[SerializeField, Range(0.001f, 0.3f)]
		private float IntervalForCharacterDisplay = 0.05f;

		//表示用文章
		private string m_pCurText = string.Empty;
		//表示用名前
		private string m_pCurName;

		//文字が流れて行く時間
		private float m_fTimeElapsed = 1.0f;
		public float m_fTimeUntilDisplay;
		//前回表示文字数
		private int m_sLastUpdateCharacter = -1;

		public int MaxRowCnt = 3;

		private TalkSystem m_pTalkSys = null;
		private Regex m_pRegex = null;


		void Awake()
		{
			NameField.text = string.Empty;
			TextField.text = string.Empty;
			NameBaseTex.enabled = false;
			TextBaseTex.enabled = false;
			// The pattern is compiled once here, so changing ProhibitionRuleStr after Awake does
			// not change m_pRegex.
			m_pRegex = new Regex(ProhibitionRuleStr);

			CursorTex.enabled = false;

			FontChange();
		}
		/// <summary>
		/// フォント変更
		/// </summary>
		public void FontChange()
		{

		}

		public void Initialize(TalkSystem system)
		{
			m_pTalkSys = system;
		}


		#region 文のセットと表示処理
		/// <summary>
		/// テキスト表示処理を開始する
		/// </summary>
		/// <param name="data">文章のデータを渡す</param>
		/// <param name="allDisplay">全部文章を表示するか(タッチ判定は無しでありますよ)</param>
		/// <param name="fontSize">フォントのサイズ</param>
		public void PlayText(TextData data, bool allDisplay, int fontSize = 60)
		{
			//名前 
			m_pCurName = data.name;

			if(m_pCurName != string.Empty)
			{
				NameBaseTex.enabled = true;
				// Placeholders are swapped for the user's first and last names held in
				// GameDataManager.GameDatas.
				if(m_pCurName.IndexOf("%first_name%") != -1)
				{
					m_pCurName = m_pCurName.Replace("%first_name%", GameDataManager.GameDatas.user_first_name);
				}

				if(m_pCurName.IndexOf("%last_name%") != -1)
				{
					m_pCurName = m_pCurName.Replace("%last_name%", GameDataManager.GameDatas.user_last_name);
				}
			}
			else
			{
				NameBaseTex.enabled = false;
			}

			NameField.text = m_pCurName;
			TextField.text = string.Empty;

			m_pCurText = string.Empty;
			// "<br>" becomes a newline before the length is measured, so each line break counts as
			// one character of reveal time.
			m_pCurText = data.text.Replace("<br>", "\n");

			if(m_pCurText != string.Empty)
			{
				if(m_pCurText.IndexOf("%first_name%") != -1)
				{
					m_pCurText = m_pCurText.Replace("%first_name%", GameDataManager.GameDatas.user_first_name);
				}
				
				if(m_pCurText.IndexOf("%last_name%") != -1)
				{
					m_pCurText = m_pCurText.Replace("%last_name%", GameDataManager.GameDatas.user_last_name);
				}

				TextBaseTex.enabled = CursorTex.enabled = true;
			}
			else
			{
				TextBaseTex.enabled = CursorTex.enabled = false;
			}


			//オール表示なら即時描画
			if(allDisplay)
			{
				m_fTimeUntilDisplay = 0.0f;
			}
			else
			{
				// For example, 20 characters at 0.05 s each give a 1.0 s reveal.
				m_fTimeUntilDisplay = m_pCurText.Length * IntervalForCharacterDisplay;
			}

			m_fTimeElapsed = Time.time;
			// A value of -1 matches no reveal count, so the first non-zero count always redraws
			// the label.
			m_sLastUpdateCharacter = -1;
			IsPlay = true;
		}
		#endregion

		//セリフ内に存在するアニメーションタグを除外する
		private string removeAnimTag(string tmp)
		{
			// This removes each span from the first '<' to the first '>' and then recurses on the
			// result, so "a<x>b<y>c" becomes "abc".
			int tmp_Start_index = tmp.IndexOf("<");

			if(tmp_Start_index != -1)
			{
				int tmp_End_index = tmp.IndexOf(">");

				if(tmp_End_index != -1)
				{
					tmp = tmp.Remove(tmp_Start_index, (tmp_End_index - tmp_Start_index) + 1);
					tmp = this.removeAnimTag(tmp);
				}
			}

			return tmp;
		}

		private void Update()
		{
			if(m_bIsPlay == false)
			{
				return;
			}

			//現在表示された文字数
			var textIndex = (int)(Mathf.Clamp01((Time.time - m_fTimeElapsed) / m_fTimeUntilDisplay) * (m_pCurText.Length));

			//表示する文字を増やす
			if(textIndex > 0 && textIndex != m_sLastUpdateCharacter)
			{
				//表示する文字列の取得

                string changedCharacter = m_pCurText.Substring(0, textIndex);

				// changedCharacter is the revealed prefix. With 20 characters over 1.0 s, 0.5 s in
				// gives 10 characters.
				string CharacterString = string.Empty;
				string escapeString = string.Empty;
				bool isTagEscape = false;

				// Text from '[' up to ']' is held in escapeString and added whole only once the
				// ']' is revealed, so a half-typed bracket tag never shows. Text between '<' and
				// '>' is never added.
				for(int i = 0; i < changedCharacter.Length; i++)
				{
					//タグが始まっていたら無視するフラグをTrue
					if(changedCharacter[i] == '[' || changedCharacter[i] == '<')
					{ 
						isTagEscape = true;
					}

					if(isTagEscape == false)
					{
						CharacterString += changedCharacter[i];
					}
					else
					{
						if(changedCharacter[i] == ']')
						{
							isTagEscape = false;
							CharacterString = CharacterString + escapeString + "]";
							escapeString = string.Empty;
						}
						else if(changedCharacter[i] == '>')
						{
							isTagEscape = false;

							escapeString = escapeString.Substring(1);
							Debug.Log("***************escape str = " + escapeString);

                            //無視タグを本文から取り除く
                            int escape_start_i = m_pCurText.IndexOf("<");
                            int escape_end_i = m_pCurText.IndexOf(">");

                            // The first <...> span is cut out of m_pCurText itself. Later frames
                            // then measure and index the shorter string.
                            m_pCurText = m_pCurText.Substring(0, escape_start_i) + m_pCurText.Substring(escape_end_i + 1);

                            escapeString = string.Empty;


						}
						else
						{
							escapeString += changedCharacter[i];
						}
					}
				}

				//改行回数
				string[] row = CharacterString.Split('\n');
				int row_num = row.Length;

				//回数が足りなかったら改行分増やす
				for(int i = MaxRowCnt - row_num; i > 0; i--)
				{
					CharacterString += "\n";
				}


				TextField.text = CharacterString;

				//表示文字数を更新する
				m_sLastUpdateCharacter = textIndex;
			}

			//文を表示し終わったら再生フラグをfalseにする
			if(IsCompleteDisplayText)
			{
				// Once time has run out, the clamped ratio is 1, so the full text was drawn above
				// in this same frame before the callback runs.
				if(TextActionFinish != null)
				{
					TextActionFinish();
				}
				m_bIsPlay = false;
				// The TalkSystem here is looked up on this GameObject, not taken from the one
				// passed to Initialize.
				gameObject.GetComponent<TalkSystem>().m_bStamina = true;
			}
		}

		/// <summary>
		/// 文字を最後まで表示させる
		/// </summary>
		public void Enter()
		{
			if(!IsCompleteDisplayText)
			{
				// With zero remaining time, IsCompleteDisplayText turns true as soon as Time.time
				// passes the start time.
				m_fTimeUntilDisplay = 0.0f;
			}
		}

		/// <summary>
		/// フルで文字を表示したか
		/// </summary>
		public bool IsCompleteDisplayText
		{
			get
			{
				// The strict comparison means completion is reported only after the reveal time
				// has fully passed.
				return Time.time > m_fTimeElapsed + m_fTimeUntilDisplay;
			}
		}

		/// <summary>
		/// 動作状態設定用プロパティ
		/// </summary>
		public bool IsPlay
		{
			get { return m_bIsPlay; }
			private set { m_bIsPlay = value; }
		}

		public string CurName
		{
			get { return m_pCurName; }
		}

		public string CurText
		{
			get { return m_pCurText; }
		}

	}
}
