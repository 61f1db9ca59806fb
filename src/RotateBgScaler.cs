/*
 * Switches a background between its original scale in portrait and a landscape scale in landscape,
 * drawing its UITexture as Simple or Tiled to match. It does this once at Start and whenever
 * GameDataManager reports an orientation change.
 */
using UnityEngine;

public class RotateBgScaler : MonoBehaviour
{
		public bool UITextureTypeUpdate = true;

    // private field
    private UITexture m_pTex;
    private Vector2 m_vCurScale;
    private Vector2 m_vLandscapeScale;
		public bool LandscapeDebug;

		void Awake()
		{
				// 現在のスケールを保存
				m_vCurScale = transform.localScale;
				// 横向き用スケール初期化
				m_vLandscapeScale = m_vCurScale * GameDataManager.LandscapeRate;
				// Type.Tiled制御のために必要
				if ( UITextureTypeUpdate ) { m_pTex = GetComponent< UITexture >(); }
		}

		void Start()
		{
				OnChangeScreenOrientation();
		}

		void OnEnable()
		{
				GameDataManager.ChangeScreenOrientation += OnChangeScreenOrientation;
		}

		void OnDisable()
		{
				GameDataManager.ChangeScreenOrientation -= OnChangeScreenOrientation;
		}

		/// <summary>
		/// Computed from the scale saved in Awake, so repeated calls do not compound: (2,2) with
		/// rate 1.5 always gives (3,3).
		/// </summary>
		public void SetLandscapeScale( float scaleRate )
		{
				m_vLandscapeScale = m_vCurScale * scaleRate;
		}

		// 画面向きが変わったときに呼ばれる
		private void OnChangeScreenOrientation()
		{
			if( GameDataManager.GameDatas == null ) { return; }

			// Only x is compared to tell which scale is applied, so a second call in the same
			// orientation changes nothing. LandscapeDebug forces the landscape branch.
			if( GameDataManager.GameDatas.screen_portrait &&
				!LandscapeDebug )
			{
					Vector3 sScale = transform.localScale;
					if( sScale.x != m_vCurScale.x )
					{
							transform.localScale = m_vCurScale;
							if ( UITextureTypeUpdate ) { m_pTex.type = UIBasicSprite.Type.Simple; }
					}
			}
			else if( !GameDataManager.GameDatas.screen_portrait ||
							 LandscapeDebug )
			{
					if( transform.localScale.x == m_vCurScale.x )
					{
							transform.localScale = m_vLandscapeScale;
							if ( UITextureTypeUpdate ) { m_pTex.type = UIBasicSprite.Type.Tiled; }
					}
			}
		}

}
