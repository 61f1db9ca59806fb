// Stand-in for UnityEngine.UI: Text, InputField and Dropdown hold their state only.
namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text { get; set; } = string.Empty;
	}

	public class InputField : Behaviour
	{
		public string text { get; set; } = string.Empty;
	}

	public class Dropdown : Behaviour
	{
		public Text captionText { get; set; } = new Text();
	}
}
