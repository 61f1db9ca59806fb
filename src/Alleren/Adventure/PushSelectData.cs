/*
 * Holds a chosen option index as text and logs it when constructed.
 */
using UnityEngine;

namespace Alleren.Adventure
{
	/// <summary>
	/// 通常の選択肢選択時.サーバには送信しない
	/// </summary>
	public class PushSelectData : ScriptData
	{
		public string select_index = null;
		
		public PushSelectData(string index)
		{
			this.select_index = index;
			Debug.Log (select_index);
		}
	}
}
