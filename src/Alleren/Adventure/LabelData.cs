/*
 * Marks a named position in the step list from a label: tag; the name is the text between the
 * first and second ':'.
 */
using UnityEngine;

namespace Alleren.Adventure
{
	public class LabelData : ScriptData
	{
		public string label_name = null;
		
		/// <summary>
		/// ジャンプ位置
		/// </summary>
		/// <param name="label_name">ラベル名.</param>
		public LabelData(string label_name)
		{
			TypeName = typeof(LabelData);
			this.label_name = label_name;
		}
		
		public override string ToString ()
		{
			return string.Format ("label data:label_name={0}", this.label_name);
		}
	}
}
