/*
 * Shows maintenance information. Start takes GameDataManager.MaintenanceInfo and quits the app if
 * it is null, and the button opens a fixed web page and then quits.
 */
using UnityEngine;

public class MaintenancePopupCtr : LorvitiaBasePopup {

    public UILabel BandLbl;
    public UILabel DiscriLbl;
    public UILabel TimeViewLbl;
    public UILabel BtnLbl;

    private JSONObject MaintenanceJson;

    //Iosのみ
    private string url = "http://elsatec.jp/otome/sweetromance/index.html";

    protected override void Start()
    {
        base.Start();
        Debug.Log(MaintenanceJson);
        if (GameDataManager.MaintenanceInfo != null)
        {
            MaintenanceJson = GameDataManager.MaintenanceInfo;
        }
        else
        {
            // Application.Quit is ignored in the Unity editor, so there the popup stays open.
            Application.Quit();
        }
    }

    public void OnCLickBtn()
    {
        Application.OpenURL(url);
        Application.Quit();
    }
}
