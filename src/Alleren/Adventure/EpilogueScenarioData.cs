/*
 * Script step that logs a message and opens the epilogue popup through PopupController when
 * executed; the constructor's name is kept in EpiName and is not read by Execute.
 */
using Alleren.Lib;
using UnityEngine;

namespace Alleren.Adventure
{
    /// <summary>
    /// Epilogue popup render<br />
    /// エピローグポップアップ表示処理クラス
    /// </summary>
    public class EpilogueScenarioData : ScriptData
    {
        public string EpiName;

        public EpilogueScenarioData(string name)
        {
            EpiName = name;
        }

        /// <summary>
        /// Initialize<br />
        /// 初期化
        /// </summary>
        public void Execute()
        {
            Debug.Log("エピローグポップアップ表示");
            PopupController.CallPopup(PopupController.ePopup.EpiloguePopup);

        }

    }
}
