/*
 * Minimal popup whose only handler plays the cancel sound and closes it.
 */
using UnityEngine;

//======================================================================
public class TestPopup : LorvitiaBasePopup
{
	//----------------------------------------
	public void OnClickCloseBtn ()
	{
		m_pSoundMng.PlaySe (Alleren.Lib.SoundManager.eSe.Cancel);

		Close ();
	}
}
