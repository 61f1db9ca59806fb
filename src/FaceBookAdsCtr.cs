using UnityEngine;
using AudienceNetwork;

/// <summary>
/// Shows a Facebook (Audience Network) interstitial ad once it has loaded.
/// </summary>
public class FaceBookAdsCtr : MonoBehaviour
{
    public string PlacementId = "interstitial";

    public void ShowFacebookAds()
    {
        InterstitialAd ad = new InterstitialAd(PlacementId);
        ad.InterstitialAdDidLoad = () => ad.Show();
        ad.LoadAd();
    }
}
