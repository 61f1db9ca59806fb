/*
 * Provides a debug panel for editing saved game progress. Start shows the current GameData values
 * in labels. Each InputField_ handler stores the typed text in its own slot, shows it in the label
 * and clears the field. Saving parses the filled slots into GameData, calls
 * GameDataManager.SaveData and posts a route update to the server, with a loading popup shown. The
 * callback then closes the debug menu and reloads a scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DebugSettingCtr : MonoBehaviour
{
    public GameObject MenuCtr;
    public GameObject LoadPopup;

    public InputField Heart_Input;
    public InputField BonusHeart_Input;
    public InputField RouteID_Input;
    public InputField ChapterID_Input;
    public InputField ScenarioID_Input;
    public InputField TextLine_Input;
    public InputField GoodFeeling_Input;

    public Text Heart_Input_Text;
    public Text BonusHeart_Input_Text;
    public Text RouteID_Input_Text;
    public Text ChapterID_Input_Text;
    public Text ScenarioID_Input_Text;
    public Text TextLine_Input_Text;
    public Text GoodFeeling_Input_Text;

    private GameData m_GameData;

    /// <summary>
    /// Slots 0 to 6 hold heart, bonus heart, route, chapter, scenario, text line and good-feeling
    /// input. A slot stays null until its handler runs, and save skips null slots, so untouched
    /// fields keep their values.
    /// </summary>
    private string[]    text_str =new string[ 7 ];

    void Start()
    {   
        m_GameData = GameDataManager.GameDatas;
        Heart_Input_Text.text       = m_GameData.tap_stamina.ToString();
        BonusHeart_Input_Text.text  = m_GameData.extra_tap_stamina.ToString();
        RouteID_Input_Text.text     = m_GameData.route_id;
        ChapterID_Input_Text.text   = m_GameData.chapter_index.ToString();
        ScenarioID_Input_Text.text  = m_GameData.scenario_id;
        TextLine_Input_Text.text    = m_GameData.action_index.ToString();
        GoodFeeling_Input_Text.text = m_GameData.special_branch.ToString();
    }

    public void InputField_Heart()
    {
        text_str[ 0 ] = Heart_Input.text;
        Heart_Input_Text.text = text_str[ 0 ];
        // The label keeps the value after the field is cleared, so the entered text stays visible
        // until saved.
        Heart_Input.text = string.Empty;
    }

    public void InputField_BonusHeart()
    {
        text_str[ 1 ] = BonusHeart_Input.text;
        BonusHeart_Input_Text.text = text_str[ 1 ];
        BonusHeart_Input.text = string.Empty;
    }

    public void InputField_RouteID()
    {
        text_str[ 2 ] = RouteID_Input.text;
        RouteID_Input_Text.text = text_str[ 2 ];
        RouteID_Input.text = string.Empty;
    }

    public void InputField_ChapterID()
    {
        text_str[ 3 ] = ChapterID_Input.text;
        ChapterID_Input_Text.text = text_str[ 3 ];
        ChapterID_Input.text = string.Empty;
    }

    public void InputField_ScenarioID()
    {
        text_str[ 4 ] = ScenarioID_Input.text;
        ScenarioID_Input_Text.text = text_str[ 4 ];
        ScenarioID_Input.text = string.Empty;
    }

    public void InputField_TextLine()
    {
        text_str[ 5 ] = TextLine_Input.text;
        TextLine_Input_Text.text = text_str[ 5 ];
        TextLine_Input.text = string.Empty;
    }

    public void InputField_GoodFeeling()
    {
        text_str[ 6 ] = GoodFeeling_Input.text;
        GoodFeeling_Input_Text.text = text_str[ 6 ];
        GoodFeeling_Input.text = string.Empty;
    }

    public void OnClickSaveBtn()
    {
        // Each slot is handled in its own branch and continue skips the rest of the checks for
        // that index.
        for( int i = 0; i < text_str.Length; i++ )
        {
            Debug.Log( text_str[i] );

            if( text_str[ i ] != null ) 
            {
                if( i == 0 ) 
                {
                    // int.Parse throws FormatException on empty or non-numeric text, which ends
                    // the method before SaveData and the server update run.
                    m_GameData.tap_stamina      = int.Parse( text_str[ 0 ] );
                    continue;
                }
                if( i == 1 ) 
                {
                    m_GameData.extra_tap_stamina    = int.Parse( text_str[ 1 ] );
                    continue;
                }
                if( i == 2 ) 
                {
                    m_GameData.route_id         = text_str[ 2 ];
                    continue;
                }
                if( i == 3 ) 
                {
                    m_GameData.chapter_index    = int.Parse( text_str[ 3 ] );
                    continue;
                }
                if( i == 4 ) 
                {
                    m_GameData.scenario_id      = text_str[ 4 ];
                    continue;
                }
                if( i == 5 ) 
                {
                    m_GameData.action_index     = int.Parse( text_str[ 5 ] );
                    continue;
                }
                if( i == 6 ) 
                {
                    m_GameData.special_branch   = int.Parse( text_str[ 6 ] );
                    continue;
                }
            }
        }

        // Runs after every edited field has been written, so the saved data and the form below
        // carry the same values.
        GameDataManager.SaveData();

        UserRouteUpdate();
    }

    public void OnClickDeleteBtn()
    {
        // Deletes every PlayerPrefs key the application has stored, not only values from this
        // panel.
        PlayerPrefs.DeleteAll();
    }

    void UserRouteUpdate()
    {
        // Stays visible until ServerRequestCallback hides it.
        LoadPopup.SetActive( true );

        // A new object is created per request to host ServerRequest; the callback is attached
        // before SetParam starts the call.
        GameObject    obj         = new GameObject( "user_route_update" );
        ServerRequest server_req  = obj.AddComponent<ServerRequest>();
                       server_req.ApiCallback    += ServerRequestCallback;

        WWWForm form = new WWWForm();
                form.AddField( "app_id"         , GameDataManager.GameDatas.app_number );
                form.AddField( "route_id"       , m_GameData.route_id );
                form.AddField( "chapter_id"     , m_GameData.chapter_index );
                form.AddField( "scenario_id"    , m_GameData.scenario_id );
                // Unlike the other numeric fields, the line is sent as a string, and is_finished
                // is always sent as 0.
                form.AddField( "line"           , m_GameData.action_index.ToString() );
                form.AddField( "heart"          , m_GameData.tap_stamina );
                form.AddField( "extra_heart"    , m_GameData.extra_tap_stamina );
                form.AddField( "enjoyment"      , m_GameData.special_branch );
                form.AddField( "is_finished"    , 0 );
                form.AddField( "uid"            , GameDataManager.GameDatas.user_id );
                form.AddField( "language"       , m_GameData.select_lang );
                form.AddField( "os"             , SystemInfo.operatingSystem );
                form.AddField( "version"        , Application.version );

        server_req.SetParam( ServerRequest.eApi.route_update, form, true, true, false, false, 0 );
    }
    
    void ServerRequestCallback( ServerRequest.eApi apiType, JSONObject json )
    {
        // Hidden whatever the result; a null json leaves the menu open and the current scene
        // loaded.
        LoadPopup.SetActive( false );

        if( json != null ) 
        {
            // Assumes the menu object carries DebugMenuCtr; this toggles the menu through its
            // MainBtnFlg.
            MenuCtr.GetComponent<DebugMenuCtr>().OnClickMainBtn();

            Scene scene = SceneManager.GetActiveScene();

            // A save made in Home reloads Home; a save made in any other scene loads Adventure.
            if( scene.name == "Home" ) 
            {
                SceneManager.LoadScene( "Home" );
            }
            else 
            {
                SceneManager.LoadScene( "Adventure" );
            }
        }
    }
}
