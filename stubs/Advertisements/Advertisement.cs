// Stand-in for Unity Ads (UnityEngine.Advertisements): a rewarded video is always ready and
// "plays" at once, reporting Finished; no network.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool IsReady(string placementId) { return true; }

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Debug.Log("[unity ads] video " + placementId + " played");
			showOptions?.resultCallback?.Invoke(ShowResult.Finished);
		}
	}
}
