/*
 * Popup with a close button that plays the cancel sound and closes; its web view callback ignores
 * every message.
 */
using UnityEngine;

//======================================================================
public class SharePopup : LorvitiaBasePopup
{
	//----------------------------------------
	public void OnClickCloseBtn ()
	{
		m_pSoundMng.PlaySe (Alleren.Lib.SoundManager.eSe.Cancel);

		Close ();
	}

	//----------------------------------------
	void OnWebViewCallback (string msg)
	{
	}

}
