/*
 * Shows or hides the mute button by enabling or disabling its UIButton and its child's UITexture.
 * Awake finds both by name, so an object named MuteBtn with a Texture child must exist at that
 * point.
 */
using UnityEngine;

public class MuteActiveCtrl : MonoBehaviour {
	GameObject			MuteBtn;
	GameObject			MuteTexture;
	
    // Use this for initialization
	void Awake () 
	{
		MuteBtn = GameObject.Find("MuteBtn");
		MuteTexture = MuteBtn.transform.Find("Texture").gameObject;
	}
	
	public void SettingBtnPush()
	{
		MuteBtn.GetComponent<UIButton>().enabled = true;
		MuteTexture.GetComponent<UITexture>().enabled = true;
	}
	
	public void CloseBtnPush()
	{
		MuteBtn.GetComponent<UIButton>().enabled = false;
		MuteTexture.GetComponent<UITexture>().enabled = false;
	}
}
