using Alleren.Lib;
using UnityEngine;

namespace Alleren.Adventure
{
    /// <summary>
    /// Normal end popup render<br />
    /// ノーマルエンドポップアップ表示処理クラス
    /// </summary>
    public class NormalEndData : ScriptData
    {

        /// <summary>
        /// Constructor<br />
        /// コンストラクタ
        /// </summary>
        public NormalEndData()
        {

        }

        /// <summary>
        /// Initialize<br />
        /// 初期化
        /// </summary>
        public void Execute()
        {
            Debug.Log("ノーマルエンドポップアップ表示");
            // Shows the normal ending popup; the log line only marks that this command ran.
            PopupController.CallPopup(PopupController.ePopup.NormalEndPopup);
        }
    }
}
