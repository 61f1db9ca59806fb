/*
 * Runs a tap-driven story reader: Update drives a three-phase state machine whose INIT phase reads
 * a scenario text file, parses it into AdventureData.ScriptDatas and resumes from the saved
 * action_index. The DO phase waits for taps, spends hearts and calls playTalk. playTalk dispatches
 * one script entry at a time by its type: text, image, sound, choices, branches, jumps, chapter
 * changes or route end. When the entries run out, EXIT hands off to OnTransEffectCenter, which
 * picks the next scenario, the next chapter or the Home scene. m_sCurAction, the shared GameData
 * object and TouchScreenCtrlCom.IsTouch (used both for real taps and as an "advance now" signal)
 * tie these steps together. Progress, choices and album unlocks are reported to the server through
 * throwaway ServerRequest objects.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Alleren.Lib;
using UnityEngine.SceneManagement;

namespace Alleren.Adventure
{
    /// <summary>
    /// Awake and Update use the Inspector-assigned references (labels, controllers, animators,
    /// material, popup and sound components) without null checks, so each must be wired in the
    /// scene before it starts.
    /// </summary>
    public class TalkSystem : MonoBehaviour
    {
        /// <summary>
        /// The phases are advanced with m_eSeq++, so their order matters. Incrementing past EXIT
        /// gives a value that no case in Update's switch matches, which stops the machine until
        /// something sets INIT again.
        /// </summary>
        public enum Sequence
        {
            INIT,
            DO,
            EXIT,
        }

        public enum AnimState
        {
            START,
            IN_L,
            IN_R,
            OUT_L,
            OUT_R,
            IN_FLOAT,
            OUT_FLOAT,
            SHAKE,
            POP,
            NOD,
            QUESTION_RIGHT,
            QUESTION_LEFT,
            ALL_OUT_FADE,
            JUMP,
            JUMP_DOUBLE,
            SWING,
            ACTIVE,
            DEACTIVE,
            SHAKE_TEXT,
            SHAKE_SCREEN_L,
            SHAKE_SCREEN_M,
            SHAKE_SCREEN_H,
            FLASH_SCREEN_WHITE_IN,
            FLASH_SCREEN_WHITE_OUT,
            FLASH_SCREEN_DARK_IN,
            FLASH_SCREEN_DARK_OUT,
            FADE,
            DOUBLE_TEXT,
            NONE,
        }

        public UILabel CurActionLbl;
        public GameObject FadeTweenObj;

        public TextController TextControllerCom;
        public TouchScreenCtrl TouchScreenCtrlCom;

        public Animator CameraAnim;
        public Animator TextFieldAnim;

        /// <summary>
        /// One-shot requests: any caller may set one of these to true. On the following Update the
        /// matching animator bool, material texture or latch is set and the request is cleared.
        /// </summary>
        public bool SHAKE_TEXT_FIELD;
        public bool SHAKE_SCREEN_L;
        public bool SHAKE_SCREEN_M;
        public bool SHAKE_SCREEN_H;
        public bool FLASH_SCREEN_WHITE_IN;
        public bool FLASH_SCREEN_WHITE_OUT;
        public bool FLASH_SCREEN_DARK_IN;
        public bool FLASH_SCREEN_DARK_OUT;
        public bool FADE;

        public bool m_bfade_change;
        public bool TRANSFORM_EFFECT;
        public GameObject ArrowMarkObj;
        public GameObject AutoMarkObj;
        public GameObject CommandPnl;
        public GameObject HeaderContents;

        public PopupController PopupControllerCom;

        public UITexture BackgourndTex;
        public UITexture CharacterImag_C;

        public Material TransformScreenMt;

        public SoundManager SoundMngCom;

        public SelectWindowCtrl SelectWindowCtrlCom;

        public NextStoryEffectCtrl NextStoryEffectCtrlCom;

        bool m_bIsDebug;

        /// <summary>
        /// デバッグ用。
        /// </summary>
        public bool DEBUG_SKIP;

        /// <summary>
        /// Current phase read by Update's switch. It is reset to INIT by chapter jumps, by the end
        /// of an extra scenario and by a move to the next scenario or chapter.
        /// </summary>
        Sequence m_eSeq;

        public string AdventureDataFileName = "story";

        public UIWidget TextWindowWidget;
        public UILabel TextWindowLbl;

        public UILabel NameWindowLbl;

        public Texture BackGroundTex;
        public Texture BlackFadeTex;
        public Texture WhiteFadeTex;

        public UILabel StaminaLbl;

        public UILabel GoodFeelingLbl;

        /// <summary>
        /// Reduced by the frame time during DO. While it is above zero, a tap on finished text is
        /// used up without playing the next entry.
        /// </summary>
        float m_fPlayVoiceTimer = 0f;
        AnimatorStateInfo m_fCurAnim;

        /// <summary>
        /// Latches marking that a shake bool was raised last frame. Update clears the bool on the
        /// next frame, so a shake request stays true in the animator for one frame only.
        /// </summary>
        bool m_bShakeScreenL = false;
        bool m_bShakeScreenM = false;
        bool m_bShakeScreenH = false;

        bool m_bFlashScreenWhiteIn = false;
        bool m_bFlashScreenWhiteOut = false;
        bool m_bFlashScreenDarkIn = false;
        bool m_bFlashScreenDarkOut = false;

        bool m_bShakeTextField = false;

        public float ClickTime = 0.8f;

        AdventureData m_pCurAdventureData;
        [HideInInspector]
        public bool m_bStamina;
        /// <summary>
        /// Entry count taken at INIT. playTalk reports the end of the script once m_sCurAction
        /// reaches it.
        /// </summary>
        int m_sTalkNum;
        /// <summary>
        /// Index of the next script entry playTalk will run. After an entry plays it normally
        /// points one past that entry, and OnClickSelectBtn and the isBack step both rely on that.
        /// </summary>
        public int m_sCurAction = 0;
        [HideInInspector]
        public string ex_scenario_name;
        [HideInInspector]
        public string love_select_name;
        [HideInInspector]
        public string route_love_select_name;
        [HideInInspector]
        public string epilogue_branch_name;
        /// <summary>
        /// Keeps INIT's loading from repeating every frame. Code that wants a reload sets it to
        /// false together with m_eSeq = INIT.
        /// </summary>
        bool m_bInit;

        /// <summary>
        /// In auto mode, DO waits until m_fAutoModeNextTimer (armed from AutoModeNextDelay by
        /// OnFinishTextAction) runs out, and EXIT continues without a tap.
        /// </summary>
        bool m_bAutoMode;
        float m_fAutoModeNextTimer;

        /// <summary>
        /// True while a choice window is open. DO returns early so taps cannot advance past the
        /// choice, and OnClickSelectBtn clears it.
        /// </summary>
        bool m_bIsSelectWindow;

        /// <summary>
        /// Handshake with the background loader. While m_bBgChange is set, Update skips all other
        /// work. Once m_bBgLoadEnd is also set, one frame sets the material cutoff to 1, clears
        /// both flags and returns.
        /// </summary>
        bool m_bBgChange;
        bool m_bBgLoadEnd;

        BgData m_pCurBgData;

        bool m_bSKip;

        bool m_bBgChangeReverse;

        /// <summary>
        /// スキップすると飛ばす時間（秒）
        /// </summary>
        public float SkipDelay = 0.3f;
        /// <summary>
        /// オートモードでテキストを進ませる時間（秒）
        /// </summary>
        public float AutoModeNextDelay = 0.5f;

        /// <summary>
        /// Font size passed to TextController.PlayText for every text and choice entry.
        /// </summary>
        public int TextFontSize = 30;

        public string FadeBgFilePath = string.Empty;
        public string FadeCharaFilePath = string.Empty;

        /// <summary>
        /// File names of the current background and character. Background and character entries
        /// store them, and the next text entry loads them. An empty string means no image.
        /// </summary>
        string m_BgFilePath = string.Empty;
        string m_CharaFilePath = string.Empty;

        GameData m_pGameData;

        /// <summary>
        /// True while the "next story" preview runs after the last heart is spent. DO ignores taps
        /// until OnNextStoryEffectEnd clears it.
        /// </summary>
        bool m_bPlayNextStoryEffect;

        /// <summary>
        /// Set after the first INIT has called ReStartImageLoad. playTalk also uses it to copy the
        /// saved image names once.
        /// </summary>
        bool m_bFirstLoad;

        /// <summary>
        /// Number of text entries played by this component, shown in the debug overlay.
        /// </summary>
        int m_sTextTagCnt;

        public GameObject MenuBtnObj;
        public GameObject HomeBtnObj;
        public GameObject LoadPopupObj;


        int m_sTapJoyReadCount;
        int m_sTapJoyReadCountMax;
        int m_sTapJoyDisplayPercent;

        bool m_bFadeBlackGo;
        bool m_bFadeBlackBack;

        /// <summary>
        /// Raised by FADE and handled by the next Update. FADE is checked after this flag, so the
        /// overlay starts one frame after FADE is set.
        /// </summary>
        bool m_bfade;
        bool tween_ctr;
        bool TexFade;

        /// <summary>
        /// Alternates between the two OnFinFade calls of one fade: the first reverses the tween,
        /// the second hides the overlay.
        /// </summary>
        bool FadeTexChange;

        /// <summary>
        /// While false, a love-branch entry opens its popup. While true, playTalk jumps straight to
        /// the branch's good-select label.
        /// </summary>
        bool LoveSelectFlg;

        bool FinalChapterLoveSelectFlg;

        /// <summary>
        /// Id of the current route's chapter whose is_last is 1, found in Start. It stays 0 when no
        /// chapter matches, and it is compared with chapter_index when the last released chapter
        /// ends.
        /// </summary>
        int m_FinalChapter;

        float m_fTime;

        /// <summary>
        /// Every "&lt;text:...&gt;" tag of the loaded scenario in file order. INIT rebuilds it and
        /// uses it to turn the resume entry into a progress count.
        /// </summary>
        List<string> TextTag;

        /// <summary>
        /// Makes playTalk copy prev_bg_file_name and prev_chara_file_name into the current names
        /// only once after the first load. Leaving an extra scenario resets it so the main story's
        /// saved images come back.
        /// </summary>
        bool One;

        public Action<int, Texture2D> TextureLoadEnd;


        /// <summary>
        /// Reads the whole file into memory. The stream length is cast to int. FileMode.Open throws
        /// when the file is missing, and closing the reader also closes the stream.
        /// </summary>
        private byte[] LoadBytes(string path)
        {
            FileStream t_fs = new FileStream(path, FileMode.Open);
            BinaryReader t_bi = new BinaryReader(t_fs);
            byte[] t_loadByte = t_bi.ReadBytes((int)t_bi.BaseStream.Length);
            t_bi.Close();
            return t_loadByte;
        }

        /// <summary>
        /// デバッグ用。
        /// </summary>
        void OnGUI()
        {
            // The overlay is drawn only with the adventure debug flag on, with both data objects
            // present, and while the debug popup is not the current popup, so it never covers that
            // popup.
            if (m_bIsDebug == false)
            {
                return;
            }

            if (m_pGameData == null || m_pCurAdventureData == null)
            {
                return;
            }

            if (PopupController.CurrentPopup != null && PopupController.CurrentPopup.name.IndexOf(PopupController.ePopup.DebugPopup.ToString()) != -1)
            {
                return;
            }


            GUI.Box(new Rect(0, 0, 170, 320), "DEBUG MENU");
            GUI.Label(new Rect(10, 20, 150, 200), string.Format(@"route : {0}
chapter : {1}
line : {2} / {3}
heart : {4}
good feeling : {5}
max good feeling : {6}
tap cnt : {7}", m_pGameData.route_id, m_pGameData.chapter_index, m_sCurAction, m_pCurAdventureData.ScriptDatas.Count, m_pGameData.tap_stamina, m_pGameData.special_branch, m_pGameData.max_special_branch, m_sTextTagCnt));
            // Opens the debug popup with this component under "talk_system". OnChangeLanguage is
            // the callback, which rereads the scenario and replays from action_index.
            if (GUI.Button(new Rect(10, 190, 150, 50), "debug popup"))
            {
                Hashtable t_table = new Hashtable();
                t_table.Add("talk_system", this);
                PopupController.CallPopup(PopupController.ePopup.DebugPopup, t_table, OnChangeLanguage);
            }

            // The caption names the state the button switches to, so it reads "skip on" while
            // skipping is off.
            if (GUI.Button(new Rect(10, 250, 150, 50), DEBUG_SKIP == false ? "skip on" : "skip off"))
            {
                DEBUG_SKIP = !DEBUG_SKIP;
            }
        }

        /// <summary>
        /// Subscriptions are paired with OnDisable so a disabled or destroyed reader gets no
        /// language or orientation events. Keep the two lists symmetric, or handlers pile up on
        /// each enable.
        /// </summary>
        void OnEnable()
        {
            CommonResourceManager.Instance.ChangeLanguage += OnChangeLanguage;
            GameDataManager.ChangeScreenOrientation += OnChangeScreenOrientation;
        }

        void OnDisable()
        {
            CommonResourceManager.Instance.ChangeLanguage -= OnChangeLanguage;
            GameDataManager.ChangeScreenOrientation -= OnChangeScreenOrientation;
        }

        /// <summary>
        /// Called through NoahSystemManager.ChangeMode, which is subscribed in Awake and removed in
        /// OnDestroy, so the debug overlay follows mode changes while the scene is open.
        /// </summary>
        void OnChangeMode()
        {
            m_bIsDebug = NoahSystemManager.GetDebugFlag(NoahSystemManager.FlagType.ADVENTURE);
        }

        // The settings asset outlives the scene, so its handler is released with the story.
        void OnDestroy()
        {
            NoahSystemManager.Instance.ChangeMode -= OnChangeMode;
        }

        void OnApplicationPause(bool isPause)
        {
            // Pausing stops the TimeManager timer. Resuming restarts it and runs the daily heart
            // recovery check. Both paths do nothing if TimeManager has no instance.
            if (isPause)
            {
                if (TimeManager.Instance != null)
                {
                    TimeManager.Instance.SetDisableTimer();
                }
            }
            else
            {
                if (TimeManager.Instance != null)
                {
                    TimeManager.Instance.SetEnableTimer();

                    Debug.Log("アプリ再起動時の体力回復確認かな？");
                GameDataManager.GameDatas.DayRecoveryCheck();
                }
            }
        }

        void OnChangeLanguage()
        {
            // Rereads scenario_<scenario_id>.txt from the chapter path, converts it again and
            // replays the entry at the saved action_index, so text appears in the newly chosen
            // language.
            string t_talkDataText = File.ReadAllText(m_pGameData.GetChapterPath() + "scenario_" + m_pGameData.scenario_id + ".txt");
            AdventureData t_adventureData = new AdventureData();
            t_adventureData.script = t_talkDataText;
            if (t_adventureData == null)
            {
                Debug.LogWarning("adventure data is null...");
                return;
            }

            m_pCurAdventureData = t_adventureData;
            m_pCurAdventureData.ScriptConvert_NewFormat();

            m_sCurAction = m_pGameData.action_index;

            // An index above the entry count is clamped to the count; a valid one stays where it is.
            if (m_sCurAction > m_pCurAdventureData.ScriptDatas.Count)
            {
                Debug.Log("行数以上");
                m_sCurAction = m_pCurAdventureData.ScriptDatas.Count;
            }

            // Replays without displaying everything at once, then lets TextController switch its
            // font for the new language.
            playTalk(false);
            TextControllerCom.FontChange();
        }

        void OnChangeScreenOrientation()
        {
        }

        #region MonoBehaviour Method

        void Awake()
        {
            // At the very start of a scenario (action_index 0 or 1) the character image is cleared
            // and the default background shown, so no image from an earlier session stays on
            // screen.
            if(GameDataManager.GameDatas.action_index == 1 || GameDataManager.GameDatas.action_index == 0)
            {
                CharacterImag_C.mainTexture = null;
                BackgourndTex.mainTexture = BackGroundTex;
            }

            // The fade overlay starts invisible and inactive. Update only activates it when FADE
            // is raised.
            FadeTweenObj.GetComponent<UITexture>().alpha = 0;
            FadeTweenObj.SetActive(false);

            if (GameDataManager.GameDatas == null)
            {
                Debug.Log("game data manager is null.");
                m_pGameData.home_page_flg = true;
                SceneManager.LoadScene("home");
                return;
            }

            // GameData is a reference type, so m_pGameData and GameDataManager.GameDatas are the
            // same object, and a write through either name is seen through both.
            m_pGameData = GameDataManager.GameDatas;

            // ポップアップ
            PopupControllerCom.Initialize(null);

            m_eSeq = Sequence.INIT;
            // TextActionFinish is hooked so the auto-mode timer is armed whenever a line finishes
            // displaying.
            TextControllerCom.Initialize(this);
            TextControllerCom.TextActionFinish += OnFinishTextAction;

            // The arrow, auto marker and choice window start hidden, and the transition material's
            // cutoff starts at 0.
            ArrowMarkObj.SetActive(false);
            AutoMarkObj.SetActive(false);
            SelectWindowCtrlCom.gameObject.SetActive(false);
            m_bIsSelectWindow = false;
            TransformScreenMt.SetFloat("_Cutoff", 0);

            SoundMngCom.Initialize();

            // prologue load
            if(!m_pGameData.read_prologue && m_pGameData.route_version_up_list.Contains("1"))
            {
                AdditionalResourceLoader.Instance.Load("1", true);
            }

            m_bIsDebug = NoahSystemManager.GetDebugFlag(NoahSystemManager.FlagType.ADVENTURE);
            NoahSystemManager.Instance.ChangeMode += OnChangeMode;

            // With TextWindowAnchorFit, the left, right and bottom anchor offsets are zeroed so
            // the text window lines up exactly with its anchors.
            if (NoahSystemManager.Instance.TextWindowAnchorFit == true)
            {
                TextWindowWidget.leftAnchor.absolute = 0;
                TextWindowWidget.rightAnchor.absolute = 0;
                TextWindowWidget.bottomAnchor.absolute = 0;
            }

            GameDataManager.GameDatas.DayRecoveryCheck();

            OnChangeScreenOrientation();
        }

        void Start()
        {
            // Scans the startup JSON's routes for the current route id and records the id of the
            // chapter flagged is_last = 1. If several match, the last one wins. Int32.Parse throws
            // if route_id is not numeric.
            JSONObject route_list = GameDataManager.start_up_json["route"]["routes"];
            foreach (JSONObject route in route_list.list)
            {

                if ((int)(route["id"].n) == Int32.Parse(GameDataManager.GameDatas.route_id))
                {
                    foreach (JSONObject chapter in route["chapter"].list)
                    {

                        if ((int)(chapter["is_last"].n) == 1)
                        {
                            m_FinalChapter = (int)(chapter["id"].n);
                        }
                    }
                }
            }
            Debug.Log("最後のチャプター:" + m_FinalChapter);
        }

        void Update()
        {
            // Order inside Update matters: timers and labels first, then the background handshake,
            // which can end the frame early. Next come clearing last frame's effect pulses and
            // starting new ones, and the phase switch runs last.
            TimeManager.Instance.UpdateTime();

            m_fTime = Time.deltaTime;

            CurActionLbl.text = m_sCurAction.ToString();

            StaminaLbl.text = m_pGameData.tap_stamina.ToString();

            GoodFeelingLbl.text = m_pGameData.special_branch.ToString();

            // Both flags set means the background is ready: the cutoff goes to 1 and this frame
            // does nothing else. Only m_bBgChange set means a load is still pending, and the whole
            // frame is skipped.
            if (m_bBgChange && m_bBgLoadEnd)
            {
                TransformScreenMt.SetFloat("_Cutoff", 1.0f);
                m_bBgChange = false;
                m_bBgLoadEnd = false;
                return;
            }
            else if (m_bBgChange)
            {
                return;
            }

            // Pulses started last frame are cleared before new requests are read. For example,
            // SHAKE_SCREEN_L set in frame N raises DoShakeL in frame N, and the latch lowers it in
            // frame N+1.
            if (m_bShakeTextField)
            {
                TextFieldAnim.SetBool("DoShake", false);
                m_bShakeTextField = false;
            }

            if (m_bShakeScreenL)
            {
                CameraAnim.SetBool("DoShakeL", false);
                m_bShakeScreenL = false;
            }

            if (m_bShakeScreenM)
            {
                CameraAnim.SetBool("DoShakeM", false);
                m_bShakeScreenM = false;
            }

            if (m_bShakeScreenH)
            {
                CameraAnim.SetBool("DoShakeH", false);
                m_bShakeScreenH = false;
            }

            if (m_bFadeBlackGo)
            {
                m_bFadeBlackGo = false;
            }

            if (m_bFadeBlackBack)
            {
                m_bFadeBlackBack = false;
            }

            if (m_bfade)
            {
                FadeTweenObj.SetActive(true);
                FadeTweenObj.GetComponent<TweenAlpha>().Play(true);
                m_bfade = false;
            }


            if (SHAKE_TEXT_FIELD)
            {
                SHAKE_TEXT_FIELD = false;
                TextFieldAnim.SetBool("DoShake", true);
                m_bShakeTextField = true;
            }

            if (SHAKE_SCREEN_L)
            {
                SHAKE_SCREEN_L = false;
                CameraAnim.SetBool("DoShakeL", true);
                m_bShakeScreenL = true;
            }

            if (SHAKE_SCREEN_M)
            {
                SHAKE_SCREEN_M = false;
                CameraAnim.SetBool("DoShakeM", true);
                m_bShakeScreenM = true;
            }

            if (SHAKE_SCREEN_H)
            {
                SHAKE_SCREEN_H = false;
                CameraAnim.SetBool("DoShakeH", true);
                m_bShakeScreenH = true;
            }

            // The white flash requests, in and out alike, only swap the transition material's
            // texture to WhiteFadeTex. The dark ones only raise the black-fade latches that the
            // next frame clears.
            if (FLASH_SCREEN_WHITE_IN)
            {
                TransformScreenMt.mainTexture = WhiteFadeTex;
                FLASH_SCREEN_WHITE_IN = false;
            }

            if (FLASH_SCREEN_WHITE_OUT)
            {
                TransformScreenMt.mainTexture = WhiteFadeTex;
                FLASH_SCREEN_WHITE_OUT = false;
            }

            if (FLASH_SCREEN_DARK_IN)
            {
                FLASH_SCREEN_DARK_IN = false;
                m_bFadeBlackBack = true;
            }

            if (FLASH_SCREEN_DARK_OUT)
            {
                FLASH_SCREEN_DARK_OUT = false;
                m_bFadeBlackGo = true;
            }

            if (FADE)
            {
                m_bfade = true;
                FADE = false;
            }

            switch (m_eSeq)
            {
                // 初期化
                case Sequence.INIT:
                    {
                        // INIT loads the scenario once: it resolves the file path, collects text
                        // tags, parses the script, restores the position, works out
                        // scenario_progress_cnt, plays the first entry and moves to DO.
                        if (m_bInit == false)
                        {
                            m_bInit = true;
                            LoadPopupObj.SetActive(false);

                            Debug.Log("INIT");
                            string t_talkDataText = string.Empty;
                            string t_scenarioText = string.Empty;
                            // Route "4" is rewritten to "7" on the DEV server and to "8" on the
                            // RELEASE server before the path is built. Any other server value
                            // leaves it as "4". Requests sent to the server map it back.
                            if(m_pGameData.route_id == "4")
                            {
                                if(NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER)
                                {
                                    m_pGameData.route_id = "7";
                                }
                                else if(NoahSystemManager.CurrentServer == NoahSystemManager.eServer.RELEASE_SERVER)
                                {
                                    m_pGameData.route_id = "8";
                                }
                            }
                            // A main scenario resolves to chapter path + "scenario_<id>.txt". An
                            // extra scenario resolves to chapter path + extra_scenario_path +
                            // ".txt" and sends a route update unless it was started from the
                            // collection.
                            if (m_pGameData.extra_scenario_on == false)
                            {
                                //シナリオを読み込む.
                                t_talkDataText = m_pGameData.GetChapterPath();
                                Debug.Log("Scenario :" + m_pGameData.scenario_id);
                                t_talkDataText = t_talkDataText + "scenario_" + m_pGameData.scenario_id + ".txt";
                                Debug.Log(t_talkDataText);
                            }
                            else
                            {
                                //追加シナリオを読み込む。
                                t_talkDataText = m_pGameData.GetChapterPath();
                                Debug.Log("ExScenario :" + m_pGameData.extra_scenario_path);
                                t_talkDataText = t_talkDataText + m_pGameData.extra_scenario_path + ".txt";
                                Debug.Log(t_talkDataText);
                                //最初は必ず0になっている
                                m_sCurAction = 0;
                                if (m_pGameData.extra_collection_start == false)
                                {
                                    UserRouteUpdate("Exシナリオ突入");
                                }
                            }

                            if (File.Exists(t_talkDataText))
                            {
                                Debug.Log("シナリオスクリプト成功");
                                //シナリオ内容を格納する変数.
                                t_scenarioText = File.ReadAllText(t_talkDataText);
                                // Route "1" hides the menu and home buttons. Every other route
                                // shows them.
                                if (m_pGameData.route_id == "1")
                                {
                                    MenuBtnObj.SetActive(false);
                                    HomeBtnObj.SetActive(false);
                                }
                                else
                                {
                                    MenuBtnObj.SetActive(true);
                                    HomeBtnObj.SetActive(true);
                                }

                                Debug.Log("シナリオ一覧\n" + t_scenarioText);
                                // Tag collection: the text is split on '>', the '>' is put back
                                // and newlines removed, and pieces containing "<text:" are kept.
                                // For example, "<bg:a><text:Hi>" gives "<bg:a>", "<text:Hi>" and a
                                // bare ">", and only "<text:Hi>" counts.
                                TextTag = new List<string>();
                                GameDataManager.GameDatas.now_scenario_text_tag_cnt = 0;
                                string[] chunks = t_scenarioText.Split('>');
                                foreach (string chunk in chunks)
                                {
                                    string tag = chunk.Insert(chunk.Length, ">");
                                    tag = tag.Replace("\n", string.Empty);
                                    if (tag.IndexOf("<text:") != -1)
                                    {
                                        TextTag.Add(tag);
                                        GameDataManager.GameDatas.now_scenario_text_tag_cnt++;
                                    }
                                }

                                Debug.Log("Textタグの総数 :" + GameDataManager.GameDatas.now_scenario_text_tag_cnt + "個");
                            }
                            else
                            {
                                //新チャプターへ進行する時等
                                Debug.Log("シナリオスクリプト失敗");
                                m_bBgChange = true;
                                m_bBgLoadEnd = true;
                                m_pGameData.extra_scenario_go = false;
                                m_pGameData.home_page_flg = true;
                                SceneManager.LoadScene("Home"); return;
                            }

                            //内容に基づいて生成.
                            AdventureData adventureData = new AdventureData();
                            adventureData.script = t_scenarioText;
                            if (adventureData == null) return;
                            m_pCurAdventureData = adventureData;
                            m_pCurAdventureData.ScriptConvert_NewFormat();

                            //アクション数を決める。
                            m_sTalkNum = m_pCurAdventureData.ScriptDatas.Count;
                            m_sCurAction = m_pGameData.action_index;

                            if (m_sCurAction > m_pCurAdventureData.ScriptDatas.Count)
                            {
                                m_sCurAction = m_pCurAdventureData.ScriptDatas.Count;
                            }

                            // Saved images are reloaded only on the first INIT of this component,
                            // not on later chapter or scenario changes.
                            if (m_bFirstLoad == false)
                            {
                                ReStartImageLoad();
                                m_bFirstLoad = true;
                            }

                            // Both flags set makes the next Update frame raise the cutoff to 1 and
                            // return before the DO phase starts.
                            m_bBgChange = true;
                            m_bBgLoadEnd = true;
                            //追加シナリオに必ずある空行を受け取って処理する
                            GameDataManager.GameDatas.scenario_progress_cnt = 0;

                            //ここから空行を受け取る

                            string now_start_tag = m_pCurAdventureData.ScriptDatas[Math.Min(m_sCurAction, m_sTalkNum - 1)].ToString();

                            int tag_cnt = now_start_tag.IndexOf("text=") + 5;

                            string after_text = now_start_tag.Substring(tag_cnt, now_start_tag.Length - tag_cnt);
                            string after_tag = "<text:" + after_text + ">";
                            Debug.Log("前回の終了タグ :" + after_tag);

                            int check_cnt = 0;
                            foreach (string a in TextTag)
                            {
                                if (a != after_tag)
                                {
                                    check_cnt++;
                                    continue;
                                }
                                else
                                {
                                    GameDataManager.GameDatas.scenario_progress_cnt = check_cnt;
                                    Debug.Log(check_cnt + "をscenario_progress_cntに追加");
                                    GameDataManager.SaveData();
                                    break;
                                }
                            }
                            // A result of 0, meaning no match or a match at the first tag, falls
                            // back to now_chapter_text_tag_cnt / 3. For example, with a count of
                            // 600 the limit is 200: index 150 stores 150, while index 250 stores
                            // 200 - 75 = 125.
                            if (GameDataManager.GameDatas.scenario_progress_cnt == 0)
                            {
                                if (m_sCurAction < GameDataManager.GameDatas.now_chapter_text_tag_cnt / 3)
                                {
                                    GameDataManager.GameDatas.scenario_progress_cnt = m_sCurAction;
                                    Debug.Log("確認ミスったからaction_index入れる :" + GameDataManager.GameDatas.scenario_progress_cnt);
                                    GameDataManager.SaveData();
                                }
                                else
                                {
                                    GameDataManager.GameDatas.scenario_progress_cnt = (GameDataManager.GameDatas.now_chapter_text_tag_cnt / 3) - 75;
                                    Debug.Log("action_index入れようと思ったけど数越えたからひくわ :" + GameDataManager.GameDatas.scenario_progress_cnt);
                                    GameDataManager.SaveData();
                                }
                            }

                            // The entry at the resume position is played straight away, then
                            // m_eSeq++ moves to DO.
                            playTalk(false);

                            m_eSeq++;
                        }
                    }
                    break;

                // 対話
                case Sequence.DO:
                    {
                        // DO acts only while either heart count is above zero. Otherwise, a tap
                        // opens the shop popup.
                        if (m_pGameData.tap_stamina > 0 || m_pGameData.extra_tap_stamina > 0)
                        {
                            m_fPlayVoiceTimer -= m_fTime;

                            // オートモード
                            if (m_bAutoMode == true)
                            {
                                m_fAutoModeNextTimer -= m_fTime;
                                if (m_fAutoModeNextTimer > 0)
                                {
                                    return;
                                }
                            }

                            if (m_bIsSelectWindow == true)
                            {
                                return;
                            }

                            // Text has finished: the arrow is shown and a tap is handled. Open
                            // popups and the next-story preview swallow it. Otherwise a heart may
                            // be spent or the position stored, and then the next entry is played.
                            if (TextControllerCom.IsPlay == false)
                            {
                                if (ArrowMarkObj.activeInHierarchy == false)
                                {
                                    ArrowMarkObj.SetActive(true);
                                }

                                if (TouchScreenCtrlCom.IsTouch == true)
                                {
                                    if (PopupController.IsCurrentPopup == true)
                                    {
                                        return;
                                    }
                                    if (m_bPlayNextStoryEffect == true)
                                    {
                                        return;
                                    }
                                    if (m_bStamina == true)
                                    {
                                        if (m_pGameData.extra_scenario_on == false)
                                        {
                                            // In main scenarios a tap spends a heart and counts
                                            // one more line of progress. If that was the last
                                            // heart of both kinds, the next-story preview starts
                                            // and blocks further taps.
                                            GameDataManager.ConsumeStamina(m_sCurAction, TextControllerCom.CurText);
                                            GameDataManager.GameDatas.scenario_progress_cnt++;
                                            m_bStamina = false;
                                            TouchScreenCtrlCom.IsTouch = false;
                                            // ハートが尽きたら次のお話の予告
                                            if (m_pGameData.tap_stamina == 0 && m_pGameData.extra_tap_stamina == 0)
                                            {
                                                m_bPlayNextStoryEffect = true;
                                                StartCoroutine(playNextStoryEffect());
                                            }
                                        }
                                        else
                                        {
                                            m_bStamina = false;
                                            TouchScreenCtrlCom.IsTouch = false;
                                        }
                                    }
                                    else
                                    {
                                        m_pGameData.action_index = m_sCurAction;
                                        TouchScreenCtrlCom.IsTouch = false;
                                    }

                                    // Debug skip spends a heart on every advance and keeps IsTouch
                                    // raised, so the following frames keep advancing without
                                    // input.
                                    if (DEBUG_SKIP == true)
                                    {
                                        GameDataManager.ConsumeStamina(m_sCurAction, TextControllerCom.CurText);
                                        TouchScreenCtrlCom.IsTouch = true;
                                    }
                                    // The tap has already been cleared here, so a tap during a
                                    // playing voice is lost rather than queued.
                                    if (m_fPlayVoiceTimer > 0)
                                    {
                                        return;
                                    }
                                    // playTalk returns false only once m_sCurAction reaches the
                                    // entry count, which moves the machine to EXIT.
                                    if (playTalk(false) == false)
                                    {
                                        m_eSeq++;
                                    }
                                }
                            }
                            else
                            {

                                // While text is still playing, a tap is handed to
                                // TextController.Enter and the arrow stays hidden. With debug
                                // skip, Enter runs every frame and IsTouch stays raised.
                                if (DEBUG_SKIP == false)
                                {
                                    if (TouchScreenCtrlCom.IsTouch == true)
                                    {
                                        TouchScreenCtrlCom.IsTouch = false;
                                        TextControllerCom.Enter();
                                    }
                                    else
                                    {
                                        if (ArrowMarkObj.activeInHierarchy == true)
                                        {
                                            ArrowMarkObj.SetActive(false);
                                        }
                                    }
                                }
                                else
                                {
                                    TextControllerCom.Enter();
                                    TouchScreenCtrlCom.IsTouch = true;
                                }
                            }
                        }

                        else
                        {
                            if (TouchScreenCtrlCom.IsTouch == true)
                            {
                                TouchScreenCtrlCom.IsTouch = false;
                                PopupController.CallPopup(PopupController.ePopup.ShopPopup_Portrait, null, null);
                            }
                        }
                    }
                    break;

                // 終了
                case Sequence.EXIT:
                    {
                        // EXIT reacts to a tap or to auto mode. OnTransEffectCenter moves m_eSeq
                        // past EXIT, so this runs once per scenario end.
                        if (TouchScreenCtrlCom.IsTouch == true || m_bAutoMode == true)
                        {
                            TouchScreenCtrlCom.IsTouch = true;

                            if (ArrowMarkObj.activeInHierarchy == true)
                            {
                                ArrowMarkObj.SetActive(false);
                            }

                            OnTransEffectCenter();
                        }
                    }
                    break;
            }
        }

        public void OnFinFade()
        {
            // The first call plays the alpha tween backwards and raises IsTouch so the story moves
            // on. The second call hides the overlay and resets the toggle.
            if (FadeTexChange == false)
            {
                TweenAlpha tween = FadeTweenObj.GetComponent<TweenAlpha>();
                tween.Play(false);
                TouchScreenCtrlCom.IsTouch = true;
                FadeTexChange = true;
            }
            else
            {
                FadeTexChange = false;
                FadeTweenObj.SetActive(false);
            }
        }

        #endregion

        /// <summary>
        /// Gathers up to three upcoming text lines, with name placeholders filled in, and up to two
        /// character files, then hides the UI, plays the next-story BGM and shows them in the
        /// next-story effect, whose end calls OnNextStoryEffectEnd.
        /// </summary>
        IEnumerator playNextStoryEffect()
        {
            // The half-second wait comes before anything is gathered, so the effect starts after
            // the heart is spent.
            yield return new WaitForSeconds(0.5f);

            int t_sTextIndex = 0;
            int t_sCharaTexIndex = 0;

            string[] t_textArray = new string[3] { string.Empty, string.Empty, string.Empty };
            string[] t_charaFileNameArray = new string[2] { string.Empty, string.Empty };

            // Scans forward from the current entry. An entry counts as text while fewer than three
            // are gathered, and continue keeps a text entry from also being checked as a
            // character. For example, T,C,T,T,C fills texts T1,T2,T3 and characters C1,C2. Empty
            // slots stay empty strings.
            for (int i = m_sCurAction; i < m_pCurAdventureData.ScriptDatas.Count; i++)
            {
                if (t_sTextIndex == 3 && t_sCharaTexIndex == 2)
                {
                    break;
                }

                if (t_sTextIndex < 3)
                {
                    TextData t_textData = m_pCurAdventureData.ScriptDatas[i] as TextData;
                    if (t_textData != null)
                    {
                        t_textArray[t_sTextIndex] = t_textData.text;

                        if (t_textArray[t_sTextIndex].IndexOf("%first_name%") != -1)
                        {
                            t_textArray[t_sTextIndex] = t_textArray[t_sTextIndex].Replace("%first_name%", GameDataManager.GameDatas.user_first_name);
                        }
                        if (t_textArray[t_sTextIndex].IndexOf("%last_name%") != -1)
                        {
                            t_textArray[t_sTextIndex] = t_textArray[t_sTextIndex].Replace("%last_name%", GameDataManager.GameDatas.user_last_name);
                        }

                        t_sTextIndex++;
                        continue;
                    }
                }

                if (t_sCharaTexIndex < 2)
                {
                    CharaData t_charaData = m_pCurAdventureData.ScriptDatas[i] as CharaData;
                    // Only character entries with a non-empty anim_name fill a slot.
                    if (t_charaData != null && t_charaData.anim_name != string.Empty)
                    {
                        t_charaFileNameArray[t_sCharaTexIndex] = t_charaData.anim_name;
                        t_sCharaTexIndex++;
                    }
                }
            }

            CommandPnl.SetActive(false);
            HeaderContents.SetActive(false);

            SoundMngCom.PlayBgm(SoundManager.eBgm.NextStoryBgm);

            NextStoryEffectCtrlCom.AnimEnd = OnNextStoryEffectEnd;
            NextStoryEffectCtrlCom.StartEffect(t_charaFileNameArray, t_textArray);
        }

        /// <summary>
        /// Runs the single entry at m_sCurAction by checking its type with successive casts. Most
        /// types fall through to the increment at the end and return true. Choices, love branches
        /// and route end return early. false is returned only when the script has no entries left.
        /// </summary>
        bool playTalk(bool allDisplay, bool isBack = false)
        {
            // 先頭に戻る
            if (isBack == true)
            {
                // After an entry plays, m_sCurAction points one past it, so stepping back by 2
                // lands on the entry before the one shown, with 0 as the floor. Going back skips
                // the end check.
                m_sCurAction -= 2;
                if (m_sCurAction < 0) { m_sCurAction = 0; }
            }
            // 末尾なら戻る
            else if (m_sCurAction >= m_sTalkNum)
            {
                return false;
            }

            // The first entry after the first load takes its image names from the ones saved in
            // GameData, so the resumed text shows the last background and character.
            if (m_bFirstLoad && One == false)
            {
                m_BgFilePath = m_pGameData.prev_bg_file_name;
                m_CharaFilePath = m_pGameData.prev_chara_file_name;
                One = true;
            }
            // Playing Text.
            ScriptData t_scriptData = m_pCurAdventureData.ScriptDatas[m_sCurAction];

            string t_ScriptDataType = t_scriptData.ToString();

            // Choice and label entries are recognised by their ToString text. They raise IsTouch
            // so DO passes through them on the next frame without a tap.
            if (t_ScriptDataType == "Alleren.Adventure.PushSelectData" || t_ScriptDataType == "Alleren.Adventure.PushUserSelectData" || t_ScriptDataType.Contains("label data"))
            {
                TouchScreenCtrlCom.IsTouch = true;
            }

            {
                TextData textData = t_scriptData as TextData;
                // Every text entry reloads the current background and character files before its
                // text plays, whether or not the names are empty, and adds one to the text
                // counter.
                if (textData != null)
                {
                    // Back圖片.
                    if (m_BgFilePath != string.Empty)
                    {
                        BG_Load();
                    }
                    else
                    {
                        BG_Load();
                    }

                    // Chara圖片.
                    if (m_CharaFilePath != string.Empty)
                    {
                        Chara_Load();
                    }
                    else
                    {
                        Chara_Load();
                    }
                    
                    TextControllerCom.PlayText(textData, allDisplay, TextFontSize);

                    m_sTextTagCnt++;
                }
            }
            {
                BgData bgData = t_scriptData as BgData;
                // A background entry only records the file name, empty when the name is null or
                // empty, and raises IsTouch. The image appears when the next text entry calls
                // BG_Load.
                if (bgData != null)
                {
                    if (bgData != null)
                    {
                        if (bgData.file_name != string.Empty)
                        {
                            m_BgFilePath = bgData.file_name;
                            TouchScreenCtrlCom.IsTouch = true;
                        }
                        else
                        {
                            if (bgData.file_name == null)
                            {
                                m_BgFilePath = string.Empty;
                                TouchScreenCtrlCom.IsTouch = true;

                            }
                            else
                            {
                                m_BgFilePath = string.Empty;
                                TouchScreenCtrlCom.IsTouch = true;
                            }
                        }
                    }

                }
            }
            {
                AudioData audioData = t_scriptData as AudioData;
                if (audioData != null)
                {
                    // Sound entries run themselves against this scene's SoundManager.
                    audioData.Execute(SoundMngCom);
                }
            }
            {
                CharaData charaData = t_scriptData as CharaData;
                // Character entries work like background entries: the name is stored, empty when
                // the name is null or empty, and shown at the next text entry.
                if (charaData != null)
                {
                    if (charaData.anim_name != string.Empty)
                    {                        
                        m_CharaFilePath = charaData.anim_name;
                        TouchScreenCtrlCom.IsTouch = true;
                    }
                    else
                    {
                        if(charaData.anim_name == null)
                        {
                            m_CharaFilePath = string.Empty;
                            TouchScreenCtrlCom.IsTouch = true;

                        }
                        else
                        {
                            m_CharaFilePath = string.Empty;
                            TouchScreenCtrlCom.IsTouch = true;
                        }
                    }
                }
            }
            

            {
                // The index is advanced past the choice before returning, which is why
                // OnClickSelectBtn reads the choice at m_sCurAction - 1. The open window then
                // holds DO still.
                SelectData t_selectData = t_scriptData as SelectData;
                if (t_selectData != null)
                {
                    m_bIsSelectWindow = true;
                    SelectWindowCtrlCom.SetContentsData(t_selectData);
                    SelectWindowCtrlCom.gameObject.SetActive(true);
                    TextControllerCom.PlayText(t_selectData.GetTextData(), allDisplay, TextFontSize);

                    TouchScreenCtrlCom.IsTouch = true;
                    m_sCurAction++;
                    return true;
                }
            }

            {
                // The index stays on this entry. On the first pass the popup's ChoseRoute callback
                // jumps to the chosen label. Once the flag is set, the good choice's label is
                // taken directly and reported.
                FinalChapterLoveSelectData t_finalchapterloveselectData = t_scriptData as FinalChapterLoveSelectData;
                if (t_finalchapterloveselectData != null)
                {
                    Debug.Log("チャプター合算好感度分岐");
                    route_love_select_name = t_finalchapterloveselectData.FinalChapterLoveSelectName;
                    if (FinalChapterLoveSelectFlg == false)
                    {
                        Hashtable t_param = new Hashtable();
                        t_param.Add("select_data", t_finalchapterloveselectData);

                        FinalChapterTurningPointPopup t_popup = PopupController.CallPopup(PopupController.ePopup.FinalChapterTurningPointPopup, t_param, null) as FinalChapterTurningPointPopup;
                        t_popup.ChoseRoute += OnChoseFinalChapterLoveSelect;
                    }

                    else
                    {
                        go_label(t_finalchapterloveselectData.GetGoodSelect().jump_label);

                        UserRouteUpdate("最終好感度分岐を過ぎた時のルートアップデート送信");
                    }

                    return true;
                }
            }

            {
                // Same flow as the final-chapter branch, using the portrait TurningPointPopup and
                // LoveSelectFlg.
                LoveSelectData t_LoveselectData = t_scriptData as LoveSelectData;
                if (t_LoveselectData != null)
                {
                    Debug.Log("好感度分岐");
                    love_select_name = t_LoveselectData.LoveSelectName;
                    if (LoveSelectFlg == false)
                    {
                        Hashtable t_param = new Hashtable();
                        t_param.Add("select_data", t_LoveselectData);

                        TurningPointPopup t_popup = PopupController.CallPopup(PopupController.ePopup.TurningPointPopup_Portrait, t_param, null) as TurningPointPopup;
                        t_popup.ChoseRoute += OnChoseLoveSelect;
                     }
                    else
                    {
                        go_label(t_LoveselectData.GetGoodSelect().jump_label);

                        UserRouteUpdate("好感度分岐を過ぎた時のルートアップデート送信");
                    }

                    return true;
                }
            }

            {
                EffectData effectData = t_scriptData as EffectData;
                if (effectData != null)
                {

                    // Effect entries receive this component and so can raise its public effect
                    // flags, which Update then runs.
                    effectData.Execute(this);
                }
            }

            {
                AlbumReleaseData albumreleaseData = t_scriptData as AlbumReleaseData;
                if (albumreleaseData != null)
                {

                    // After the album entry runs, its album_id is reported to the server.
                    albumreleaseData.Execute();
                    AlbumOpenPush(albumreleaseData.album_id);
                }
            }

            {
                NormalEndData normalendData = t_scriptData as NormalEndData;
                if (normalendData != null)
                {
                    Debug.Log("ノーマルエンド起動");
                    normalendData.Execute();

                    UserRouteUpdate("ノーマルエンドと遭遇した時のルートアップデート送信");
                }

                // The epilogue flag is saved before the entry runs, and each of these three
                // entries sends a route update. None of them return early, so playback continues
                // with the next entry.
                EpilogueScenarioData epilogueData = t_scriptData as EpilogueScenarioData;
                if (epilogueData != null)
                {
                    m_pGameData.epilogue_flg = true;
                    GameDataManager.SaveData();
                    Debug.Log("エピローグ起動");
                    epilogueData.Execute();
                    epilogue_branch_name = epilogueData.EpiName;

                    UserRouteUpdate("エピローグと遭遇した時のルートアップデート送信");
                }

                ExScenarioFlgData ex = t_scriptData as ExScenarioFlgData;
                if (ex != null)
                {
                    Debug.Log("エクストラシナリオ起動！");
                    ex.Execute();
                    ex_scenario_name = ex.Exname;

                    UserRouteUpdate("エクストラを開放した時のルートアップデート送信");
                }
            }

            {
                NameEditData nameeditData = t_scriptData as NameEditData;
                if (nameeditData != null)
                {
                    // After the name edit runs, the text and name labels are cleared so the old
                    // line does not stay on screen.
                    nameeditData.Execute();
                    TextWindowLbl.text = string.Empty;
                    NameWindowLbl.text = string.Empty;
                }

                GoChapterData gochapterData = t_scriptData as GoChapterData;
                if (gochapterData != null)
                {
                    // 現在のチャプターを保存
                    int t_sTmpChapterIdx = m_pGameData.chapter_index;

                    // チャプターインデックスを書き換える
                    m_pGameData.chapter_index = int.Parse(gochapterData.chapter_index);

                    // チャプターデータが存在しなければ書き換えもとに戻す
                    string t_sFullpath = m_pGameData.GetChapterPath() + "scenario_" + m_pGameData.scenario_id + ".txt";
                    string t_talkDataText = string.Empty;
                    if (File.Exists(t_sFullpath) == true)
                    {
                        t_talkDataText = File.ReadAllText(t_sFullpath);

                        //新チャプター.
                        AdventureData adventureData = new AdventureData();
                        adventureData.script = t_talkDataText;

                        if (t_scriptData == null)
                        {
                            m_pGameData.chapter_index = t_sTmpChapterIdx;
                        }
                        else
                        {
                            //イベントデータを反映
                            m_pCurAdventureData = adventureData;
                            m_pCurAdventureData.ScriptConvert_NewFormat();

                            // With no label the new chapter starts at entry 0. Otherwise
                            // go_label's index is stored, and 0 is stored when the label is not
                            // found.
                            if (gochapterData.label_name == string.Empty)
                            {
                                m_pGameData.action_index = 0;
                            }
                            else
                            {
                                // go_label searches the new chapter from its top.
                                m_sCurAction = 0;
                                m_pGameData.action_index = go_label(gochapterData.label_name);
                            }

                            GameDataManager.SaveData();

                            // The increment at the end of this method has no lasting effect here,
                            // because INIT sets m_sCurAction from action_index again.
                            m_sCurAction = 0;
                            m_eSeq = Sequence.INIT;
                            m_bInit = false;
                        }
                    }
                    else
                    {
                        // With no file for the target chapter, the chapter index is restored and
                        // playback simply goes on in the current script.
                        m_pGameData.chapter_index = t_sTmpChapterIdx;
                    }
                }

                GoLabelData goLabelData = t_scriptData as GoLabelData;
                if (goLabelData != null)
                {
                    // go_label leaves m_sCurAction on the label entry, and the increment below
                    // then skips the label itself.
                    go_label(goLabelData.label_name);
                }

                // A route-end entry ends the route and goes Home.
                RouteEndData routeEndData = t_scriptData as RouteEndData;
                if (routeEndData != null)
                {
                    OnRouteEnd();
                    return true;
                }
            }

            m_sCurAction++;
            return true;
        }

        void BG_Load()
        {
            // A new ImageLoad is made for each call. The current file name, the target texture and
            // the default background are passed to it.
            ImageLoad t_Load = new ImageLoad();
            t_Load.BgTexLoad(m_BgFilePath, BackgourndTex,BackGroundTex);

        }

        void Chara_Load()
        {
            ImageLoad t_Load = new ImageLoad();
            t_Load.CharaTexLoad(m_CharaFilePath, CharacterImag_C);
        }

        //追加同期用
        void ReStartImageLoad()
        {
            // Reloads the background and character textures into the scene's two UITextures on the
            // first INIT.
            ImageLoad t_Load = new ImageLoad();
            t_Load.ReLoadImage(BackgourndTex, CharacterImag_C);
        }

        void OnRouteEnd()
        {
            // Finishing route "1" marks the prologue as read. The saved image and music names are
            // cleared so the next route starts without them.
            if(m_pGameData.route_id == "1")
            {
                m_pGameData.read_prologue = true;
            }
            m_pGameData.prev_bg_file_name = string.Empty;
            m_pGameData.prev_bgm_file_name = string.Empty;
            m_pGameData.prev_chara_file_name = string.Empty;
            GameDataManager.SaveData();
            m_pGameData.home_page_flg = true;
            m_pGameData.read_route = true;
            SceneManager.LoadScene("Home");
        }

        void OnNextStoryEffectEnd()
        {
            // Restores the header and command panel and resumes the previous BGM when one was
            // saved.
            CommandPnl.SetActive(true);
            HeaderContents.SetActive(true);

            m_bPlayNextStoryEffect = false;

            if(m_pGameData.prev_bgm_file_name != string.Empty)
            {
                SoundManager.Instance.PlayBgm(m_pGameData.prev_bgm_file_name);
            }

            // The review popup passes this method as its callback. Because the flag is cleared
            // first, the second run shows the hearts-gone popup instead.
            if (GameDataManager.ReviewPopupFlg == true)
            {
                PopupController.CallPopup(PopupController.ePopup.ReviewPopup, null,OnNextStoryEffectEnd);
                GameDataManager.ReviewPopupFlg = false;
            }

            else
            {
                PopupController.CallPopup(PopupController.ePopup.heartDisappearedPopup, null, null);
                
            }
        }

        void OnServerRequestCallback(ServerRequest.eApi apiType, JSONObject json)
        {
            if (json == null)
            {
                return;
            }
        }

        void loadBgTexture(string fileName, bool pingpong = true)
        {
            // Starts a background load: m_bBgChange with m_bBgLoadEnd false pauses Update until
            // OnLoadEndBackground runs. pingpong selects a cutoff of 1 or 0.1, and an empty name
            // finishes immediately.
            m_bBgChange = true;
            m_bBgLoadEnd = false;
            m_bBgChangeReverse = false;

            if (pingpong == true)
            {
                TransformScreenMt.SetFloat("_Cutoff", 1);
            }
            else
            {
                TransformScreenMt.SetFloat("_Cutoff", 0.1f);
            }

            if (fileName == string.Empty)
            {
                OnLoadEndBackground(0, null); return;
            }

            // A new loader GameObject is created per load, and its TextureLoadEnd event ends the
            // pause.
            GameObject obj = new GameObject("bg loader");
            ResourceLoader loader = obj.AddComponent<ResourceLoader>();
            loader.TextureLoadEnd += OnLoadEndBackground;
            loader.Load(ResourceLoader.eResourceType.texture, fileName);
        }

        void OnChoseLoveSelect(TurningPointPopup.eTurningPoint turningpoint, Select select)
        {
            // Jumps to the chosen label and raises IsTouch so DO plays the label entry on the next
            // frame.
            go_label(select.jump_label);

            TouchScreenCtrlCom.IsTouch = true;

        }

        void OnChoseFinalChapterLoveSelect(FinalChapterTurningPointPopup.eTurningPoint turningpoint,Select select)
        {
            go_label(select.jump_label);

            TouchScreenCtrlCom.IsTouch = true;
        }

        void OnLoadEndBackground(int seqId, Texture2D tex)
        {
            m_bBgLoadEnd = true;
        }

        void OnFinishTextAction()
        {
            if (m_bAutoMode == true)
            {
                // Arms the auto-mode delay only in auto mode. DO counts it down before the next
                // advance.
                m_fAutoModeNextTimer = AutoModeNextDelay;
            }
        }

        void OnTransEffectCenter()
        {
            // The guard and increment make this run once per EXIT, since the new phase value
            // matches no case in Update.
            if (m_eSeq == Sequence.EXIT)
            {
                m_eSeq++;
                if (m_pGameData.extra_scenario_on == true)
                {
                    // An extra scenario opened from the collection saves its completion and
                    // returns Home. One opened mid-story clears the saved character names and
                    // resumes the main story from action_index through INIT.
                    if (m_pGameData.extra_collection_start == true)
                    {
                        Debug.Log("コレクションから飛んだのEx読了");
                        m_pGameData.extra_scenario_on = false;
                        m_pGameData.ExScenarioBuySave();
                        m_pGameData.extra_collection_start = false;
                        GameDataManager.SaveData();
                        m_pGameData.home_page_flg = true;
                        SceneManager.LoadScene("Home");
                    }
                    else
                    {
                        Debug.Log("シナリオ中のEx読了");
                        m_pGameData.extra_scenario_on = false;
                        m_pGameData.ExScenarioBuySave();
                        //最後のキャラ情報を空にして新シナリオへ行く時に間違えない様に
                        m_pGameData.prev_chara_file_names = new string[3];
                        GameDataManager.SaveData();
                        m_sCurAction = m_pGameData.action_index;
                        // playTalk takes the main story's saved images again.
                        One = false;
                        m_eSeq = Sequence.INIT;
                        m_bInit = false;
                    }
                }
                else
                {
                    //ノーマルシナリオ読了時
                    Debug.Log("scenario end...");

                    // The route update goes out before the scenario id changes, so it reports the
                    // scenario just finished.
                    UserRouteUpdate("シナリオが終了した時のルートアップデート送信");

                    // The next scenario is current id + 1, for example "3" becomes scenario_4.txt.
                    // int.Parse throws on a non-numeric id.
                    int t_sScenarioId = int.Parse(m_pGameData.scenario_id);
                    t_sScenarioId++;

                    if (m_pGameData.route_id == "4")
                    {
                        if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER)
                        {
                            m_pGameData.route_id = "7";
                        }
                        else if (NoahSystemManager.CurrentServer == NoahSystemManager.eServer.RELEASE_SERVER)
                        {
                            m_pGameData.route_id = "8";
                        }
                    }

                    //とりあえずデータを取得してみる
                    string t_sFullpath = m_pGameData.GetChapterPath();

                    t_sFullpath = t_sFullpath + "scenario_" + t_sScenarioId + ".txt";
                    Debug.Log(t_sFullpath);

                    // If the next scenario file exists in this chapter, the position is reset to
                    // 0, saved, and INIT loads it.
                    if (File.Exists(t_sFullpath) == true)
                    {
                        Debug.Log("Next scenario");
                        m_pGameData.scenario_id = t_sScenarioId.ToString();
                        m_sCurAction = 0;
                        m_pGameData.action_index = 0;
                        GameDataManager.SaveData();
                        m_eSeq = Sequence.INIT;
                        m_bInit = false;
                    }
                    else
                    {
                        // Routes "7" and "8" are set back to "4" before the RouteList lookup.
                        if (m_pGameData.route_id == "7" || m_pGameData.route_id == "8")
                        {
                            m_pGameData.route_id = "4";
                        }
                        //.charpters読み込んでチャプター完結までの数知りたい
                        string chapterString = GameDataManager.RouteList[m_pGameData.route_id]["chapters"].str;
                        // The chapters value is a bracketed, comma-separated string. For example,
                        // "[1,2,3]" becomes "1,2,3" and three entries, so chapter 3 ends the
                        // released chapters (4 > 3) and chapter 2 moves on to 3. An empty string
                        // still splits into one entry.
                        chapterString = chapterString.Replace("[",string.Empty);
                        chapterString = chapterString.Replace("]", string.Empty);
                        string[] chapterList = chapterString.Split(',');

                        int t_sChapterIdx = m_pGameData.chapter_index;
                        t_sChapterIdx++;
                        
                        //isEnd.キーの数で処理を分岐させる。
                        Debug.Log("現在のルートの登録チャプター数 :" + chapterList.Length);
                        if (t_sChapterIdx > chapterList.Length)
                        {
                            Debug.Log("Chapter End -現在のチャプター :" + m_pGameData.chapter_index + "章");
                            // ChapterEndPush runs before chapter_index and scenario_id are reset,
                            // so it reports the finished chapter with is_finished 1.
                            ChapterEndPush("配信チャプターの最後のチャプター読了時のUserRouteUpdate");

                            CharacterImag_C.mainTexture = null;
                            BackgourndTex.mainTexture = BackGroundTex;

                            string message;
                            // Finishing route "1" sets chapter 1, scenario 1, marks the prologue
                            // read, switches to route "2" and goes Home.
                            if (m_pGameData.route_id == "1") //プロローグ終了時
                            {
                                m_pGameData.chapter_index = 1;
                                m_pGameData.action_index = 0;
                                m_pGameData.prev_bg_file_name = string.Empty;
                                m_pGameData.prev_chara_file_name = string.Empty;
                                m_pGameData.scenario_id = "1";
                                m_sCurAction = 0;
                                GameDataManager.SaveData();
                                //スキップ用
                                m_pGameData.read_prologue = true;
                                m_pGameData.route_id = "2";
                                SceneManager.LoadScene("Home");
                            }
                            else if (m_FinalChapter != m_pGameData.chapter_index)
                            {
                                m_pGameData.action_index = 0;
                                m_pGameData.prev_bg_file_name = string.Empty;
                                m_pGameData.prev_chara_file_name = string.Empty;
                                m_pGameData.scenario_id = "1";
                                m_sCurAction = 0;
                                GameDataManager.SaveData();

                                m_pGameData.next_chapter_flg = true;


                                message = GameDataManager.start_up_json["app"]["lang"][m_pGameData.select_lang]["label_nextchapter_descri"].str;
                                message = Regex.Unescape(message);
                                Hashtable param = new Hashtable();
                                param.Add("message_text", message);
                                PopupController.CallPopup(PopupController.ePopup.MessagePopup, param, null);
                            }

                            else
                            {
                                // The route's final chapter is done: progress is reset and saved,
                                // and the reader goes Home.
                                m_pGameData.action_index = 0;
                                m_pGameData.prev_bg_file_name = string.Empty;
                                m_pGameData.prev_chara_file_name = string.Empty;
                                m_pGameData.scenario_id = "1";
                                m_sCurAction = 0;
                                GameDataManager.SaveData();

                                SceneManager.LoadScene("Home");
                            }
                        }
                        else
                        {
                            Debug.Log("NextChapter");
                            ChapterEndPush("次のチャプターへ移動する時のUserRouteUpdate");
                            // Moves to the next chapter with special_branch reset to 0. The
                            // position is saved first, so the following route update reports the
                            // new chapter's start.
                            m_pGameData.chapter_index = t_sChapterIdx;
                            m_pGameData.action_index = 0;
                            m_pGameData.special_branch = 0;
                            m_pGameData.scenario_id = "1";
                            GameDataManager.SaveData();
                            UserRouteUpdate("Next Scenario Start");
                            m_sCurAction = 0;
                            m_eSeq = Sequence.INIT;
                            m_bInit = false;
                        }
                    }
                }
            }
        }

        void OnTransEffectEnd()
        {
            // Moves INIT to DO only when the phase is still INIT, so extra calls do nothing.
            if (m_eSeq == Sequence.INIT)
            {
                m_eSeq++;

                if (m_bIsDebug == true)
                {
                    Debug.Log("DO");
                }
            }
        }
        void ScenarioFin()
        {
            // Sends a user_update request with an empty form through a new ServerRequest object.
            GameObject obj = new GameObject("UserUpdate");
            ServerRequest comp = obj.AddComponent<ServerRequest>();

            WWWForm t_data = new WWWForm();

            comp.SetParam(ServerRequest.eApi.user_update, t_data, true, true, false, false, 0);
        }

        public void OnCLickTextGo(UILabel tex)
        {
            // Toggles debug skip and writes the new state into the given label.
            if (DEBUG_SKIP == false)
            {
                DEBUG_SKIP = true;
                tex.text = "スーパー文字送り\nON";
            }
            else
            {
                DEBUG_SKIP = false;
                tex.text = "スーパー文字送り\nOFF";
            }
        }

        /// <summary>
        /// 選択肢をクリックした時.
        /// </summary>
        /// <param name="obj"></param>
        public void OnClickSelectBtn(GameObject obj)
        {
            string t_sName = obj.name;

            if (t_sName.IndexOf("SelectBtn") == -1) { return; }

            // The button name must be "SelectBtn" followed by a number. Remove(0, 9) strips the
            // nine characters of "SelectBtn", so "SelectBtn2" gives "2", which becomes choice
            // index 1.
            string t_sNum = t_sName.Remove(0, 9);
            int t_sIdx = Int32.Parse(t_sNum);

            // playTalk already moved past the choice entry, so it is read one position back.
            SelectData selectData = m_pCurAdventureData.ScriptDatas[m_sCurAction - 1] as SelectData;
            string choiceId = selectData.SelectName;
            string jumpLabel = selectData.GetLabel(t_sIdx - 1);

            // go_label only searches forward from m_sCurAction, so the target label must come
            // after the choice. The increment below then skips the label entry itself, after
            // unfinished text is first completed through Enter.
            go_label(jumpLabel);


            TouchScreenCtrlCom.IsTouch = true;

            if (choiceId == null)
            {
                choiceId = "select_null";
            }

            if (TextControllerCom.IsCompleteDisplayText)
            {
                m_sCurAction++;
            }
            else
            {
                TextControllerCom.Enter();
                m_sCurAction++;
            }

            SelectWindowCtrlCom.gameObject.SetActive(false);
            m_bIsSelectWindow = false;
            //選択肢情報を送信.

            JSONObject chapter_list = GameDataManager.start_up_json["route"]["routes"];

            GameObject t_requestObj = new GameObject("UserSelectRequest");
            ServerRequest request = t_requestObj.AddComponent<ServerRequest>();
            WWWForm t_data = new WWWForm();
            t_data.AddField("choice_id", choiceId);
            t_data.AddField("choice_answer_id", t_sNum);
            t_data.AddField("scenario_id", m_pGameData.scenario_id);
            t_data.AddField("additional_enjoyment", m_pGameData.special_branch);
            // This rewrites route_id in the shared GameData itself, not just in the form, so later
            // requests also see "4".
            if (m_pGameData.route_id == "7" || m_pGameData.route_id == "8")
            {
                m_pGameData.route_id = "4";
            }
            t_data.AddField("route_id", m_pGameData.route_id);
            t_data.AddField("chapter_id", m_pGameData.chapter_index);
            t_data.AddField("uid", m_pGameData.user_id);
            t_data.AddField("language", m_pGameData.select_lang);
            t_data.AddField("os", SystemInfo.operatingSystem);
            t_data.AddField("app_id", GameDataManager.GameDatas.app_number);

            request.SetParam(ServerRequest.eApi.chapter_select, t_data, true, true, false, false, 0);

            // The choice's good-feeling value is added after the chapter_select form is built.
            // That form therefore carries the old total, while the route update sent next carries
            // the new one.
            m_pGameData.special_branch += selectData.GetGoodFeeling(t_sIdx - 1);

            UserRouteUpdate("選択肢を押下した時のルートアップデート送信");
        }

        void UserRouteUpdate(string Log)
        {
            // t_sGameData and m_pGameData are the same object, so the route remap below changes
            // the route_id written into the form right after it.
            GameData t_sGameData = GameDataManager.GameDatas;

            GameObject obj = new GameObject("user_route_update");
            ServerRequest comp = obj.AddComponent<ServerRequest>();

            WWWForm t_data = new WWWForm();

            //通常シナリオの分岐中だったら
            if (t_sGameData.extra_scenario_on == false)
            {
                t_data.AddField("app_id", GameDataManager.GameDatas.app_number);
                if (m_pGameData.route_id == "7" || m_pGameData.route_id == "8")
                {
                    m_pGameData.route_id = "4";
                }
                t_data.AddField("route_id", t_sGameData.route_id);
                t_data.AddField("chapter_id", t_sGameData.chapter_index);
                t_data.AddField("scenario_id", t_sGameData.scenario_id);
                t_data.AddField("line", t_sGameData.scenario_progress_cnt.ToString());
                // The receipt field is added only when a purchase receipt is stored.
                if (t_sGameData.purchase_receipt != null)
                {
                    t_data.AddField("purchase_receipt", t_sGameData.purchase_receipt);
                }
                t_data.AddField("heart", t_sGameData.tap_stamina);
                t_data.AddField("extra_heart", t_sGameData.extra_tap_stamina);
                t_data.AddField("enjoyment", t_sGameData.special_branch);
                t_data.AddField("is_finished", 0);
                t_data.AddField("uid", GameDataManager.GameDatas.user_id);
                t_data.AddField("language", t_sGameData.select_lang);
                t_data.AddField("os", SystemInfo.operatingSystem);
                t_data.AddField("version", Application.version);

            }
            else
            {
                t_data.AddField("app_id", GameDataManager.GameDatas.app_number);
                if (m_pGameData.route_id == "7" || m_pGameData.route_id == "8")
                {
                    m_pGameData.route_id = "4";
                }
                t_data.AddField("route_id", t_sGameData.route_id);
                t_data.AddField("chapter_id", t_sGameData.chapter_index);

                t_data.AddField("scenario_id", t_sGameData.save_scenario_id);
                t_data.AddField("line", t_sGameData.save_action_index.ToString());

                t_data.AddField("extra_scenario_id", t_sGameData.scenario_id);
                t_data.AddField("extra_line", t_sGameData.action_index);

                if (t_sGameData.purchase_receipt != null)
                {
                    t_data.AddField("purchase_receipt", t_sGameData.purchase_receipt);
                }
                t_data.AddField("heart", t_sGameData.tap_stamina);
                t_data.AddField("extra_heart", t_sGameData.extra_tap_stamina);
                t_data.AddField("enjoyment", t_sGameData.special_branch);
                t_data.AddField("uid", GameDataManager.GameDatas.user_id);
                t_data.AddField("language", t_sGameData.select_lang);
                t_data.AddField("os", SystemInfo.operatingSystem);
                t_data.AddField("version", Application.version);

            }

            comp.SetParam(ServerRequest.eApi.route_update, t_data, true, true, false, false, 0);

        }

        void AlbumOpenPush(string Path)
        {
            // Reports an unlocked album to album_open with the current route (routes "7" and "8"
            // sent as "4"), chapter, user and device details.
            GameObject obj = new GameObject("AlbumOpenUpdate");
            ServerRequest comp = obj.AddComponent<ServerRequest>();
            WWWForm t_data = new WWWForm();

            GameData t_sGameData = GameDataManager.GameDatas;
            if (t_sGameData.route_id == "7" || t_sGameData.route_id == "8")
            {
                t_sGameData.route_id = "4";
            }
            t_data.AddField("route_id", t_sGameData.route_id);
            t_data.AddField("chapter_id", t_sGameData.chapter_index);
            t_data.AddField("album_id", Path);
            t_data.AddField("uid", t_sGameData.user_id);
            t_data.AddField("app_id", GameDataManager.GameDatas.app_number);
            t_data.AddField("language", t_sGameData.select_lang);
            t_data.AddField("os", SystemInfo.operatingSystem);
            t_data.AddField("version", Application.version);

            comp.SetParam(ServerRequest.eApi.album_open, t_data, true, true, false, false, 0);
        }

        /// <summary>
        /// Same fields as the main-scenario route update but without a receipt, and with
        /// is_finished set to 1 to mark the chapter as complete.
        /// </summary>
        void ChapterEndPush(string LogTitle)
        {
            GameData t_sGameData = GameDataManager.GameDatas;

            GameObject obj = new GameObject("user_route_update");
            ServerRequest comp = obj.AddComponent<ServerRequest>();

            WWWForm t_data = new WWWForm();

            t_data.AddField("app_id", GameDataManager.GameDatas.app_number);
            if (t_sGameData.route_id == "7" || t_sGameData.route_id == "8")
            {
                t_sGameData.route_id = "4";
            }
            t_data.AddField("route_id", t_sGameData.route_id);
            t_data.AddField("chapter_id", t_sGameData.chapter_index);
            t_data.AddField("scenario_id", t_sGameData.scenario_id);
            t_data.AddField("line", t_sGameData.scenario_progress_cnt.ToString());
            t_data.AddField("heart", t_sGameData.tap_stamina);
            t_data.AddField("extra_heart", t_sGameData.extra_tap_stamina);
            t_data.AddField("enjoyment", t_sGameData.special_branch);
            t_data.AddField("is_finished", 1);
            t_data.AddField("uid", GameDataManager.GameDatas.user_id);
            t_data.AddField("language", t_sGameData.select_lang);
            t_data.AddField("os", SystemInfo.operatingSystem);
            t_data.AddField("version", Application.version);

            comp.SetParam(ServerRequest.eApi.route_update, t_data, true, true, false, false, 0);
        }

        /// <summary>
        /// Searches forward from m_sCurAction for a LabelData with the given name, raising IsTouch
        /// at each step. For example, from index 5 with the label at 8, m_sCurAction goes 6, 7, 8,
        /// 9, then back to 8, and 8 is returned. When nothing matches, m_sCurAction ends at the
        /// entry count and 0 is returned.
        /// </summary>
        int go_label(string label)
        {
            LabelData t_labelData = null;
            for (int i = m_sCurAction; i < m_pCurAdventureData.ScriptDatas.Count; i++)
            {
                m_sCurAction++;
                TouchScreenCtrlCom.IsTouch = true;

                t_labelData = m_pCurAdventureData.ScriptDatas[i] as LabelData;
                if (t_labelData != null && t_labelData.label_name == label)
                {
                    m_sCurAction--;
                    return m_sCurAction;
                }
            }

            return 0;
        }
    }
}
