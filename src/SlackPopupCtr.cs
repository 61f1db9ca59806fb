/*
 * Keeps a name and body text in sync with two input fields, and clears them on request. The push
 * button only copies the dropdown's caption into ch_str.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlackPopupCtr : MonoBehaviour {

	public InputField NameInp;
	public InputField TextInp;
	public Dropdown ChannelDropDown;

	string name_str;
	string text_str;
	string ch_str = "oblarex";

	/// <summary>
	/// 投稿者入力
	/// </summary>
	public void InputName(){
		// Copies the field's current text each time this is invoked.
		name_str = NameInp.text;
	}

	/// <summary>
	/// 本文
	/// </summary>
	public void InputText(){
		text_str = TextInp.text;
	}

	/// <summary>
	/// クリアボタン
	/// </summary>
	public void OnClickClearBtn(){
		name_str = string.Empty;
		NameInp.text = string.Empty;
		text_str = string.Empty;
		TextInp.text = string.Empty;
	}

	/// <summary>
	/// プッシュボタン
	/// </summary>
	public void OnClickPushBtn(){
		// Replaces the default channel with the dropdown's shown caption.
		ch_str = ChannelDropDown.captionText.text;
	}
}
