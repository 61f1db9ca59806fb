/*
 * Switches each object in DebugObj on when the current server is the development server and off
 * otherwise, skipping null entries. A static flag keeps the first instance across scene loads and
 * destroys later duplicates, unless DontDestoryFlg is set. With DontDestoryFlg set, an instance is
 * neither kept across loads nor destroyed.
 */
using UnityEngine;

public class DebugSystemCtr : MonoBehaviour 
{
    public GameObject[] DebugObj;
	public bool DontDestoryFlg;
    
		private static bool Created = false;
	
    void Awake()
    {
        if( NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER ) 
        {
            // i holds the array length and j walks the indices.
            for( int i = DebugObj.Length, j = 0; j < i; j++ ) 
            {
                if( DebugObj[ j ] != null )
                {
                    DebugObj[ j ].SetActive( true );
                }
            }
        }
        else 
        {
            for( int i = DebugObj.Length, j = 0; j < i; j++ ) 
            {
                if( DebugObj[ j ] != null ) 
                {
                    DebugObj[ j ].SetActive( false );
                }
            }
        }

        if( !Created ) 
        {
            Created = true;

            if( !DontDestoryFlg ) 
            {
                DontDestroyOnLoad( gameObject );
            }
        }
        else 
        {
            if( !DontDestoryFlg ) 
            {
                Destroy( gameObject );
            }
        }

    }
}
