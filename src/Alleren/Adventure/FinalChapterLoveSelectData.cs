/*
 * Collects the options between route_love_select_start and route_love_select_end, each a
 * special_branch value and a jump label with no text. GetNormalSelect and GetGoodSelect pick the
 * options with the lowest and highest value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alleren.Adventure
{
	public class FinalChapterLoveSelectData : ScriptData
	{
		public List<Select> select_list = null;
		/// <summary>
		/// Taken from the start tag's text after the first comma.
		/// </summary>
		public string FinalChapterLoveSelectName;

		public FinalChapterLoveSelectData(string path)
		{
			TypeName = typeof(FinalChapterLoveSelectData);
			this.select_list = new List<Select> ();
			this.FinalChapterLoveSelectName = path;
		}

		public void AddSelect(int special_branch, string jump_label) {
			this.select_list.Add (new Select (special_branch,jump_label, string.Empty));
		}

		/// <summary>
		/// The strict comparison keeps the first of equal values, and an empty list returns null.
		/// E.g. values 0, 3, 3 give the 0 option here and the first 3 option from GetGoodSelect.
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
			// Same output format as LoveSelectData, one "special_branch,jump_label,text/" group
			// per option.
			string tag = "love select data:";
			foreach (Select set in this.select_list) {
				tag += string.Format ("special_branch={0},jump_label={1},text={2}/",set.special_branch,set.jump_label,set.select_text);
			}
			return tag;
		}
	}
}
