/*
 * Script step that logs a message and opens the extra-scenario purchase popup through
 * PopupController when executed; the constructor's name is kept in Exname and is not read by
 * Execute.
 */
using Alleren.Lib;
using UnityEngine;

namespace Alleren.Adventure
{
    /// <summary>
    /// Ex scenario flag rendering<br />
    /// エクストラシナリオフラグ処理クラス
    /// </summary>
    public class ExScenarioFlgData : ScriptData
    {
        public string Exname;

        public ExScenarioFlgData(string name)
        {
            Exname = name;
        }

        /// <summary>
        /// Initialize<br />
        /// 初期化
        /// </summary>
        public void Execute()
        {
            Debug.Log("エクストラシナリオポップアップ表示");
            PopupController.CallPopup(PopupController.ePopup.ExtraScenarioBuyPopup);

        }

    }
}
