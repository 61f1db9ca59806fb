/*
 * Records a jump to a named label from a go_label tag; the name is the text between the tag's
 * first and second ':'.
 */
using UnityEngine;

namespace Alleren.Adventure
{
    public class GoLabelData : ScriptData
    {
        public string label_name = null;
        public GoLabelData(string label_name)
        {
            TypeName = typeof(GoLabelData);
            this.label_name = label_name;
        }

        public override string ToString()
        {
            return string.Format("go label data:label_name={0}", this.label_name);
        }
    }
}
