/*
 * Slides this object sideways toward one end of a range based on device tilt, with a range and
 * speed set by screen orientation.
 */
using UnityEngine;

public class BgAccMvCtrl : MonoBehaviour
{
	public float MoveDisLimit = 100.0f;
	public float MoveSpeed = 10.0f;

	Vector2 m_vPortraitDefPos;
	Vector2 m_vLandscapeDefPos;
	Vector2 m_vCurPos;

	public float LandscapeMvRate = 2.0f;

	bool m_bIsDebug = false;
	bool m_bInit = true;

	float m_fMinX;
	float m_fMaxX;

	float m_fCurDisLimit;
	float m_fCurMoveSpeed;

	bool m_bPortrait;

	void Awake()
	{
		m_vPortraitDefPos = m_vLandscapeDefPos = m_vCurPos = transform.localPosition;
		m_fCurMoveSpeed = MoveSpeed;
	}

	public void Initialize(Vector2 portraitPos, Vector2 landscapePos)
	{
		m_vPortraitDefPos = portraitPos;
		m_vLandscapeDefPos = landscapePos;
	}

	void setMoveRate(bool isPortrait, bool init = false)
	{
		// m_bPortrait starts false, so the init flag is needed to apply the landscape position on
		// the first frame.
		if(m_bPortrait != isPortrait || init)
		{
			transform.localPosition = m_vCurPos = isPortrait ? m_vPortraitDefPos : m_vLandscapeDefPos ;
			m_fMinX = m_vCurPos.x - MoveDisLimit;
			m_fMaxX = m_vCurPos.x + MoveDisLimit;
			m_fCurMoveSpeed = MoveSpeed;

			if(isPortrait == false)
			{
				// Scales the distance, so the range stays centred on the start position; e.g.
				// start 50, limit 100 and rate 2 give -150 to 250.
				m_fMinX = m_vCurPos.x - MoveDisLimit * LandscapeMvRate;
				m_fMaxX = m_vCurPos.x + MoveDisLimit * LandscapeMvRate;
				// Landscape also halves the speed, on top of the wider range set above.
				m_fCurMoveSpeed *= 0.5f;
			}
			m_bPortrait = isPortrait;
		}
	}

	void Update()
	{
		if(GameDataManager.GameDatas == null)
		{
			return;
		}
		//回転
		setMoveRate(GameDataManager.GameDatas.screen_portrait, m_bInit);
		// Initialize must run before the first Update, because that frame snaps the object to the
		// stored default position.
		m_bInit = false;

		var x = m_bIsDebug ? Input.GetAxis("Horizontal") : Input.acceleration.x;

		// Tilt below 0.1 in either direction is ignored, leaving the object where it is.
		if(Mathf.Abs(x) < 0.1f)
		{		
			return;
		}

		// Each frame moves a fraction of the remaining distance: speed 10 at 0.016 s gives 16%.
		// The Vector2 target sets z to 0.
		transform.localPosition = Vector2.Lerp(transform.localPosition, new Vector2(x > 0 ? m_fMaxX : m_fMinX, m_vCurPos.y), m_fCurMoveSpeed*Time.deltaTime);
	}
}
