/*
 * Asks yes or no. Yes opens the present popup and then closes this one; No only closes it.
 */
using UnityEngine;
using Alleren.Lib;


public class LedingPresentPopup : LorvitiaBasePopup
{
    public void OnClickNoBtn()
    {
        Close ();
    }

    public void OnClickYesBtn()
    {
        PopupController.CallPopup (PopupController.ePopup.PresentPopup);
        Close ();
    }
}
