/*
 * Base class for popups. PopupController passes itself and an optional close callback to
 * SetParentScript, and subclasses override Initialize and PopupDispose. Close runs the callback,
 * then PopupDispose, then destroys the object. Each popup fades in from alpha 0, and a direct
 * child named CloseBtn is repositioned when the screen is landscape.
 */
using UnityEngine;
using System.Collections;
using Alleren.Lib;

/// <summary>
/// 全てのポップアップクラスが実装するスーパークラス
/// </summary>
public class LorvitiaBasePopup : MonoBehaviour
{
    /// <summary>
    /// Each SetParentScript call replaces it, and the default null argument clears it.
    /// </summary>
    public System.Action    CloseCallback;                  //Closeした時に呼ばれるcallback,継承先で宣言しなくてもいい

    protected PopupController   m_pParentScript;            //PopupControllerをここで保持しておく
    protected SoundManager      m_pSoundMng;		        // サウンドマネージャ
    protected UIWidget          m_pWidget;                  //アルファ値コントロール用
    protected Transform         m_pCloseBtnTra;				// ポップアップを閉じるボタン
    protected UIWidget          m_pCloseBtnWidget;			// ポップアップを閉じるボタンのウィジェット
    protected float             m_fFadeInAlphaRate = 0.05f;

    /// <summary>
    /// 親Scriptをセット
    /// </summary>
    /// <param name=親スクリプトを引数で受け取る></param>
    public void SetParentScript(PopupController parentScript, System.Action closeCallback = null)
    {
        m_pParentScript = parentScript;
        // The sound manager is taken from the parent, so parentScript must not be null.
        m_pSoundMng = parentScript.SoundMng;
        CloseCallback = closeCallback;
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
    public virtual void PopupDispose()
    {        
    }

    /// <summary>
    /// Awake
    /// </summary>
    protected virtual void Awake()
    {
        m_pWidget = GetComponent<UIWidget>();
        // Finds a direct child named CloseBtn; when there is none the field stays null and Start
        // leaves the button alone.
        m_pCloseBtnTra = transform.Find("CloseBtn");
    }

    /// <summary>
    /// Start
    /// </summary>
    protected virtual void Start()
    {
        if (m_pWidget != null)
        {
            m_pWidget.alpha = 0.0f;
        }

        if (m_pCloseBtnTra != null)
        {
            if (!GameDataManager.GameDatas.screen_portrait)
            {
                // In landscape x becomes LandscapeScreenWidth * 370 / PortraitScreenWidth and y is
                // fixed at 660; for example, widths of 1280 and 720 give x of about 657.8.
                // Portrait keeps the authored position.
                m_pCloseBtnTra.localPosition = new Vector2((GameDataManager.LandscapeScreenWidth * 370f /GameDataManager.PortraitScreenWidth), 660f);
            }
        }
    }

    /// <summary>
    /// Update
    /// </summary>
    protected virtual void Update()
    {
        if (m_pWidget != null && m_pWidget.alpha < 1.0f)
        {
            // At the default 0.05 per frame, the popup reaches full opacity after about 20 frames.
            m_pWidget.alpha += m_fFadeInAlphaRate;
        }
    }

    /// <summary>
    /// Close通知時に呼ばれる
    /// </summary>
    public virtual void Close()
    {
        if (CloseCallback != null)
        {
            // The callback runs before PopupDispose, and Destroy removes the object only at the
            // end of the current frame.
            CloseCallback();
        }

        PopupDispose();
        Destroy(gameObject);
    }
}
