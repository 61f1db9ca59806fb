/*
 * Holds the options of one ordinary choice, built between select_start and select_end, each with a
 * value, a jump label and display text. GetTextData turns the options into a single numbered
 * TextData for display. GetLabel and GetGoodFeeling look up an option by its zero-based position.
 */
using System.Collections.Generic;



namespace Alleren.Adventure
{
    /// <summary>
    /// 選択肢.
    /// </summary>
    public class SelectData : ScriptData
    {
        public List<Select> select_list = null;
        /// <summary>
        /// The text after the first comma of the select_start tag.
        /// </summary>
        public string SelectName = null;

        public SelectData(string index)
        {
            this.select_list = new List<Select>();
            this.SelectName = index;
        }

        public void AddSelect(int special_branch, string jump_label, string select_text)
        {
            this.select_list.Add(new Select(special_branch, jump_label, select_text));
        }

        /// <summary>
        /// Numbers from 1 and has no speaker; e.g. "Yes" and "No" give "[1] Yes\n[2] No". The
        /// trailing newline is removed, so at least one option is needed or Remove throws.
        /// </summary>
        public TextData GetTextData()
        {
            string text = string.Empty;
            for (int i = 0; i < this.select_list.Count; i++)
            {
                text += string.Format("[{0}] {1}\n", (i + 1), this.select_list[i].select_text);
            }
            return new TextData(string.Empty, text.Remove(text.Length - 1, 1));
        }

        /// <summary>
        /// index is zero-based, one less than the number GetTextData shows; an out-of-range index
        /// throws.
        /// </summary>
        public string GetLabel(int index)
        {
            return this.select_list[index].jump_label;
        }

        /// <summary>
        /// Returns special_branch, the same spec number the parser also emitted as a
        /// PushUserSelectData.
        /// </summary>
        public int GetGoodFeeling(int index)
        {
            return this.select_list[index].special_branch;
        }

        public override string ToString()
        {
            string tag = "love select data:";
            foreach (Select set in this.select_list)
            {
                tag += string.Format("special_branch={0},jump_label={1},text={2}/", set.special_branch, set.jump_label, set.select_text);
            }
            return tag;
        }
    }
}
