/*
 * Shows the saved BGM, SE and voice volumes on three sliders and writes slider changes back to the
 * game data and the sound manager as they happen. Changes stay in memory until the close button
 * saves them.
 */
using UnityEngine;
using System;

//======================================================================
public class SettingPopup : LorvitiaBasePopup
{
	// Sliderコンポーネント取得
	public UISlider	BgmSlider;
	public UISlider	SeSlider;
	public UISlider	VoiceSlider;

	private GameData m_pGameData;

	//-------------------------------------------------------
	protected override void Start()
	{
		base.Start();

		m_pGameData = GameDataManager.GameDatas;

		// UISlider values run from 0 to 1, so the saved volumes are kept as that fraction.
		BgmSlider.value = (float)m_pGameData.bgm_volume;
		SeSlider.value = (float)m_pGameData.se_volume;
		VoiceSlider.value = (float)m_pGameData.voice_volume;
	}

	//----------------------------------------
	public void OnChangeBgmValue (float val)
	{
		//小数点第二位で四捨五入
		var ans = Math.Round (val, 2, MidpointRounding.AwayFromZero);
		// The stored value is the rounded one, so 0.456 becomes 0.46, while the sound manager gets
		// the unrounded slider value.
		m_pGameData.bgm_volume = ans;

		m_pSoundMng.SetBgmVolume (val);
	}

	//----------------------------------------
	public void OnChangeSeValue (float val)
	{
		//小数点第二位で四捨五入
		var ans = Math.Round (val, 2, MidpointRounding.AwayFromZero);
		m_pGameData.se_volume = ans;

		m_pSoundMng.SetSeVolume (val);
	}

	//----------------------------------------
	public void OnChangeVoiceValue (float val)
	{
		//小数点第二位で四捨五入
		var ans = Math.Round (val, 2, MidpointRounding.AwayFromZero);
		m_pGameData.voice_volume = ans;

		m_pSoundMng.SetVoiceVolume (val);
	}

	//----------------------------------------
	public void OnClickCloseBtn ()
	{
		m_pSoundMng.PlaySe (Alleren.Lib.SoundManager.eSe.Cancel);

		//Save
		GameDataManager.SaveData ();


		Close ();
	}

}
