/*
 * Script step that blackens the adventure background by loading the "Black" texture from Resources
 * into the UITexture found at UI Root/BgPnl/BG.
 */
using Alleren.Lib;
using UnityEngine;

namespace Alleren.Adventure
{
    public class BackGroundBlackData : ScriptData
    {
        /// <summary>
        /// BackGroundBlackDataコンストラクタ
        /// </summary>
        public BackGroundBlackData()
        {

        }

        /// <summary>
        /// 背景黒
        /// </summary>
        public void Start()
        {
            GameObject.Find("UI Root/BgPnl/BG").GetComponent<UITexture>().mainTexture = Resources.Load("Black") as Texture;
        }
    }
}
