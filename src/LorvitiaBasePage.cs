using UnityEngine;
using System.Collections;
using Alleren.Lib;

/// <summary>
/// 全てのページクラスが実装するスーパークラス
/// </summary>
public class LorvitiaBasePage : MonoBehaviour
{
    protected PageController   m_pParentScript;     //PageControllerをここで保持しておく
	protected SoundManager		m_pSoundMng;		// サウンドマネージャ
    protected UIWidget         m_pWidget;           //アルファ値コントロール用

    /// <summary>
    /// This alpha is added per frame, so 0.05 fades in fully in 20 frames, about 0.33 s at 60 fps.
    /// Because it is frame-based, the duration changes with frame rate.
    /// </summary>
    protected float            m_fFadeInAlphaRate = 0.05f;

    /// <summary>
    /// 親Scriptをセット
    /// </summary>
    /// <param name=親スクリプトを引数で受け取る></param>
    public void SetParentScript(PageController parentScript)
    {
        m_pParentScript = parentScript;
    }

    /// <summary>
    /// 初期化処理
    /// </summary>
    /// <param name="args">各ページで初期化時に必要な情報を主に渡す引数(Hashtableは値を変更したらやばいので値取りのみにしてほしい)</param>
    public virtual void Initialize(Hashtable args)
    {
    }

    /// <summary>
    /// 終了時に一回呼び出されるので継承先であれほげほげやる
    /// </summary>
    public virtual void PageDispose()
    {
    }

    /// <summary>
    /// Awake
    /// </summary>
    protected virtual void Awake()
    {
        m_pWidget = GetComponent<UIWidget>();
    }

    /// <summary>
    /// Start
    /// </summary>
    protected virtual void Start()
    {
        // Pages start transparent here, and Update raises alpha until it reaches 1.
        if (m_pWidget != null)
        {
            m_pWidget.alpha = 0.0f;
        }
    }

    /// <summary>
    /// Update
    /// </summary>
    protected virtual void Update()
    {
        if (m_pWidget != null && m_pWidget.alpha < 1.0f)
        {
            m_pWidget.alpha += m_fFadeInAlphaRate;
        }
    }
}
