/*
 * Holds one line of dialogue: the speaker name current when the text tag was read, and the text
 * itself. A text_close tag produces one with both empty.
 */
using UnityEngine;

namespace Alleren.Adventure
{
	public class TextData : ScriptData
	{
		//<name:山杉　剛:text:負けないよ！><text_close>
		public string name = null;
		public string text = null;
		/// <summary>
		/// テキストを用いるクラス.任意のタグを使用
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="text">Text.</param>
		public TextData (string name, string text)
		{
			TypeName = typeof(TextData);
			this.name = name;
			this.text = text;
		}
		
		public override string ToString ()
		{
			return string.Format ("text data:name={0},text={1}", name, text);
		}
	}
}
