/*
 * Loads textures, audio clips and raw bytes, either from a copy cached under the local root or by
 * downloading from the server root and saving the result. Each request starts the load coroutine,
 * which reports through TextureLoadEnd, AudioLoadEnd or BytesLoadEnd with an index, passing null
 * on failure. A static counter numbers requests across all loaders. Single loads return that
 * number, while group downloads return each file's position in the list. SetResourcePath must run
 * first, because both roots are static and start empty.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;

public class ResourceLoader : MonoBehaviour
{
	bool IS_DEBUG = false;

	public System.Action< int, Texture2D > TextureLoadEnd;
	public System.Action< int, AudioClip > AudioLoadEnd;
	public System.Action< int, byte[] > BytesLoadEnd;

	/// <summary>
	/// Shared counter, incremented by every Load and DownLoad call; SequenceIndex exposes its
	/// latest value.
	/// </summary>
	private static int s_sSeqId;

	/// <summary>
	/// This loader's own number, copied from the counter when its request started.
	/// </summary>
	private int m_sSeqId;
	private eResourceType m_eResourceType;

	private static string s_pLocalRootPath = string.Empty;
	private static string s_pServerRootPath = string.Empty;
	private static string s_pServerPath = string.Empty;
	/// <summary>
	/// Set by the list DownLoad. It keeps the GameObject alive after each file, since several load
	/// coroutines run on it.
	/// </summary>
	private bool m_bGroupDownload;
	private bool m_bIsLoad;

	// ブートポップアップ制御コンポ
	private BootPopup m_pBootPopup;

	//ローカルにあるファイルからバイトだけを取得する
	private byte[] LoadBytes(string path)
	{
		// FileMode.Open throws if the file is missing. The whole file is read at once, so its
		// length must fit in an int.
		var fs = new FileStream(path, FileMode.Open);
		var br = new BinaryReader(fs);
		var bytes = br.ReadBytes((int)br.BaseStream.Length);
		br.Close();
		return bytes;
	}

	// リソースのパスを登録
	public static void SetResourcePath( string localRootPath, string serverRootPath )
	{
		s_pLocalRootPath = localRootPath;
		s_pServerRootPath = serverRootPath;
	}

	public void DownLoad ( eResourceType type, string filePath )
	{
		s_sSeqId++;
		m_sSeqId = s_sSeqId;
		m_eResourceType = type;
		StartCoroutine( load( filePath, s_sSeqId ) );
	}
	public void DownLoad( eResourceType type, List< string > filePathList, bool returnData = true, float delay = 0.0f )
	{
		// All files in the list share one resource type; callbacks receive list positions 0, 1, 2
		// and so on instead of a sequence number.
		m_bGroupDownload = true;
		m_eResourceType = type;
		s_sSeqId ++;
		m_sSeqId = s_sSeqId;

		StartCoroutine( group_download( filePathList, returnData, delay ) );
	}

	IEnumerator group_download ( List< string > filePathList, bool returnData, float delay = 0.0f )
	{
		int sCnt = filePathList.Count;
		for ( int sIndex = 0; sIndex < sCnt; sIndex ++ )
		{
			Debug.Log( "process = " + sIndex + " path = " + filePathList[ sIndex ] );
			StartCoroutine( load( filePathList[ sIndex ], sIndex, returnData, delay ) );
			// Starts one load per frame without waiting for it, so the loads overlap and may
			// finish in any order.
			yield return null;
		}
	}

	public void Load( eResourceType type, string filePath )
	{
		s_sSeqId++;
		m_sSeqId = s_sSeqId;
		m_eResourceType = type;
		// Texture with "bg.png" becomes "resource/texture/bg.png". Its first segment, "resource",
		// matches no cache case in load, so these requests always download.
		string path = string.Format( "{0}/{1}/{2}", "resource", type, filePath );	// アセットバンドル未使用対策
		StartCoroutine( load( path, s_sSeqId ) );
	}

	public int SeqIndex
	{
		get { return m_sSeqId; }
	}
	public static int SequenceIndex
	{
		get { return s_sSeqId; }
	}

    // filePath はwebサーバーからでもローカルからでもロードできる
    IEnumerator load ( string filePath, int seqIndex, bool returnData = true, float delay = 0.0f )
		{
			m_pBootPopup = GameManager.Instance.BootPopupCom;
			m_bIsLoad = true;

			yield return new WaitForSeconds( delay );

		// サーバー設定
		if( NoahSystemManager.CurrentServer == NoahSystemManager.eServer.DEV_SERVER )
		{
			s_pServerPath = "http://test-cdn.app.example/"; //検証サーバーurl
			Debug.Log( "server url = " + s_pServerPath );
		}
		else if( NoahSystemManager.CurrentServer == NoahSystemManager.eServer.RELEASE_SERVER )
		{
			s_pServerPath = "http://cdn.app.example/"; //リリースサーバーurl
			Debug.Log( "server url = " + s_pServerPath );
		}

		// Backslashes are removed outright, not turned into slashes.
		filePath = filePath.Replace("\\", string.Empty);

		string pPath = s_pLocalRootPath + "/" + filePath;

		//パスの最後のファイル名部分を消す
		int LastInd = filePath.LastIndexOf('/');
		// filePath must contain a slash, or both Substring calls throw. For example,
		// "portrait/chara01.png" gives "/chara01.png" here and "portrait" below.
		string filePathName = filePath.Substring(LastInd); 			

		int ind = filePath.IndexOf('/');							//操作中のパス単語を探索

		string DLcontent = filePath.Substring(0, ind);  //パスの探索結果を繋げる　例、protrait

		string CheckPath=null;
		// Only background, portrait and album map to a cache folder. For any other first segment,
		// CheckPath stays null, File.Exists returns false, and the file is downloaded.
		switch (DLcontent )
		{
			case "background":		
				CheckPath = s_pLocalRootPath + "/resource/texture/adventure/background"+filePathName;
				break;
			case "portrait":			
				CheckPath = s_pLocalRootPath + "/resource/texture/adventure/character"+filePathName;
				break;
			case "album":				
				CheckPath = s_pLocalRootPath + "/resource/texture/album"+filePathName;
				break;
		}//CheckPathにセット
		
		Debug.Log(filePathName+"があるかどうか = " + File.Exists(CheckPath));
		
		if (System.IO.File.Exists( CheckPath ))
		{
			s_pServerPath += filePath;
			m_pBootPopup.Initialize( BootPopup.GuideType.Loading );
			m_pBootPopup.SetProgress( AdditionalResourceLoader.Instance.Progress );
			switch ( m_eResourceType )
			{
				case eResourceType.texture:
						// The copy already on the device is read.
						Texture2D pLocalTex = null;
						// With returnData false the callback still runs, with null, so callers are
						// still told the load finished.
						if ( returnData )
						{
							pLocalTex = new Texture2D( 0, 0 );
							pLocalTex.LoadImage( File.ReadAllBytes( CheckPath ) );
						}
						if ( TextureLoadEnd != null ) { TextureLoadEnd( seqIndex, pLocalTex ); }
						break;

				case eResourceType.audio:
						using ( WWW www = new WWW ( s_pServerPath ) )
						{
								yield return www;
								AudioClip pClip = null;
								if ( www.error == null )
								{
									// ダウンロードしたデータはここで取得できる
									pClip = www.GetAudioClip();
								}
								if ( AudioLoadEnd != null ) { AudioLoadEnd( seqIndex, pClip ); }
						}
						break;
				case eResourceType.bytes:
						byte[] pByteData = File.ReadAllBytes( s_pServerPath );
						if ( BytesLoadEnd != null ) { BytesLoadEnd( seqIndex, pByteData ); }
						break;
			}
		}else{ //ファイルがなかった場合
			// The URL is the server root joined directly to filePath, so the root needs its
			// trailing slash.
			string pDownloadPath = s_pServerRootPath + filePath;
			// ローカル領域にファイルが無い場合
			using ( WWW www = new WWW ( pDownloadPath ) )
			{
				Debug.Log(pDownloadPath+"\nに接続します。");
					yield return www;
					
					if ( www.error == null )
					{

						switch ( m_eResourceType )
						{
							case eResourceType.texture:
								Texture2D pTex = ( returnData ) ? www.texture : null;
								if ( TextureLoadEnd != null )
								{
									TextureLoadEnd( seqIndex, pTex );
								}
								
								// ダウンロードしたら保存する
								byte[] pBin = null;
								int slashIndex = pPath.LastIndexOf ("/");
								int leng = pPath.Length - slashIndex;
								string newPathEnd=pPath.Substring(slashIndex, leng);
								// A .jpg is re-encoded as JPG and goes to the album folder when
								// the path mentions album, otherwise to background. Anything else
								// is encoded as PNG into the character folder.
								if( pPath.IndexOf(".jpg") != -1 )
								{
									pBin = www.texture.EncodeToJPG();
									if(0<=pPath.IndexOf("album")){ //アルバムのとき
										pPath = Application.persistentDataPath + "/resource/texture/album" + newPathEnd;
									}else{
										pPath = Application.persistentDataPath + "/resource/texture/adventure/background" + newPathEnd;
									}
								}
								else
								{
									pBin = www.texture.EncodeToPNG();
									pPath = Application.persistentDataPath + "/resource/texture/adventure/character" + newPathEnd;
								}
									File.WriteAllBytes( pPath, pBin );
									File.WriteAllBytes( pPath, www.bytes );
								m_pBootPopup.Initialize( BootPopup.GuideType.Download );
								m_pBootPopup.SetProgress( AdditionalResourceLoader.Instance.Progress );
								break;
							case eResourceType.audio:
								var sBin = www.bytes;
								// A failed audio write is only logged, so the clip is still passed
								// to the caller.
								try{
									File.WriteAllBytes( pPath, sBin );
								}catch(Exception e){ Debug.Log(e.Message); }//ミュート回避
								AudioClip pClip = ( returnData ) ? www.GetAudioClip() : null;
								if ( AudioLoadEnd != null ) { AudioLoadEnd( seqIndex, pClip ); }
								break;
							case eResourceType.bytes:
								Debug.Log("DownLoadする物「シナリオデータ」");
								Debug.Log("pPath\n"+pPath);
								var pBytes = www.bytes;
								File.WriteAllBytes( pPath, pBytes );
								if ( BytesLoadEnd != null ) { BytesLoadEnd( seqIndex, pBytes ); }
								break;
						}

					}
					else
					{
						if ( IS_DEBUG )
						{
							Debug.LogWarning( "file is undefinde... path = " + pDownloadPath );
							Debug.LogWarning( www.error );
						}
						// A download error still fires the callback with null for every resource
						// type, so callers are never left waiting.
						switch ( m_eResourceType )
						{
							case eResourceType.texture:
								if ( TextureLoadEnd != null )
								{
									TextureLoadEnd( seqIndex, null );
								}
								break;
							case eResourceType.audio:
								if ( AudioLoadEnd != null )
								{
									AudioLoadEnd( seqIndex, null );
								}
								break;
							case eResourceType.bytes:
								if ( BytesLoadEnd != null )
								{
									BytesLoadEnd( seqIndex, null );
								}
								break;
						}
					}
			}
		}
		// Cleared by whichever load finishes first, even while other group loads are still
		// running.
		m_bIsLoad = false;
		if( m_bGroupDownload == false ) { Destroy( gameObject ); }
	}
	public static string LocalRootPath
	{
		get { return s_pLocalRootPath; }
	}

	public static string ServerRootPath
	{
		get { return s_pServerRootPath; }
	}

  public enum eResourceType
  {
    texture = 0,
    audio,
    bytes,
  }

}
