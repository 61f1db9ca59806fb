/*
 * Sets a UILabel to the string stored under LabelKey in the start-up reply's table for the
 * selected language, after unescaping it. The text is applied in the first Update after each
 * enable, and a missing key shows a placeholder only on the dev server.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class LabelTextSetter : MonoBehaviour
{
    public string       LabelKey;

    private GameData    m_pGameData;
    private UILabel     m_pLabel;
    private bool        m_bInit;
    private JSONObject  m_LangJson;
    private string      m_UnEscape;

    void OnEnable()
    {
        m_bInit = false;
    }

    // Use this for initialization
    void Start()
    {
        m_pGameData = GameDataManager.GameDatas;
        // The language table is cached once in Start, so re-enabling the label reuses it even if
        // the selected language has since changed.
        m_LangJson = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang];
        m_pLabel = GetComponent<UILabel>();
    }
    
    // Update is called once per frame
    void Update()
    {
        // OnEnableだとJSON情報が来る前がやたま呼びされる可能性がある為Updateで
        if(m_bInit == false)
        {
            m_bInit = true;

            // Without the key, the label keeps its current text on every server other than dev.
            if (m_LangJson[LabelKey] != null)
            {
                m_UnEscape = Regex.Unescape(m_LangJson[LabelKey].str);
                m_pLabel.text = m_UnEscape;
            }
            else
            {
                if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER)
                {
                    m_pLabel.text = "Label is NULL(" + LabelKey + ")";
                }
            }
        }
    }

    void OnDisable()
    {
        // Clearing the flag on both disable and enable makes the text refresh on every re-enable.
        m_bInit = false;
    }
}
