/*
 * Keeps the UIRoot's virtual resolution in step with the game's portrait flag and the screen's
 * shape. Each Update, once game data exists, it picks a portrait or landscape design size (on
 * first run or when the flag flips) and matches the panel clip region to it. It then forces
 * constrained scaling and a manual height.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIRootScale : MonoBehaviour
{
    private static UIRootScale s_pInstance = null;
    private UIRoot uiRoot_ = null;
    private UIPanel uiPanel_ = null;

    public int manualWidth = 750;
    public int manualHeight = 1334;

    public float ratio
    {
        get
        {
            if (!uiRoot_)
            {
                return 1.0f;
            }

            // Screen pixels per virtual unit vertically, or 1 when no UIRoot is attached.
            return (float)Screen.height / (float)uiRoot_.manualHeight;
        }
    }

    private bool prevScreenState = false;
    private bool init = true;

    private void Awake()
    {
    	s_pInstance = this;
        uiRoot_ = GetComponent<UIRoot>();
        uiPanel_ = GetComponent<UIPanel>();
        init = true;
    }

    void Update()
    {
        if ( GameDataManager.GameDatas == null )
        {
            return;
        }


        if ( init == true || GameDataManager.GameDatas.screen_portrait != prevScreenState )
        {
            init = false;
            prevScreenState = GameDataManager.GameDatas.screen_portrait;

            if ( true == prevScreenState )
            {
                manualWidth  = 750;
                manualHeight = 1334;

                uiPanel_.baseClipRegion = new Vector4( 0, 0, 750, 1334 );
            }
            else
            {
                manualWidth = 2374;
                manualHeight = 1334;

                uiPanel_.baseClipRegion = new Vector4( 0, 0, 2374, 1334 );
            }
        }


        if (!uiRoot_ || manualWidth <= 0 || manualHeight <= 0)
        {
            return;
        }
        int height = manualHeight;

        // Above 1 means the screen is taller than the design. For example, 750x1334 on 1080x2340
        // gives about 1.218, so height becomes 1624 (truncated) and the full 750 width stays
        // visible.
        float aspect = ((float)Screen.height * (float)manualWidth) / ((float)Screen.width * (float)manualHeight);
        if (aspect > 1.0f)
        {
            height = (int)(height * aspect);
        }

        if (uiRoot_.scalingStyle != UIRoot.Scaling.ConstrainedOnMobiles)
        {
            uiRoot_.scalingStyle = UIRoot.Scaling.ConstrainedOnMobiles;
        }
        if (uiRoot_.manualHeight != height)
        {
            uiRoot_.manualHeight = height;
        }
        // Minimum and maximum are opened up so the manual height is never clamped.
        if (uiRoot_.minimumHeight > 1)
        {
            uiRoot_.minimumHeight = 1;
        }
        if (uiRoot_.maximumHeight < (int.MaxValue))
        {
            uiRoot_.maximumHeight = int.MaxValue;
        }
	}

    public static void InitializeScreen()
    {
        // Needs Awake to have run first, otherwise s_pInstance is still null.
        s_pInstance.init = true;
    }

}
