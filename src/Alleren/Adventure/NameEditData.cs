using Alleren.Lib;
using UnityEngine;

namespace Alleren.Adventure
{
    /// <summary>
    /// Personal info render popup.<br />
    /// パーソナル情報入力ポップアップ表示処理クラス
    /// </summary>
    public class NameEditData : ScriptData
    {

        /// <summary>
        /// Constructor<br />
        /// コンストラクタ
        /// </summary>
        public NameEditData()
        {

        }

        /// <summary>
        /// Initialize<br />
        /// 初期化
        /// </summary>
        public void Execute()
        {
            // Opens the name input popup; this command carries no data of its own.
            PopupController.CallPopup(PopupController.ePopup.NameInputPopup);
        }
    }
}
