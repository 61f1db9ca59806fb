/*
 * Records a chapter jump from a go_chapter tag: the chapter index as text and an optional label
 * within that chapter.
 */
using UnityEngine;

namespace Alleren.Adventure
{
	public class GoChapterData : ScriptData
	{
		public string chapter_index = null;
		/// <summary>
		/// Empty string when the tag gave no label.
		/// </summary>
		public string label_name = null;
		
		/// <summary>
		/// ジャンプ位置
		/// </summary>
		/// <param name="index">チャプターindex.</param>
		/// <param name="label_name">ラベル名.</param>
		public GoChapterData(string index, string label_name)
		{
			TypeName = typeof(GoChapterData);
			this.chapter_index = index;
			this.label_name = label_name;
		}
		
		public override string ToString ()
		{
			return string.Format ("go chapter data:chapter_index={0} label_name={1}", this.chapter_index, this.label_name);
		}
	}
}
