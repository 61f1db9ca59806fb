/*
 * Flip-book player for a character image. SetTextures supplies a frame list and a per-frame
 * duration, and Update then cycles ImgTex through the frames in a loop.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// キャラクターエモート用連番画像コントローラコンポーネント
/// </summary>
public class CharaImgCtrl : MonoBehaviour
{

    public UIWidget Widget;
    public UITexture ImgTex;

    List<Texture2D> m_pImgList;
    
    int m_sImgCnt;

    float m_fTmpTime;
    float m_fCurTimer;
    float m_fTimeRate;

    int m_sImgIndex;

    /// <summary>
    /// SetTexturesメソッド。テクスチャのセット
    /// </summary>
    /// <param name="tex_list"></param>
    /// <param name="timeRate"></param>
    public void SetTextures(List<Texture2D> tex_list, float timeRate)
    {
        // Clears the previous list before replacing it, unless the caller hands the same list in
        // again.
        if (m_pImgList != null && m_pImgList != tex_list)
        {
            m_pImgList.Clear();
        }
        m_pImgList = null;
        m_pImgList = tex_list;
        m_sImgCnt = tex_list.Count;
        // An empty list leaves the old texture on screen, and Update stays idle because the count
        // is zero.
        if (m_sImgCnt > 0)
        {
            ImgTex.mainTexture = tex_list[0];
            ImgTex.width = tex_list[0].width;
            ImgTex.height = tex_list[0].height;
        }
        m_fTimeRate = timeRate;
        m_sImgIndex = 0;
    }

    /// <summary>
    /// Updateメソッド。Update
    /// </summary>
    void Update()
    {
        if(m_sImgCnt <= 0)
        {
            return;
        }

        m_fTmpTime = Time.deltaTime;
        m_fCurTimer += m_fTmpTime;

        // Frames advance at most once per Update. The timer resets to zero instead of subtracting
        // timeRate, so any time past timeRate is dropped. With timeRate 0.1 and three frames, the
        // index runs 0, 1, 2, 0 roughly every 0.1 s.
        if(m_fCurTimer >= m_fTimeRate)
        {
            m_fCurTimer = 0.0f;

            ++m_sImgIndex;
            if(m_sImgIndex > m_sImgCnt - 1)
            {
                m_sImgIndex = 0;
            }

            ImgTex.mainTexture = m_pImgList[m_sImgIndex];
        }

    }
}
