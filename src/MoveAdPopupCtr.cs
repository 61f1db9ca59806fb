/*
 * Reward popup shown after a video ad. Receive opens the present popup, and one-more asks the
 * UnityAdsManager object to show another Unity Ads video. When video_ad_count is 0, the one-more
 * button is hidden and the receive button moves to y=-175.
 */
using UnityEngine;

public class MoveAdPopupCtr : LorvitiaBasePopup {

    public GameObject ReceiveBtnObj;
    public GameObject OneMoreBtnObj;
    public UILabel HeelHeartLbl;

    protected override void Start()
    {
        base.Start();

        if (GameDataManager.GameDatas.video_ad_count == 0)
        {
            OneMoreBtnObj.SetActive(false);
            ReceiveBtnObj.transform.localPosition = new Vector3(0, -175, 0);
        }
    }

    public void OnClickCloseBtn()
    {
        Close();
    }

    public void OnClickReceiveBtn()
    {
        PopupController.CallPopup(PopupController.ePopup.PresentPopup);
    }

    public void OnClickOneMoreBtn()
    {
        GameObject.Find("UnityAdsManager").GetComponent<UnityAdsCtr>().ShowUnityAds();
    }
}
