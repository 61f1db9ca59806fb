/*
 * Loads a saved still image from the app's persistent data folder into a texture and shows it at
 * full width in portrait or full height in landscape. Initialize must run before Start, because
 * Start only displays what Initialize loaded. PopupDispose destroys the texture afterwards.
 */
using UnityEngine;
using System.Collections;
using System.IO;

//======================================================================
public class StillPopup : LorvitiaBasePopup
{
	public UITexture StillTex;

	Texture2D m_pStillImg;

	string FilePath;
	//-------------------------------------------------------
	byte[] LoadBytes (string path)
	{
		FileStream fs = new FileStream (path, FileMode.Open);
		BinaryReader bin = new BinaryReader (fs);
		byte[] result = bin.ReadBytes ((int)bin.BaseStream.Length);
		bin.Close ();
		return result;
	}


	//-------------------------------------------------------
	public override void Initialize (Hashtable args)
	{
		// args must hold "still_image", and ".jpg" is appended to it, so "abc" becomes
		// <persistentDataPath>/abc.jpg.
		FilePath = Application.persistentDataPath + "/" + args ["still_image"].ToString () + ".jpg";
		Debug.Log (FilePath);
		// LoadImage resizes this 0 by 0 texture to the image's size. When the file is missing,
		// m_pStillImg ends up null and Start leaves StillTex untouched.
		Texture2D tex = new Texture2D (0, 0);
		if (File.Exists (FilePath)) {

			Debug.Log ("アルバムあり");
			tex.LoadImage (LoadBytes (FilePath));
		}else{

			Debug.Log ("アルバムなし");
			tex = null;
		}
		m_pStillImg = tex;
	}

	//-------------------------------------------------------
	protected override void Start ()
	{
		base.Start ();
		if (m_pStillImg != null) {
			StillTex.mainTexture = m_pStillImg;
			// Portrait pins the width to 750 and derives the height from the image's aspect.
			// Landscape pins the height to 1334 and derives the width.
			if(GameDataManager.GameDatas.screen_portrait){
				StillTex.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
				StillTex.width = 750;
			}else{
				StillTex.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
				StillTex.height = 1334;

			}
			StillTex.fixedAspect = true;


		}

	}

	//-------------------------------------------------------
	// The still made in Initialize is released with the popup.
	public override void PopupDispose ()
	{
		if (m_pStillImg != null) {
			Destroy (m_pStillImg);
		}
	}

	//----------------------------------------
	public void OnClickCloseBtn ()
	{
		m_pSoundMng.PlaySe (Alleren.Lib.SoundManager.eSe.Cancel);

		Close ();
	}
		
}
