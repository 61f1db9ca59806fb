using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Shows a Unity Ads rewarded video. A finished video uses up one of the ad networks counted in
/// GameData.video_ad_count and leads to MoveAdPopup.
/// </summary>
public class UnityAdsCtr : MonoBehaviour
{
    public string PlacementId = "rewardedVideo";

    public void ShowUnityAds()
    {
        if (!Advertisement.IsReady(PlacementId))
        {
            return;
        }
        ShowOptions options = new ShowOptions();
        options.resultCallback = HandleShowResult;
        Advertisement.Show(PlacementId, options);
    }

    void HandleShowResult(ShowResult result)
    {
        if (result != ShowResult.Finished)
        {
            return;
        }
        GameData pGameData = GameDataManager.GameDatas;
        if (pGameData.video_ad_count > 0)
        {
            pGameData.video_ad_count--;
        }
        GameDataManager.SaveData();
        PopupController.CallPopup(PopupController.ePopup.MoveAdPopup);
    }
}
