/*
 * The OK button deletes the app's persistent data folder with everything in it and reloads the
 * Home scene. Cancel only closes the popup.
 */
using UnityEngine;
using System.IO;
using UnityEngine.SceneManagement;

// AppQuitPopup
//    アプリ終了ポップアップ.
public class AppQuitPopup : LorvitiaBasePopup
{
    // OKボタン処理.
    public void OnClickOKBtn()
    {
     if( Directory.Exists(Application.persistentDataPath) ){
        // Passing true also removes subfolders and files. The Exists check guards against deleting
        // a folder that is not there.
        Directory.Delete( Application.persistentDataPath, true );
     }
     SceneManager.LoadScene("Home");
    }

    // キャンセルボタン処理.
    public void OnCLickCancelBtn()
    {
        // 閉じる.
        Close();
    }
}
