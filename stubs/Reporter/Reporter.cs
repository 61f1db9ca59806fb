// Stand-in for the Logs Viewer asset's Reporter: OnGUIDraw draws a box with the number of
// messages logged so far.
using UnityEngine;

public class Reporter : MonoBehaviour
{
	public void OnGUIDraw()
	{
		GUI.Box(new Rect(0, 0, 300, 40), "Reporter: " + Debug.LogCount + " logs");
	}
}
