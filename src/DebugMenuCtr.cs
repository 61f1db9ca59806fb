/*
 * Runs a floating debug menu that exists only on the development server and keeps one instance
 * across scene loads. The main button toggles it. Opening calls up the debug popup and fans the
 * child buttons out from the centre with UrMotion circular motion. Closing hides the buttons and
 * the setting popup and destroys the popup clone. The other buttons load the Home scene, show ads
 * through managers found by name, or switch one child panel under PopupTrans on while switching
 * the others off.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UrMotion;

public class DebugMenuCtr : MonoBehaviour {
    /// <summary>
    /// Static, so every instance shares it: the first instance to wake is kept across loads and any
    /// later one is destroyed.
    /// </summary>
    private static bool Created = false;
    public Transform BtnsTrans;
	public Transform PopupTrans;
    public GameObject SettingPopup;
	public GameObject TrelloPopup;
	public float angle_float;
    public float radius_Offset;

    /// <summary>
    /// Filled in Awake from the children of BtnsTrans in hierarchy order; each button's index sets
    /// its angle in the fan.
    /// </summary>
    private GameObject[] Btns;
    /// <summary>
    /// True while the menu is open; OnClickMainBtn reads it to choose between opening and closing.
    /// </summary>
    private bool MainBtnFlg;
	
	void Awake()
	{
        if (NoahSystemManager.CurrentServer != NoahSystemManager.eServer.DEV_SERVER)
        {
            gameObject.SetActive( false );
            Destroy( gameObject );
        }

        if( !Created )
        {
            Created = true;
            GameObject.DontDestroyOnLoad( gameObject );
        }
        else
        {
            Destroy( gameObject );
        }

        // Array size matches the child count, so each child gets exactly one slot.
        Btns = new GameObject[ BtnsTrans.childCount ];

        int Cnt = 0;

        foreach( Transform child in BtnsTrans )
        {
            Btns[ Cnt ] = child.gameObject;
            Cnt++;
        }
    }

    void Start()
    {
        SettingPopup.SetActive( false );
        // Buttons start hidden and appear only when the main button opens the menu.
        BtnsSetActiveCtr( false );
    }

    void BtnsSetActiveCtr( bool active )
    {
        for( int i = 0; i < Btns.Length; i++ )
        {
            Btns[ i ].SetActive( active );
        }
    }

    /// <summary>
    /// DebugSettingCtr also calls this after a successful save; with the menu open that takes the
    /// close branch.
    /// </summary>
    public void OnClickMainBtn()
    {
        if( !MainBtnFlg )
        {
            PopupController.CallPopup( PopupController.ePopup.DebugPopup, new System.Collections.Hashtable() );
            BtnsSetActiveCtr( true );

            for( int i = 0; i < Btns.Length; i++ )
            {
                // Each button restarts from the centre at full scale, so repeated opening replays
                // the same fan animation.
                Btns[ i ].transform.localPosition   = new Vector3( 0 , 0 );
                Btns[ i ].transform.localScale      = Vector3.one;

                // Button i starts at i steps of angle_float; with angle_float 30 the third button
                // (i = 2) starts at 60.
                var Angle   = angle_float * i;

                // Radius and angular speed are UrMotion sequences built from start values and
                // constant ratios; radius_Offset shifts the radius sequence.
                IEnumerator<float> Radius   = FilterSyntax.Offset<float, float>( Velocity.AccelByRatio( 218f, Source.Constant( 0.92f ) ), radius_Offset );
                IEnumerator<float> Speed    = Velocity.AccelByRatio( 0.75f, Source.Constant( 0.94f ) );

                VelocitySyntax.Angle<float>( 
                                            MovementSyntax.Circular<IEnumerator<float>, IEnumerator<float>>( MotionPSyntax.MotionP( Btns[ i ] ), Radius, Speed ),
                                            Angle
                                           );
            }

            MainBtnFlg  = true;
        }
        else
        {
            SettingPopup.SetActive( false );
            // Found by full hierarchy path, so renaming or moving the popup's parents would leave
            // the popup in place.
            Destroy( GameObject.Find( "UI Root/PopupBase/DebugPopup(Clone)" ) );
            BtnsSetActiveCtr( false );
            MainBtnFlg  = false;
        }
    }

    public void OnClickPowerBtn()
    {
        SceneManager.LoadScene( "Home" );
    }
	
	public void OnClickFaceBookAdsBtn() 
	{
        // GameObject.Find returns null when no object has this name, so the scene must contain one
        // with this component.
        FaceBookAdsCtr    FbCtr = GameObject.Find( "FacebookAdsManager" ).GetComponent<FaceBookAdsCtr>();
        FbCtr.ShowFacebookAds();
    }

    public void OnClickUnityAdsBtn()
    {
        UnityAdsCtr UaCtr = GameObject.Find( "UnityAdsManager" ).GetComponent<UnityAdsCtr>();
        UaCtr.ShowUnityAds();
    }

    /// <summary>
    /// Toggles the given panel. On opening, every other PopupTrans child is switched off, matched
    /// by name, so only one named panel shows at a time.
    /// </summary>
    public void OnClickSettingBtn( GameObject Set )
    {
        if( Set.activeSelf )
        {
            Set.SetActive( false );
        }
        else
        {
            Set.SetActive( true );

            foreach( Transform child in PopupTrans )
            {
                if( Set.name != child.name )
                {
                    child.gameObject.SetActive( false );
                }
            }
        }
    }

    /// <summary>
    /// Same toggle as OnClickSettingBtn, for the panel passed in.
    /// </summary>
    public void OnClickTrelloBtn( GameObject Trello )
    {
        if( Trello.activeSelf )
        {
            Trello.SetActive( false );
        }
        else
        {
            Trello.SetActive( true );

            foreach( Transform child in PopupTrans )
            {
                if( Trello.name != child.name )
                {
                    child.gameObject.SetActive( false );
                }
            }
        }
    }

    /// <summary>
    /// Same toggle as OnClickSettingBtn, for the panel passed in.
    /// </summary>
    public void OnClickSlackBtn( GameObject slack )
    {
        if( slack.activeSelf )
        {
            slack.SetActive( false );
        }
        else
        {
            slack.SetActive( true );

            foreach( Transform child in PopupTrans )
            {
                if( slack.name != child.name )
                {
                    child.gameObject.SetActive( false );
                }
            }
        }
    }
    /// <summary>
    /// Same toggle as OnClickSettingBtn, for the panel passed in.
    /// </summary>
    public void OnClickPurchaseBtn( GameObject buy )
    {
        if( buy.activeSelf )
        {
            buy.SetActive( false );
        }
        else
        {
            buy.SetActive( true );

            foreach( Transform child in PopupTrans )
            {
                if( buy.name != child.name )
                {
                    child.gameObject.SetActive( false );
                }
            }
        }
    }
    
	
}
