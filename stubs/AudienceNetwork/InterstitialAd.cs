// Stand-in for Facebook's Audience Network ads: an interstitial loads at once and "shows" by
// printing; no network.
using System;

namespace AudienceNetwork
{
	public class InterstitialAd
	{
		readonly string m_pPlacementId;

		public InterstitialAd(string placementId) { m_pPlacementId = placementId; }

		public Action InterstitialAdDidLoad { get; set; }

		/// <summary>How many interstitials were shown.</summary>
		public static int ShownCount { get; private set; }

		public bool LoadAd()
		{
			InterstitialAdDidLoad?.Invoke();
			return true;
		}

		public bool Show()
		{
			ShownCount++;
			UnityEngine.Debug.Log("[facebook ads] interstitial " + m_pPlacementId + " shown");
			return true;
		}
	}
}
