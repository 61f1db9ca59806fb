/*
 * Carries the spec number of one ordinary option as text; the script parser emits one per option
 * line, and WantSelectData returns the value unchanged.
 */
using UnityEngine;

namespace Alleren.Adventure
{
	/// <summary>
	/// 恋愛度加算選択時.サーバに送信する.
	/// </summary>
	public class PushUserSelectData : ScriptData
	{
		public string good_feeling_point = null;
		public PushUserSelectData(string feeling)
		{
			this.good_feeling_point = feeling;
		}

		public string WantSelectData()
		{
			return this.good_feeling_point;
		}
	}
}
