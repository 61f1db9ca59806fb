/*
 * Developer panel that shows the current save-data progress values and lets them be edited. Heart
 * and good-feeling counters are changed in place and saved at once. Chapter and line indices typed
 * into the input labels are saved, and then the scenes are reloaded so the adventure restarts at
 * that position. Two further buttons wipe the saved game data or the whole persistent data folder
 * and quit. Start reads the shared GameData from GameDataManager once, and the handlers write to
 * it before calling SaveData.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Alleren.Lib;
using Alleren.Adventure;

public class DebugPopup : LorvitiaBasePopup
{
    public UILabel RouteIdLbl;
    public UILabel ChapterIdLbl;
    public UILabel LineIdLbl;
    public UILabel heartLbl;
    public UILabel GoodFeelingLbl;

    public UILabel InputChapterIdLbl;
    public UILabel InputLineIdLbl;

    private GameData m_pGameData;

    private TalkSystem m_pTalkSystem;

    public override void Initialize(Hashtable args)
    {
        m_pTalkSystem = (TalkSystem)args["talk_system"];
    }

    protected override void Start()
    {
        base.Start();

        m_pGameData = GameDataManager.GameDatas;

        RouteIdLbl.text = string.Format("route id : {0}", m_pGameData.route_id);
        ChapterIdLbl.text = string.Format("chapter id : {0}", m_pGameData.chapter_index);
        LineIdLbl.text = string.Format("line index : {0}", m_pGameData.action_index);
        heartLbl.text = string.Format("heart : {0}", m_pGameData.tap_stamina);
        GoodFeelingLbl.text = string.Format("good feeling : {0}", m_pGameData.special_branch);

        // The input labels are prefilled with the current values, so pressing Update without
        // editing reloads the same position.
        InputChapterIdLbl.text = m_pGameData.chapter_index.ToString();
        InputLineIdLbl.text = m_pGameData.action_index.ToString();
    }

    public void OnClickCloseBtn()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Cancel);

        Close();
    }

    public void OnClickZeroheartBtn()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        setHeart(0);
    }

    public void OnClickAddheartBtn()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        setHeart(300);
    }

    public void OnClickZeroGoodFeelingBtn()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        m_pGameData.special_branch = 0;
        GameDataManager.SaveData();
        GoodFeelingLbl.text = string.Format("good feeling : {0}", m_pGameData.special_branch);
    }

    public void OnClickAddGoodFeelingBtn()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        m_pGameData.special_branch++;
        GameDataManager.SaveData();
        GoodFeelingLbl.text = string.Format("good feeling : {0}", m_pGameData.special_branch);
    }

    /// <summary>
    /// Treats 0 as a reset and any other value as an increment. For example, setHeart(300) with
    /// tap_stamina at 120 leaves 420, and setHeart(0) leaves 0. Writes through
    /// GameDataManager.GameDatas rather than the cached m_pGameData, then saves and refreshes the
    /// label.
    /// </summary>
    private void setHeart(int heart)
    {
        if (heart == 0)
        {
            GameDataManager.GameDatas.tap_stamina = 0;
        }
        else
        {
            GameDataManager.GameDatas.tap_stamina += heart;
        }

        GameDataManager.SaveData();
        heartLbl.text = string.Format("heart : {0}", GameDataManager.GameDatas.tap_stamina);
    }

    public void OnClickUpdateBtn()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        // An empty entry aborts without saving, since int.Parse would throw on an empty string.
        if (InputChapterIdLbl && InputChapterIdLbl.text == string.Empty || InputLineIdLbl.text == string.Empty)
        {
            return;
        }

        // Non-numeric text makes int.Parse throw before anything is saved.
        m_pGameData.chapter_index = int.Parse(InputChapterIdLbl.text);
        m_pGameData.action_index = int.Parse(InputLineIdLbl.text);
        GameDataManager.SaveData();
        // Both loads are requested in the same frame. The Adventure scene, requested last, reads
        // the chapter and action indices just saved.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Home");
        UnityEngine.SceneManagement.SceneManager.LoadScene("Adventure");
    }

    public void OnClickDeleteUserData()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);
        // Overwrites the stored game data key with an empty string, then quits right away.
        PlayerPrefs.SetString(NoahSystemManager.GAME_DATA, string.Empty);
        Application.Quit();
    }

    public void OnClickDeleteResourceData()
    {
        m_pSoundMng.PlaySe(SoundManager.eSe.Decide);

        // The recursive delete removes everything under persistentDataPath. The existence check
        // avoids DirectoryNotFoundException when the folder is absent.
        if (System.IO.Directory.Exists(Application.persistentDataPath))
        {
            System.IO.Directory.Delete(Application.persistentDataPath, true);
        }

        Application.Quit();
    }
}
