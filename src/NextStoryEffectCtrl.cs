/*
 * Plays the chapter-transition effect. StartEffect activates the object, starts one texture load
 * per character file, fills three labels, sizes them for portrait or landscape, and plays the
 * attached Animation. Loaded textures go to CharaTex1 and CharaTex2 in order of arrival. Update
 * mirrors NextFillAmount into the title texture's fill. Once the Animation stops, Update
 * deactivates the object and invokes AnimEnd.
 */
using System;
using UnityEngine;

/// <summary>
/// Next story effect controller
/// </summary>
[ExecuteInEditMode]
public class NextStoryEffectCtrl : MonoBehaviour
{
    /// <summary>
    /// Invoked without a null check when the animation ends, so it must be assigned before
    /// StartEffect.
    /// </summary>
    public Action AnimEnd;

    public UITexture BlackScreenTex;
    public UITexture NextTextTex;
    public UITexture SepiaScreenTex;
    public UITexture CharaTex1;
    public UITexture CharaTex2;
    public UILabel TextLbl1;
    public UILabel TextLbl2;
    public UILabel TextLbl3;

    /// <summary>
    /// Copied to NextTextTex.fillAmount every frame while it lies within 0 to 1; values outside
    /// leave the fill unchanged. Because of ExecuteInEditMode, this also happens in the editor.
    /// </summary>
    public float NextFillAmount;
    public float NextStoryLblAlphaRate = 2.0f;

    public Vector2 PortraitLblScale = new Vector2(0.3f, 0.3f);

    Animation m_pAnimation;
    bool m_bAnimPlay;
    AnimatorStateInfo m_pAnimInfo;

    int m_sLoadCnt;

    #region Public

    /// <summary>
    /// 次の章へ行くアニメーション開始
    /// </summary>
    /// <param name="charaFileNames"></param>
    /// <param name="texts"></param>
    public void StartEffect(string[] charaFileNames, string[] texts)
    {
        // A call during playback only logs; the effect is restarted anyway.
        if (m_bAnimPlay)
        {
            Debug.Log("already anim start...");
        }

        gameObject.SetActive(true);
        NextTextTex.fillAmount = 0.0f;
        // Load chara image files
        m_sLoadCnt = 0;
        string tmpFilePath = string.Empty;
        
        for (int i = 0; i < charaFileNames.Length; i++)
        {
            var loaderObj = new GameObject("CharaTexLoader");
            var loader = loaderObj.AddComponent<ResourceLoader>();
            loader.TextureLoadEnd += OnCharaTexLoadEnd;
            tmpFilePath = charaFileNames[i];
            // Each occurrence of "texture/" is removed from the path, e.g. "texture/chara/a"
            // becomes "chara/a".
            tmpFilePath = tmpFilePath.Replace("texture/", string.Empty);
            loader.Load(ResourceLoader.eResourceType.texture, tmpFilePath);
        }

        // texts must hold at least three entries.
        TextLbl1.text = texts[0];
        TextLbl2.text = texts[1];
        TextLbl3.text = texts[2];

        // Portrait scales the title and labels to PortraitLblScale and shrinks the third label;
        // landscape restores unit scale and the larger label settings.
        if (GameDataManager.GameDatas.screen_portrait)
        {
            NextTextTex.transform.localScale = PortraitLblScale;
            TextLbl1.transform.localScale = PortraitLblScale;
            TextLbl2.transform.localScale = PortraitLblScale;
            TextLbl3.transform.localScale = PortraitLblScale;
            TextLbl3.fontSize = 40;
            TextLbl3.width = 750;
            TextLbl3.effectDistance = new Vector2(2.0f, 2.0f);
        }
        else
        {
            NextTextTex.transform.localScale = Vector2.one;
            TextLbl1.transform.localScale = Vector2.one;
            TextLbl2.transform.localScale = Vector2.one;
            TextLbl3.transform.localScale = Vector2.one;
            TextLbl3.fontSize = 80;
            TextLbl3.width = 2374;
            TextLbl3.effectDistance = new Vector2(5.0f, 5.0f);
        }

        if(m_pAnimation == null)
        {
            m_pAnimation = GetComponent<Animation>();
        }

        m_pAnimation.Play();
        m_bAnimPlay = true;
    }

    #endregion

    #region Private

    void OnCharaTexLoadEnd(int seqIndex, Texture2D tex)
    {
        if (tex != null)
        {
            // m_sLoadCnt counts every callback, including failed loads. A null first texture
            // leaves CharaTex1 unset and sends the next one to CharaTex2. A third or later texture
            // is ignored.
            switch (m_sLoadCnt)
            {
                case 0:
                    //--- Image表示用パネルオブジェクトへの画像セット -----
                    CharaTex1.mainTexture = tex;
                    CharaTex1.width = tex.width;
                    CharaTex1.height = tex.height;
                    break;
                case 1:
                    //--- Image表示用パネルオブジェクトへの画像セット -----
                    CharaTex2.mainTexture = tex;
                    CharaTex2.width = tex.width;
                    CharaTex2.height = tex.height;
                    break;
                default:
                    break;
            }
        }
        m_sLoadCnt++;
    }


    void Update()
    {
        if (0.0f <= NextFillAmount && NextFillAmount <= 1.0f)
        {
            NextTextTex.fillAmount = NextFillAmount;
        }

        if (m_bAnimPlay)
        {
            if (m_pAnimation.isPlaying == false)
            {
                m_bAnimPlay = false;
                // Deactivating before AnimEnd stops further Updates, so the end is reported only
                // once until StartEffect runs again.
                gameObject.SetActive(false);
                AnimEnd();
            }
        }
    }
    #endregion

    #region Get/Set

    public bool IsPlayAnimation { get { return m_bAnimPlay; } }

    #endregion

}
