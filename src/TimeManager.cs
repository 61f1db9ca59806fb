using System;
using UnityEngine;

/// <summary>
/// Heart/message recovery timer. A wait of one day starts when the hearts have run out and no wait
/// is running (or when ResetRecoveryTime is called); its end is kept in GameData's
/// next_recovery_time_on and saved with it. The clock runs on game time while the app is in the
/// foreground and stands still between SetDisableTimer and SetEnableTimer (background).
/// </summary>
public class TimeManager : MonoBehaviour
{
	/// <summary>
	/// 回復までの時間(一日)
	/// </summary>
	private const double RECOVERY_SECONDS = 24 * 60 * 60;

	private static TimeManager s_pInstance;

	private DateTime m_pNow;
	private float m_fLastTime;
	private bool m_bEnable = true;

	public static TimeManager Instance { get { return s_pInstance; } }

	void Awake()
	{
		s_pInstance = this;
		m_pNow = DateTime.Now;
		m_fLastTime = Time.time;
	}

	void Update()
	{
		UpdateTime();
	}

	/// <summary>
	/// 時計を進める(同じフレームで何度呼ばれても一度分)
	/// </summary>
	public void UpdateTime()
	{
		if (m_bEnable)
		{
			m_pNow = m_pNow.AddSeconds(Time.time - m_fLastTime);
		}
		m_fLastTime = Time.time;

		// ハートが尽きたら回復待ちを始める
		GameData pGameData = GameDataManager.GameDatas;
		if (pGameData != null && pGameData.tap_stamina == 0 && pGameData.extra_tap_stamina == 0 && CheckTimeRecovery())
		{
			ResetRecoveryTime();
		}
	}

	/// <summary>
	/// バックグラウンド中はタイマーを止める
	/// </summary>
	public void SetDisableTimer()
	{
		UpdateTime();
		m_bEnable = false;
	}

	public void SetEnableTimer()
	{
		m_fLastTime = Time.time;
		m_bEnable = true;
	}

	/// <summary>
	/// 回復までの残り秒数
	/// </summary>
	public float GetAtRecoveryTime()
	{
		UpdateTime();
		double sec = (GameDataManager.GameDatas.next_recovery_time_on - m_pNow).TotalSeconds;
		return sec > 0 ? (float)sec : 0f;
	}

	/// <summary>
	/// 回復時間が来たか
	/// </summary>
	public bool CheckTimeRecovery()
	{
		return m_pNow >= GameDataManager.GameDatas.next_recovery_time_on;
	}

	/// <summary>
	/// 次の回復待ちを始める
	/// </summary>
	public void ResetRecoveryTime()
	{
		GameData pGameData = GameDataManager.GameDatas;
		pGameData.last_recovery_time = m_pNow;
		pGameData.next_recovery_time_on = m_pNow.AddSeconds(RECOVERY_SECONDS);
		pGameData.daily_recovery_time = pGameData.next_recovery_time_on.ToString("yyyy/MM/dd HH:mm:ss");
		GameDataManager.SaveData();
	}

	/// <summary>
	/// 前回の回復時刻
	/// </summary>
	public string GetRecoveryTimeStr()
	{
		return GameDataManager.GameDatas.last_recovery_time.ToString("HH:mm");
	}

	public string GetNowTimeStr()
	{
		return m_pNow.ToString("HH:mm");
	}
}
