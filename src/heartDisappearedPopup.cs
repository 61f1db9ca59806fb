/*
 * Shows a countdown to the next heart recovery as hh:mm:ss and offers a shortcut to the shop in
 * the current screen orientation.
 */
using UnityEngine;

using Alleren.Lib;

public class heartDisappearedPopup : LorvitiaBasePopup
{
	#region DECLARATION
	public UILabel AtTimeLbl = null;

	private bool		m_bIsTimer;
	private float 		m_fAtTimer;
	private int 		m_sPrevTime = -1;
	private int 		m_sHour;
	private int 		m_sMinute;
	private int 		m_sSecond;

	private bool m_bTJPlacement = false;
	#endregion DECLARATION

	#region Start
	protected override void Start()
	{
		base.Start();

		m_fAtTimer = TimeManager.Instance.GetAtRecoveryTime();
		m_bIsTimer = true;
	}

	private void OnApplicationPause(bool isPause)
	{
		if (!isPause)
		{
			// On resume the remaining time is read again from TimeManager, since the frame-based
			// countdown does not account for time spent paused.
			m_fAtTimer = TimeManager.Instance.GetAtRecoveryTime();
		}
	}
	#endregion Start

	#region Update
	protected override void Update()
	{
		base.Update();

		if(m_bIsTimer)
		{
			m_fAtTimer -= Time.deltaTime;

			// Casting truncates toward zero, so a timer of -0.5 still gives 0; the countdown stops
			// only once the timer reaches -1 or lower.
			int time = (int)m_fAtTimer;

			if(time < 0)
			{
				time = 0;
				m_bIsTimer = false;
			}

			// m_sPrevTime starts at -1, so the label is written on the first frame and then only
			// when the whole-second value changes.
			if(time != m_sPrevTime)
			{
				m_sPrevTime = time;
				// For example, 3725 seconds gives 1 hour, leaves 125, then 2 minutes and 5
				// seconds, shown as 01:02:05.
				m_sHour = time / 3600;
				time %= 3600;

				m_sMinute = time / 60;
				m_sSecond = time % 60;

				AtTimeLbl.text = string.Format("{0:00}:{1:00}:{2:00}", m_sHour, m_sMinute, m_sSecond) ;
			}
		}
	}
	#endregion Update

	#region Event
	public void OnClickCloseBtn()
	{
		m_pSoundMng.PlaySe( SoundManager.eSe.Cancel );
		Close();
	}

	public void OnClickGoShopBtn()
	{
		m_pSoundMng.PlaySe( SoundManager.eSe.Decide );

		PopupController.CallPopup( GameDataManager.GameDatas.screen_portrait ? PopupController.ePopup.ShopPopup_Portrait : PopupController.ePopup.ShopPopup_Landscape );
		Close();
	}
	#endregion Event
}
