/*
 * Gathers the options between love_select_start and love_select_end as special_branch and
 * jump-label pairs with empty text. GetNormalSelect returns the option with the lowest value,
 * GetGoodSelect the one with the highest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alleren.Adventure
{
	public class LoveSelectData : ScriptData
	{
		public List<Select> select_list = null;
		/// <summary>
		/// Taken from the start tag's text after the first comma.
		/// </summary>
		public string LoveSelectName;

		public LoveSelectData(string path)
		{
			TypeName = typeof(LoveSelectData);
			this.select_list = new List<Select> ();
			this.LoveSelectName = path;
		}
		
		public void AddSelect(int special_branch, string jump_label) {
			this.select_list.Add (new Select (special_branch,jump_label, string.Empty));
		}

		/// <summary>
		/// For values 1, 5, 2 this returns the 1 option; ties keep the earliest option, and no
		/// options gives null.
		/// </summary>
		public Select GetNormalSelect() {
			Select normalOne = null;
			foreach (Select scenario in this.select_list) {
				if(normalOne == null) {
					normalOne = scenario;
				} else {
					if(scenario.special_branch < normalOne.special_branch) {
						normalOne = scenario;
					}
				}
			}
			return normalOne;
		}

		/// <summary>
		/// For values 1, 5, 2 this returns the 5 option; ties and an empty list behave as in
		/// GetNormalSelect.
		/// </summary>
		public Select GetGoodSelect() {
			Select goodOne = null;
			foreach (Select scenario in this.select_list) {
				if(goodOne == null) {
					goodOne = scenario;
				}else {
					if(scenario.special_branch > goodOne.special_branch) {
						goodOne = scenario;
					}
				}
			}
			return goodOne;
		}

		public override string ToString ()
		{
			string tag = "love select data:";
			foreach (Select set in this.select_list) {
				tag += string.Format ("special_branch={0},jump_label={1},text={2}/",set.special_branch,set.jump_label,set.select_text);
			}
			return tag;
		}
	}
}
