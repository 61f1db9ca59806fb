/*
 * Runs the startup loading of album art as a chain of coroutines, and keeps the shared tables of
 * textures, audio clips, label text and album entries. Load finds the boot popup and starts the
 * album image stage. When that stage finishes it starts the album mosaic stage, which either
 * starts the extra-album image and mosaic pair or ends the chain by setting the load-end flag and
 * raising the subscribed callbacks. Each stage starts one ResourceLoader download at a time
 * through counters held on the single shared instance, so only one stage may run at once. Static
 * getters give other code read access to the tables.
 */
using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// The constructor is private and the only instance is s_pInstance, so every caller shares these
/// tables and counters.
/// </summary>
public class CommonResourceManager
{
	/// <summary>
	/// Raised last by whichever mosaic coroutine ends the chain, after s_bLoadEnd is set, so its
	/// handlers see IsLoading as false.
	/// </summary>
	public System.Action LoadEnd;                 // ロード終了処理有無
	/// <summary>
	/// Raised when the regular album mosaics finish, before the extra-album load starts, if there
	/// is one.
	/// </summary>
	public System.Action AlbumLoadEnd;            // アルバムロード終了処理有無
	/// <summary>
	/// Raised at the end of the extra-album mosaic stage, which runs only when the startup JSON has
	/// extra_albums.
	/// </summary>
	public System.Action AlbumExLoadEnd;          // Exアルバムロード終了処理有無
	/// <summary>
	/// Raised by LoadLabelList after the label table has been rebuilt.
	/// </summary>
	public System.Action ChangeLanguage;		  // 言語切り替え
	/// <summary>
	/// Raised by the mosaic coroutine that ends the chain, just before LoadEnd; LoadNewsResource
	/// does not raise it.
	/// </summary>
	public System.Action NewsLoadEnd;			  // ニュースロード終了処理有無

	/// <summary>
	/// Gates the per-texture log lines in OnTextureLoadEnd.
	/// </summary>
	private bool IS_DEBUG = false;

	/// <summary>
	/// Keyed by the name that m_pLoadFileNameList holds for the finished load's sequence index;
	/// GetTexture also tries the other of .png and .jpg.
	/// </summary>
	private Dictionary<string, Texture2D>		m_pTextureList;			// テクスチャリスト
	/// <summary>
	/// Filled by both regular album coroutines and keyed by the path with the album folder prefix
	/// and the .png or .jpg text removed; images and mosaics share this table.
	/// </summary>
	private Dictionary<string, AlbumImageData>  m_pAlbumImageList;		// アルバム画像リスト
	/// <summary>
	/// Filled the same way by the two extra-album coroutines.
	/// </summary>
	private Dictionary<string, ExScenarioAlbumData>  m_pExScenarioAlbumList;      // アルバム画像リスト(特殊シナリオ)
	private Dictionary<string, AudioClip>		m_pAudioList;			// 音源リスト
	private Dictionary<string, string>			m_pLabelTextList;		// ラベルテキストリスト
	private Dictionary<string, NewsData>		m_pNewsLabelList;		// ニュースラベルリスト

	/// <summary>
	/// Completions counted by the handlers; each coroutine resets it to 0 and stops once it reaches
	/// that stage's total.
	/// </summary>
	private int m_sLoadCount;				// ロード数カウンター

	/// <summary>
	/// Reset to 0 by Load and reported by TextureCount and the log in resource_load.
	/// </summary>
	private int	m_sTextureLoadNum;			// テクスチャロード数
	/// <summary>
	/// Album entry count from the last LoadAlbumResource; LoadExScenarioAlbum also reads it to
	/// build the progress total.
	/// </summary>
	private int m_sAlbumLoadNum;            // アルバムロード数
    /// <summary>
    /// Per-stage totals; both equal the entry count, because each entry gives one resource path and
    /// one mosaic path.
    /// </summary>
    private int m_sAlbumImageLoadNum;       // アルバム画像ロード数
    private int m_sAlbumMosaicLoadNum;      // アルバムモザイクロード数

    /// <summary>
    /// Extra-album counterparts of the three totals above, set by LoadExScenarioAlbum.
    /// </summary>
    private int m_sExAlbumLoadNum;          // アルバムロード数
    private int m_sExAlbumImageLoadNum;     // アルバム画像ロード数
    private int m_sExAlbumMosaicLoadNum;    // アルバムモザイクロード数

	private int m_sNewsLoadNum;				// ニュースロード数
	private int m_sAudioLoadNum;			// 音源ロード数

	/// <summary>
	/// Maps a loader's SeqIndex to the dictionary key of the file it fetches; Add throws on an
	/// index that is already a key, and the only Clear is in resource_load.
	/// </summary>
	private Dictionary<int, string> m_pLoadFileNameList = new Dictionary<int, string>();	// 読み込み中のファイル名リスト

	/// <summary>
	/// Scratch key of the file most recently started, overwritten on each iteration of a stage
	/// loop.
	/// </summary>
	private string m_pLoadFileName;			// 読み込み中のファイル名

	/// <summary>
	/// Cleared by every completion handler; Loading lets outside code read and set it.
	/// </summary>
	private bool	m_bLoad;				// ロード切り替えフラグ

	/// <summary>
	/// Caps in-flight downloads per stage; with 1, each coroutine waits for a callback before it
	/// starts the next file.
	/// </summary>
	private const int		MAX_LOAD_PROCESS_COUNT = 1;					// ロード最大処理数
	/// <summary>
	/// In-flight download count: raised when a loader starts and lowered by its completion handler.
	/// </summary>
	private int			m_sLoadProcessCnt;			// ロード処理数
	/// <summary>
	/// Index in the current stage's path array of the next file to start; it counts starts, while
	/// m_sLoadCount counts completions.
	/// </summary>
	private int			m_sLoadProcessNum;			// ロード処理数(ロード中リソースはこの値で管理する)

	/// <summary>
	/// Created when the type is initialized; the private constructor keeps it the only instance.
	/// </summary>
	private static CommonResourceManager	s_pInstance = new CommonResourceManager(); // インスタンス
	/// <summary>
	/// A static bool defaults to false, so IsLoading reads true until a mosaic coroutine ends the
	/// chain.
	/// </summary>
	private static bool						s_bLoadEnd; // ロード終了フラグ

	/// <summary>
	/// Progress denominator: album count plus extra-album count, or 0 after LoadNewsResource.
	/// </summary>
	private float m_fAllResNum;		// 全リソース数
	/// <summary>
	/// Progress numerator, reset when each album load starts and raised by every completion
	/// handler.
	/// </summary>
	private float m_fLoadNum;		// ロード済み数

	private JSONObject m_pTextureJsonDatas;		// テクスチャjsonデータ
	private JSONObject m_pAlbumJsonDatas;		// アルバムjsonデータ
	private JSONObject m_pExAlbumJsonDatas;		// Exアルバムjsonデータ
	private JSONObject m_pAudioJsonDatas;		// 音源jsonデータ
	private JSONObject m_pNewsJsonDatas;		// ニュースjsonデータ

	/// <summary>
	/// LoadAlbumResource and LoadExScenarioAlbum are public, but their coroutines call SetProgress
	/// on this, so Load must have set it first.
	/// </summary>
	private BootPopup BootPopupCom;				// 起動ポップアップ

	/// <summary>
	/// Parallel arrays: index k of AlbumPath and of AlbumMozaPath come from the same album entry,
	/// in JSON order.
	/// </summary>
	private string[] AlbumPath;					// アルバム画像パス
	private string[] AlbumMozaPath;				// アルバムモザイクパス
	private string[] ExAlbumPath;				// Exアルバム画像パス
	private string[] ExAlbumMozaPath;			// Exアルバムモザイクパス

	/// <summary>
	/// This is float division: 2 completions of 4 entries gives 0.5, and a total of 0 gives NaN or
	/// infinity instead of throwing.
	/// </summary>
	public float Progress		{ get { return m_fLoadNum / m_fAllResNum; } } // ロード進捗率
	public bool  Loading		{ get { return m_bLoad; } set { m_bLoad = value; } }	// ロード状態切り替え

	/// 全共通リソースリスト
	public static CommonResourceManager Instance    { get { return s_pInstance; }}
	public static int TextureCount                  { get { return s_pInstance.m_sTextureLoadNum; } }
	public static int AudioCount                    { get { return s_pInstance.m_sAudioLoadNum; } }
	public static bool IsLoading                    { get { return (s_bLoadEnd == false); } }
	/// <summary>
	/// These return the live dictionaries, so callers see later loads and can change the shared
	/// tables.
	/// </summary>
	public static Dictionary<string, AlbumImageData>	AlbumDataList	{ get { return s_pInstance.m_pAlbumImageList; } }
	public static Dictionary<string, string>			LabelTextList	{ get { return s_pInstance.m_pLabelTextList; } }
	public static Dictionary<string, NewsData>			SampleLoadNewsList { get { return s_pInstance.m_pNewsLabelList; } }

	/// <summary>
	/// コンストラクタ
	/// </summary>
	private CommonResourceManager()
	{
		m_pTextureList =		new Dictionary<string, Texture2D>();
		m_pAlbumImageList =		new Dictionary<string, AlbumImageData>();
		m_pExScenarioAlbumList = new Dictionary<string, ExScenarioAlbumData>();
		m_pAudioList =			new Dictionary<string, AudioClip>();
		m_pLabelTextList =		new Dictionary<string, string>();
		m_pNewsLabelList =		new Dictionary<string, NewsData>();
		
		m_sLoadCount = 0;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize()
	{
		// Clears the load-end flag so IsLoading reads true again; the label text and the file-name
		// map are left as they are.
		s_bLoadEnd = false;

		m_pTextureList.Clear();
		m_pAlbumImageList.Clear();
		m_pExScenarioAlbumList.Clear();
		m_pAudioList.Clear();
		m_pNewsLabelList.Clear();
	}

	/// <summary>
	/// リソースデータのロード
	/// </summary>
	/// <param name="resource_list">リソースリストjsonオブジェクト</param>
	public void Load(JSONObject resource_list)
	{
		// These counters are only reported, through TextureCount, AudioCount and the log in
		// resource_load.
		m_sTextureLoadNum = 0;
		m_sAudioLoadNum = 0;
        // The lookup assumes the boot popup exists at this exact hierarchy path. It comes before the
        // album loads, whose coroutines call SetProgress on this reference when they finish, at
        // once when there is nothing to load.
        BootPopupCom = GameObject.Find("UI Root/PopupBase/BootPopup").GetComponent<BootPopup>();
        // The album load starts here and the extra-album load follows it (or starts here when there
        // are no albums): they share m_sLoadCount, m_sLoadProcessCnt and m_sLoadProcessNum.
        if (GameDataManager.start_up_json["app"]["albums"] != null)
        {
            LoadAlbumResource();
        }
        else if (GameDataManager.start_up_json["app"]["extra_albums"] != null)
        {
            LoadExScenarioAlbum();
        } 
		// The loader object only hosts resource_load, which does no downloads and destroys it at
		// its end.
		GameObject pLoadObj = new GameObject("LoadObj");

		MonoBehaviour pLoadCom = pLoadObj.AddComponent<ResourceLoader>();
		pLoadCom.StartCoroutine(resource_load(pLoadObj));
	}

	/// <summary>
	/// リソース ロード処理
	/// </summary>
	private System.Collections.IEnumerator resource_load(GameObject parent)
	{
		yield return null;	// 読み込み途中に存在するemptyオブジェクトをDestroyすると時間を取られるためここ

		// The shared load counters are left alone: the album load that Load started owns them.
		m_pLoadFileNameList.Clear();
		int sTargetIndex = -1;

		List<string> pTexList = new List<string>();
		string pPath = string.Empty;

		int sStartIndex = ResourceLoader.SequenceIndex;

		Debug.Log("common resource load end...\ntexture = " + m_sTextureLoadNum + "\naudio = " + m_sAudioLoadNum);
		// Destroying the host object also stops this coroutine, which has nothing left to run.
		Object.Destroy(parent);
	}

	/// <summary>
	/// テクスチャ ロード終了処理
	/// </summary>
	/// <param name="tex">テクスチャ</param>
	private void OnTextureLoadEnd(int seqIndex, Texture2D tex)
	{
		if(IS_DEBUG)
		{ Debug.Log(string.Format("load tex : seq = {0} , img = {1}", seqIndex, m_pLoadFileNameList[seqIndex])); }

		// Indexing by seqIndex throws KeyNotFoundException when the index was never registered or
		// was cleared; a null texture or a name already present is not stored but still counts as
		// done.
		if(tex != null
		&& m_pTextureList.ContainsKey(m_pLoadFileNameList[seqIndex]) == false)
		{ m_pTextureList.Add(m_pLoadFileNameList[seqIndex], tex); }
		// Every handler takes these same four steps: count the completion, advance progress, clear
		// m_bLoad, and free the slot so the coroutine can start the next file.
		++m_sLoadCount;
		++m_fLoadNum;
		m_bLoad = false;
		--m_sLoadProcessCnt;

		if(IS_DEBUG) { Debug.Log(m_sLoadCount + "/" + m_sTextureLoadNum); }
	}

	/// <summary>
	/// 音源 ロード終了処理
	/// </summary>
	/// <param name="clip">音源</param>
	private void OnAudioLoadEnd(int seqIndex, AudioClip clip)
	{
		// Same rule as OnTextureLoadEnd, but stores into the audio table.
		if(clip != null
		&& m_pAudioList.ContainsKey(m_pLoadFileNameList[seqIndex]) == false)
		{ m_pAudioList.Add(m_pLoadFileNameList[seqIndex], clip); }
		++m_sLoadCount;
		++m_fLoadNum;
		m_bLoad = false;
		--m_sLoadProcessCnt;
	}

	/// <summary>
	/// アルバム画像ロード処理開始
	/// </summary>
	public void LoadAlbumResource()
	{
		// Marks loading again and empties the album table, since entries are added only when their
		// key is absent.
		s_bLoadEnd = false;
		m_pAlbumImageList.Clear();

		// Read as a list of groups, each a list of entries whose mosaic and resource fields are
		// read as strings.
		m_pAlbumJsonDatas = GameDataManager.start_up_json["app"]["albums"];

        // Two passes: the first sums the group sizes to size the arrays, and the second fills
        // them; with groups of 2 and 3 entries, albumCount is 5 and indices 0 to 4 follow JSON
        // order.
        int albumCount = 0;
        foreach (JSONObject pCharacter in m_pAlbumJsonDatas.list)
        {
            albumCount += pCharacter.Count;
        }

        AlbumPath = new string[albumCount];
        AlbumMozaPath = new string[albumCount];
        int i = 0;
        foreach (JSONObject pCharacter in m_pAlbumJsonDatas.list)
        {
            foreach (JSONObject pAlbum in pCharacter.list)
            {
                AlbumMozaPath[i] = pAlbum["mosaic"].str;
                AlbumPath[i] = pAlbum["resource"].str;
                i++;
            }
        }

        m_sAlbumLoadNum = albumCount;
        // The extra-album count is whatever the last LoadExScenarioAlbum set, and it is 0 until
        // one has run.
        m_fAllResNum = m_sAlbumLoadNum + m_sExAlbumLoadNum;
		m_fLoadNum = 0f;

		m_sAlbumImageLoadNum	= albumCount; // アルバム画像数
		m_sAlbumMosaicLoadNum	= albumCount; // モザイク画像数

		// Each stage gets its own host object; the coroutine parents its per-file loaders under it
		// and destroys it when done.
		GameObject pLoadObj = new GameObject("AlbumResourceLoadObj");

		MonoBehaviour pLoadCom = pLoadObj.AddComponent<ResourceLoader>();

		pLoadCom.StartCoroutine(album_resource_load(pLoadObj));
	}

	/// <summary>
	/// アルバム画像ロード処理開始(Exシナリオ)
	/// </summary>
	public void LoadExScenarioAlbum()
	{
		s_bLoadEnd = false;
		m_pExScenarioAlbumList.Clear();

		m_pExAlbumJsonDatas = GameDataManager.start_up_json["app"]["extra_albums"];

        int albumCount = 0;
        foreach (JSONObject pCharacter in m_pExAlbumJsonDatas.list)
        {
            albumCount += pCharacter.Count;
        }

        ExAlbumPath = new string[albumCount];
        ExAlbumMozaPath = new string[albumCount];
        int i = 0;
        foreach (JSONObject pCharacter in m_pExAlbumJsonDatas.list)
        {
            foreach (JSONObject pAlbum in pCharacter.list)
            {
                ExAlbumMozaPath[i] = pAlbum["mosaic"].str;
                ExAlbumPath[i] = pAlbum["resource"].str;
                i++;
            }
        }

        m_sExAlbumLoadNum = albumCount;
        m_fAllResNum = m_sAlbumLoadNum + m_sExAlbumLoadNum;
        m_fLoadNum = 0f;

		m_sExAlbumImageLoadNum  = albumCount; // アルバム画像数
		m_sExAlbumMosaicLoadNum = albumCount; // モザイク画像数

		GameObject pLoadObj = new GameObject("ExAlbumResourceLoadObj");

		MonoBehaviour pLoadCom = pLoadObj.AddComponent<ResourceLoader>();
		pLoadCom.StartCoroutine(Exalbum_resource_load(pLoadObj));
	}

	/// <summary>
	/// ニュース画像ロード処理開始
	/// </summary>
	public void LoadNewsResource()
	{
		s_bLoadEnd = false;

		m_sNewsLoadNum = 0;
		// Only counters and the load-end flag are reset and no coroutine starts; with the total at
		// 0, Progress divides by zero until another load sets a total.
		m_fAllResNum = m_sNewsLoadNum;
		m_fLoadNum = 0f;

	}

	/// <summary>
	/// アルバムイメージ ロード処理
	/// </summary>
	private System.Collections.IEnumerator album_resource_load(GameObject parent)
	{
		string pPath = string.Empty;
		int sTargetIndex = -1;
		// The shared counters restart here, so this coroutine must not run alongside another
		// stage.
		m_sLoadCount = 0;
		m_sLoadProcessCnt = 0;
		m_sLoadProcessNum = 0;

		while(true)
		{
			// With 0 entries this breaks at once, and the mosaic stage then runs inside the same
			// StartCoroutine call.
			if(m_sLoadCount >= m_sAlbumImageLoadNum) { break; }	// ロード数が登録ロード数と一致したらループ終了
			if(m_sLoadProcessCnt < MAX_LOAD_PROCESS_COUNT)
			{
				if(m_sLoadProcessNum < m_sAlbumImageLoadNum)
				{
					++m_sLoadProcessCnt;
					GameObject pObj = new GameObject("AlbumImageLoader");
					pObj.transform.SetParent(parent.transform);
					ResourceLoader pCom = pObj.AddComponent<ResourceLoader>();
					pCom.TextureLoadEnd += OnAlbumImageLoadEnd;

                    pPath = AlbumPath[m_sLoadProcessNum];
					// パス加工
					sTargetIndex = pPath.IndexOf("?");
					// Everything from the first ? onward is dropped before download, so
					// resource/texture/album/a01.png?ver=3 is fetched as
					// resource/texture/album/a01.png.
					if(sTargetIndex != -1) { pPath = pPath.Substring(0, sTargetIndex); }
					pCom.DownLoad(ResourceLoader.eResourceType.texture, pPath);
					// 辞書用ファイル指定
					m_pLoadFileName = pPath.Replace("resource/texture/album/", string.Empty);
					// That path gives the key a01; Replace removes these strings wherever they
					// occur, not only at the ends.
					m_pLoadFileName = m_pLoadFileName.Replace(".png", string.Empty);
					m_pLoadFileName = m_pLoadFileName.Replace(".jpg", string.Empty);
					/// リストに登録
					if(m_pAlbumImageList.ContainsKey(m_pLoadFileName) == false)
					{
						// A key already present keeps its first entry, so a repeated file name
						// adds nothing here but is still downloaded and counted.
						m_pAlbumImageList.Add(
							m_pLoadFileName,
							new AlbumImageData(
								m_pLoadFileName,
								pPath));
					}
					
					// Lets the file name be found from the index a handler receives; Add throws if
					// the index is already a key.
					m_pLoadFileNameList.Add(pCom.SeqIndex, m_pLoadFileName);

					// The index advances only after the loader has started, so each path is
					// started once.
					m_sLoadProcessNum++;
				}
				else
				{
					// Every file has started, so wait a frame for the remaining callbacks.
					yield return null;
				}
			}
			else
			{
				// The slot is busy, so poll again next frame until a handler frees it.
				yield return null;
			}
		}

		Debug.Log("album resource load end...\nresource = " + m_sAlbumImageLoadNum);
        BootPopupCom.SetProgress(0);
        GameObject pLoadObj2 = new GameObject("AlbumMosaicLoadObj");

        MonoBehaviour pLoadCom2 = pLoadObj2.AddComponent<ResourceLoader>();
        // The mosaic stage runs on its own host, started before this host is destroyed, so
        // destroying this one does not stop it.
        pLoadCom2.StartCoroutine(album_mosaic_load(pLoadObj2));

		Object.Destroy(parent);
	}

	/// <summary>
	/// アルバム画像 ロード終了処理
	/// </summary>
	/// <param name="tex">テクスチャ</param>
	private void OnAlbumImageLoadEnd(int seqIndex, Texture2D tex)
	{
		// Only counts; the coroutine loop waits on these counters.
		++m_sLoadCount;
		++m_fLoadNum;
		m_bLoad = false;
		--m_sLoadProcessCnt;
	}

	/// <summary>
	/// アルバム画像ロード処理
	/// </summary>
	private System.Collections.IEnumerator album_mosaic_load(GameObject parent)
	{
		string pPath = string.Empty;
		int sTargetIndex = -1;
		// The stage counters restart, but m_fLoadNum is not reset, so it keeps counting from the
		// image pass.
		m_sLoadCount = 0;
		m_sLoadProcessCnt = 0;
		m_sLoadProcessNum = 0;

		while(true)
		{
			if(m_sLoadCount >= m_sAlbumMosaicLoadNum) { break; }	// ロード数が登録ロード数と一致したらループ終了
			if(m_sLoadProcessCnt < MAX_LOAD_PROCESS_COUNT)
			{
				if(m_sLoadProcessNum < m_sAlbumMosaicLoadNum)
				{
					++m_sLoadProcessCnt;
					GameObject pObj = new GameObject("AlbumMosaicLoader");
					pObj.transform.SetParent(parent.transform);
					ResourceLoader pCom = pObj.AddComponent<ResourceLoader>();
					pCom.TextureLoadEnd += OnExAlbumMosaicLoadEnd;

                    pPath = AlbumMozaPath[m_sLoadProcessNum];
					// パス加工
					sTargetIndex = pPath.IndexOf("?");
					if(sTargetIndex != -1) { pPath = pPath.Substring(0, sTargetIndex); }
					pCom.DownLoad(ResourceLoader.eResourceType.texture, pPath);
					// 辞書用ファイル指定
					m_pLoadFileName = pPath.Replace("resource/texture/album/", string.Empty);
					m_pLoadFileName = m_pLoadFileName.Replace(".png", string.Empty);
					m_pLoadFileName = m_pLoadFileName.Replace(".jpg", string.Empty);
					/// リストに登録
					if(m_pAlbumImageList.ContainsKey(m_pLoadFileName) == false)
					{
						// Mosaic keys go into the same album table as images, so a mosaic whose
						// key equals an image key adds nothing.
						m_pAlbumImageList.Add(
							m_pLoadFileName,
							new AlbumImageData(
								m_pLoadFileName,
								pPath));
					}
					
					m_pLoadFileNameList.Add(pCom.SeqIndex, m_pLoadFileName);

					m_sLoadProcessNum++;
				}
				else
				{
					yield return null;
				}
			}
			else
			{
				yield return null;
			}
		}

		Debug.Log("album resource load end...\nmosaic = " + m_sAlbumMosaicLoadNum);
        BootPopupCom.SetProgress(1);

        // Subscribers are optional. NewsLoadEnd and LoadEnd are raised here only when no extra
        // albums follow; otherwise the end of the extra albums raises them.
        if (AlbumLoadEnd != null)
        {
            AlbumLoadEnd();
        }

        if (GameDataManager.start_up_json["app"]["extra_albums"] != null)
        {
            LoadExScenarioAlbum();
        }
        else
        {
            if (NewsLoadEnd != null)
            {
                NewsLoadEnd();
            }
            // Set after NewsLoadEnd but before LoadEnd, so in this path only LoadEnd handlers see
            // IsLoading as false.
            s_bLoadEnd = true;
            if (LoadEnd != null)
            {
                LoadEnd();
            }
        }
		Object.Destroy(parent);
	}

	/// <summary>
	/// アルバムイメージ ロード処理(Exシナリオ)
	/// </summary>
	private System.Collections.IEnumerator Exalbum_resource_load(GameObject parent)
	{
		string pPath = string.Empty;
		int sTargetIndex = -1;
		// Same throttled loop as album_resource_load, run over ExAlbumPath and the extra-album
		// table.
		m_sLoadCount = 0;
		m_sLoadProcessCnt = 0;
		m_sLoadProcessNum = 0;

		while(true)
		{
			// This check uses the same shared counters as the album coroutines, which have finished
			// before this one starts.
			if(m_sLoadCount >= m_sExAlbumImageLoadNum) { break; }	// ロード数が登録ロード数と一致したらループ終了
			if(m_sLoadProcessCnt < MAX_LOAD_PROCESS_COUNT)
			{
				if(m_sLoadProcessNum < m_sExAlbumImageLoadNum)
				{
					++m_sLoadProcessCnt;
					GameObject pObj = new GameObject("ExAlbumImageLoader");
					pObj.transform.SetParent(parent.transform);
					ResourceLoader pCom = pObj.AddComponent<ResourceLoader>();
					pCom.TextureLoadEnd += OnExAlbumImageLoadEnd;

                    // ExAlbumPath was sized by LoadExScenarioAlbum, so the index stays in range
                    // while m_sLoadProcessNum is below m_sExAlbumImageLoadNum.
                    pPath = ExAlbumPath[m_sLoadProcessNum];
					// パス加工
					sTargetIndex = pPath.IndexOf("?");
					if(sTargetIndex != -1) { pPath = pPath.Substring(0, sTargetIndex); }
					pCom.DownLoad(ResourceLoader.eResourceType.texture, pPath);
					// 辞書用ファイル指定
					m_pLoadFileName = pPath.Replace("resource/texture/album/", string.Empty);
					// Only the regular album folder prefix is stripped, so a path in any other
					// folder keeps that folder in its key.
					m_pLoadFileName = m_pLoadFileName.Replace(".png", string.Empty);
					m_pLoadFileName = m_pLoadFileName.Replace(".jpg", string.Empty);
					/// リストに登録
					if(m_pExScenarioAlbumList.ContainsKey(m_pLoadFileName) == false)
					{
						m_pExScenarioAlbumList.Add(
							m_pLoadFileName,
							new ExScenarioAlbumData(
								m_pLoadFileName,
								pPath));
					}
					
					m_pLoadFileNameList.Add(pCom.SeqIndex, m_pLoadFileName);

					m_sLoadProcessNum++;
				}
				else
				{
					yield return null;
				}
			}
			else
			{
				yield return null;
			}
		}

		Debug.Log("Exalbum resource load end...\nresource = " + m_sExAlbumImageLoadNum);
        BootPopupCom.SetProgress(0);
        GameObject pExLoadObj2 = new GameObject("ExAlbumMosaicLoadObj");

        MonoBehaviour pExLoadCom2 = pExLoadObj2.AddComponent<ResourceLoader>();
        // Like the regular stage, the mosaic pass runs on a separate host so that destroying this
        // parent leaves it running.
        pExLoadCom2.StartCoroutine(Exalbum_mosaic_load(pExLoadObj2));

		Object.Destroy(parent);
	}

	/// <summary>
	/// アルバム画像 ロード終了処理(Exシナリオ)
	/// </summary>
	/// <param name="tex">テクスチャ</param>
	private void OnExAlbumImageLoadEnd(int seqIndex, Texture2D tex)
	{
		++m_sLoadCount;
		++m_fLoadNum;
		m_bLoad = false;
		--m_sLoadProcessCnt;
	}

	/// <summary>
	/// アルバム画像ロード処理(Exシナリオ)
	/// </summary>
	private System.Collections.IEnumerator Exalbum_mosaic_load(GameObject parent)
	{
		string pPath = string.Empty;
		int sTargetIndex = -1;
		// As in album_mosaic_load, m_fLoadNum carries over from the image pass.
		m_sLoadCount = 0;
		m_sLoadProcessCnt = 0;
		m_sLoadProcessNum = 0;

		while(true)
		{
			if(m_sLoadCount >= m_sExAlbumMosaicLoadNum) { break; }	// ロード数が登録ロード数と一致したらループ終了
			if(m_sLoadProcessCnt < MAX_LOAD_PROCESS_COUNT)
			{
				if(m_sLoadProcessNum < m_sExAlbumMosaicLoadNum)
				{
					++m_sLoadProcessCnt;
					GameObject pObj = new GameObject("ExAlbumMosaicLoader");
					pObj.transform.SetParent(parent.transform);
					ResourceLoader pCom = pObj.AddComponent<ResourceLoader>();
					pCom.TextureLoadEnd += OnExAlbumMosaicLoadEnd;

                    pPath = ExAlbumMozaPath[m_sLoadProcessNum];
					// パス加工
					sTargetIndex = pPath.IndexOf("?");
					if(sTargetIndex != -1) { pPath = pPath.Substring(0, sTargetIndex); }
					pCom.DownLoad(ResourceLoader.eResourceType.texture, pPath);
					// 辞書用ファイル指定
					m_pLoadFileName = pPath.Replace("resource/texture/album/", string.Empty);
					m_pLoadFileName = m_pLoadFileName.Replace(".png", string.Empty);
					m_pLoadFileName = m_pLoadFileName.Replace(".jpg", string.Empty);
					/// リストに登録
					if(m_pExScenarioAlbumList.ContainsKey(m_pLoadFileName) == false)
					{
						m_pExScenarioAlbumList.Add(
							m_pLoadFileName,
							new ExScenarioAlbumData(
								m_pLoadFileName,
								pPath));
					}
					
					m_pLoadFileNameList.Add(pCom.SeqIndex, m_pLoadFileName);

					m_sLoadProcessNum++;
				}
				else
				{
					yield return null;
				}
			}
			else
			{
				yield return null;
			}
		}

		Debug.Log("album resource load end...\nExmosaic = " + m_sExAlbumMosaicLoadNum);
        BootPopupCom.SetProgress(1);

        // Set before any callback, so every handler here sees IsLoading as false, unlike the end
        // of the regular-album path.
        s_bLoadEnd = true;
        if (AlbumExLoadEnd != null)
        {
            AlbumExLoadEnd();
        }
        if (NewsLoadEnd != null)
        {
            NewsLoadEnd();
        }

        if (LoadEnd != null)
        {
            LoadEnd();
        }
		Object.Destroy(parent);
	}

	/// <summary>
	/// アルバム画像 ロード終了処理(Exシナリオ)
	/// </summary>
	/// <param name="tex">テクスチャ</param>
	private void OnExAlbumMosaicLoadEnd(int seqIndex, Texture2D tex)
	{
		// Also the completion handler for the regular mosaic stage; it only advances the shared
		// counters.
		++m_sLoadCount;
		++m_fLoadNum;
		m_bLoad = false;
		--m_sLoadProcessCnt;
	}

	/// <summary>
	/// ラベルテクスト リスト更新
	/// </summary>
	/// <param name="lang_json">言語jsonオブジェクト</param>
	public void LoadLabelList(JSONObject lang_json)
	{
		// The table is rebuilt from scratch, so keys missing from lang_json disappear.
		m_pLabelTextList.Clear();
		string pStr = string.Empty;
		int nTargetIndex = -1;

		foreach(string sKey in lang_json.keys)
		{
			pStr = lang_json[sKey].str;
			if(pStr == null) { continue; }
			// パス加工
			nTargetIndex = pStr.IndexOf("?ver=");
			// Only a ?ver= suffix is cut: title.png?ver=12 becomes title.png, while a?b keeps its
			// ?.
			if(nTargetIndex != -1) { pStr = pStr.Substring(0, nTargetIndex); }
			// Add would throw on a repeated key; the Clear above stops earlier calls from causing
			// that.
			m_pLabelTextList.Add(sKey, pStr);
		}
        
        if (ChangeLanguage != null)
        {
            ChangeLanguage();
        }
	}

	/// <summary>
	/// テクスチャ取得
	/// </summary>
	/// <param name="fileName">ファイル名</param>
	/// <returns>テクスチャ</returns>
	public static Texture2D GetTexture(string fileName)
	{
		if(s_pInstance == null) { return null; }
		// A null fileName makes ContainsKey throw ArgumentNullException.
		if(s_pInstance.m_pTextureList.ContainsKey(fileName))
		{ return s_pInstance.m_pTextureList[fileName]; }

		// Tries the other extension: bg.jpg checks bg.jpg, then bg.png, then bg.jpg again, while
		// bg.png checks bg.png twice and then bg.jpg.
		string pStr = fileName.Replace(".jpg", ".png");
		if(s_pInstance.m_pTextureList.ContainsKey(pStr))
		{ return s_pInstance.m_pTextureList[pStr]; }

		pStr = pStr.Replace(".png", ".jpg");
		if(s_pInstance.m_pTextureList.ContainsKey(pStr))
		{ return s_pInstance.m_pTextureList[pStr]; }

		return null;
	}

	/// <summary>
	/// 音源取得
	/// </summary>
	/// <param name="fileName">ファイル名</param>
	/// <returns>オーディオクリップ</returns>
	public AudioClip GetAudioClip(string fileName)
	{
		if(s_pInstance == null) { return null; }
		// Matches the exact name only, with no extension fallback as in GetTexture.
		if(s_pInstance.m_pAudioList.ContainsKey(fileName))
		{ return s_pInstance.m_pAudioList[fileName]; }
		return null;
	}

	/// <summary>
	/// ラベルテキスト 取得
	/// </summary>
	/// <param name="key">ラベルファイル名</param>
	/// <returns>ラベルテキスト</returns>
	public static string GetLabelText(string key)
	{
		if(s_pInstance == null) { return string.Empty; }
		if(s_pInstance.m_pLabelTextList.ContainsKey(key))
		{
			string str = s_pInstance.m_pLabelTextList[key];
			// The stored text keeps its <br> tags and each call converts them, so A<br>B comes
			// back as A, a newline, then B.
			str = str.Replace("<br>", "\n");
			return str;
		}
		// A missing key gives an empty string rather than null.
		return string.Empty;
	}
}
