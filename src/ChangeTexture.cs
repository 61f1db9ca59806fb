/*
 * While m_bIsChange is set, counts time; after more than 1.5 seconds it clears the flag and puts
 * m_pPrevTex back on TargetTex.
 */
using UnityEngine;

public class ChangeTexture : MonoBehaviour {

	public Texture ChangeTex;
	public UITexture TargetTex;

	private bool m_bIsChange = false;
	private float m_fCurTimer = 0.0f;

	private Texture m_pPrevTex;

	void Update()
	{
		if(m_bIsChange == true)
		{
			m_fCurTimer += Time.deltaTime;

			if(m_fCurTimer > 1.5f)
			{
				m_fCurTimer = 0.0f;
				m_bIsChange = false;
				if(TargetTex != null && ChangeTex != null)
				{
					TargetTex.mainTexture = m_pPrevTex;
				}
			}
		}


	}
}
