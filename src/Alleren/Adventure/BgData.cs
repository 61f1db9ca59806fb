/*
 * Holds a background change: an image name and a transition kind. An empty name comes from the
 * bg_black tag, and the script parser always passes fade_in_out.
 */
using UnityEngine;

namespace Alleren.Adventure
{
	public class BgData : ScriptData
	{
		public string file_name = null;
		public AnimType anim_type;
		
		/// <summary>
		/// 背景のデータ
		/// </summary>
		/// <param name="file_name">背景の名前.</param>
		/// <param name="anim_type">背景のアニメーションの種類.</param>
		public BgData(string file_name, AnimType anim_type = AnimType.fade_in_out)
		{
			TypeName = typeof(BgData);
			this.file_name = file_name;
			this.anim_type = anim_type;
		}
		
		public enum AnimType
		{
			fade_in_out = 0,
			slidin_left = 1,
			slidein_right = 2,
			blackout_then_show = 3,
			whiteout_then_show = 4
		}
		
		public override string ToString ()
		{
			return string.Format ("bg data:file_name={0},anim_type={1}", this.file_name,this.anim_type);
		}
	}
}
