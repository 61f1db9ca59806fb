using System;
using UnityEngine;

/// <summary>
/// NoahSystemManagerクラス
/// </summary>
public class NoahSystemManager : ScriptableObject
{
	//コールバック
	public Action ChangeMode;
	
	#region フィールド

	/// <summary>
	/// シーンデバッグモードフラグ
	/// </summary>
	public enum FlagType
	{
		HOME,
		ADVENTURE
	}

	/// <summary>
	/// 画面の向き
	/// </summary>
	public enum eDefaultScreenOrientation
	{
		LANDSCAPE,
		PORTRAIT,
	};

	/// <summary>
	/// 画面の縦横比率
	/// </summary>
	public enum eOrientationMode
	{
		PORTRAIT_AND_LANDSCAPE,
		PORTRAIT_ONLY,
		LANDSCAPE_ONLY
	};

	/// <summary>
	/// サーバータイプ
	/// </summary>
	/// <remarks>
	/// Advanvtureのスクリプトよりコピー
	/// </remarks>
	public enum eServer
	{
		DEV_WORKSPACE,
		DEV_SERVER,
		RELEASE_WORKSPACE,
		RELEASE_SERVER,
	};

	/// <summary>
	/// インスタンス
	/// </summary>
	private static NoahSystemManager s_pInstance;

	/// <summary>
	/// ゲームのデータ.
	/// </summary>
	public static readonly string GAME_DATA = "game_data";
	/// <summary>
	/// 過去の回復フラッグ.
	/// </summary>
	public static readonly string PREV_RECOVERY_FLAG = "prev_recovery_flag";
	/// <summary>
	/// 過去の回復時間.
	/// </summary>
	public static readonly string PREV_RECOVERY_TIME = "prev_recovery_time";
	/// <summary>
	/// 過去のシェア時間.
	/// </summary>
	public static readonly string PREV_SHARE_TIME = "prev_share_time";
	/// <summary>
	/// ゲームBGMパス
	/// </summary>
	public static readonly string GAME_BGM_PATH = "Sounds/Bgm/game_bgm";
	/// <summary>
	/// ネクストストーリーBGMパス
	/// </summary>
	public static readonly string NEXT_STORY_BGM_PATH = "Sounds/Bgm/next_story_bgm";

	/// <summary>
	/// 決定ボタンSEパス
	/// </summary>
	public static readonly string DECIDE_BTN_SE_PATH = "Sounds/Se/decide";
	/// <summary>
	/// キャンセルボタンSEパス
	/// </summary>
	public static readonly string CANCEL_BTN_SE_PATH = "Sounds/Se/cancel";
	#endregion

	#region プロパティ

	/// <summary>
	/// NoahSystemManagerインスタンスのアクセサ。
	/// </summary>
	public static NoahSystemManager Instance {
		// The asset is looked up under Resources only on first access; if it is not found, a blank
		// in-memory instance is made, so every serialized setting falls back to its field default
		// and nothing is written to disk.
		get {
			if (s_pInstance == null) {
				// The "as" cast yields null when the loaded asset is of another type, which also
				// leads to the blank fallback.
				s_pInstance = Resources.Load(ASSET_NAME) as NoahSystemManager;
				if (s_pInstance == null) {
					s_pInstance = NoahSystemManager.CreateInstance<NoahSystemManager>();
				}
			}

			return s_pInstance;
		}
	}

	/// <summary>
	/// ローカルストレージ用クラス保存メソッド.
	/// </summary>
	public static void Save()
	{

	}

	/// <summary>
	/// シーンデバッグモードフラグ取得処理
	/// </summary>
	/// <returns>シーンデバッグモードフラグ</returns>
	/// <param name="type">シーンの種類</param>
	public static bool GetDebugFlag(FlagType type)
	{
		// Only HOME and ADVENTURE have flags; any other value returns false.
		switch (type)
		{
			case FlagType.HOME:
				return Instance.m_bHomeSceneDebugMode;

			case FlagType.ADVENTURE:
				return Instance.m_bAdvSceneDebugMode;
		}
		return false;
	}

	/// <summary>
	/// シーンデバッグモードフラグ設定処理
	/// </summary>
	/// <param name="type">シーンのタイプ</param>
	/// <param name="value">フラグ</param>
	public static void SetDebugFlag(FlagType type, bool value)
	{
		// ChangeMode is raised even when the type matched no case and no flag changed.
		switch (type)
		{
			case FlagType.HOME:
				Instance.m_bHomeSceneDebugMode = value;
				break;

			case FlagType.ADVENTURE:
				Instance.m_bAdvSceneDebugMode = value;
				break;
		}
		
		//コールバック
		if (Instance.ChangeMode != null)
		{
			// Subscribers are called after the flag is stored, so they read the new value.
			Instance.ChangeMode();
		}
	}

	/// <summary>
	/// 現在のサーバータイプ取得処理
	/// </summary>
	/// <returns>現在のサーバータイプ</returns>
	public static eServer CurrentServer
	{
		get {
			return Instance.m_eCurrentServer;
		}
		set {
			Instance.m_eCurrentServer = value;
			// Save has an empty body, so the chosen server lasts only as long as this in-memory
			// instance or its asset.
			Save();
		}
	}

	/// <summary>
	/// 現在のサーバータイプからサーバーのURLを取得する
	/// </summary>
	/// <returns>サーバーURL</returns>
	public static string CurrentServerUrl
	{
		get {
			string strServerUrl = string.Empty;

			// Workspace server types have no case and yield an empty string, so callers must
			// handle an empty URL.
			switch (Instance.m_eCurrentServer)
			{
				case eServer.DEV_SERVER:
					strServerUrl = DEV_SERVER_PATH;
					break;
				case eServer.RELEASE_SERVER:
					strServerUrl = RELEASE_SERVER_PATH;
					break;
			}

			return strServerUrl;
		}
	}

	/// <summary>
	/// テップミニゲームアプリか
	/// </summary>
	public static bool GetTapMiniGameFlag()
	{
		// This goes through the same lazy load as Instance, so it never returns from a null
		// instance.
		if (s_pInstance == null)
		{
			s_pInstance = Instance;
		}
		return s_pInstance.TapMiniGameFlag;
	}
	#endregion


	/// <summary>
	/// アセット名
	/// </summary>
	private const string ASSET_NAME = "NoahSystemManager";

	/// <summary>
	/// 設定ファイルパス<br/>
	/// Resources以下だと、Resources.Load<T>が動かない……
	/// </summary>
	private const string SETTING_PATH = "_Adventure/Resources";

	/// <summary>
	/// アセット拡張子
	/// </summary>
	private const string SETTING_ASSET_EXTENSION = ".asset";

	/// <summary>
	/// 開発用サーバーパス
	/// </summary>
	private const string DEV_SERVER_PATH = "https://test-api.game-service.example/v1/";

	/// <summary>
	/// リリース用サーバーパス
	/// </summary>
	private const string RELEASE_SERVER_PATH = "https://api.game-service.example/v1/";

	/// <summary>
	/// ホームシーンデバッグモード表示フラグ
	/// </summary>
	[SerializeField] private bool m_bHomeSceneDebugMode;

	/// <summary>
	/// アドベンチャーシーンデバッグモード表示フラグ
	/// </summary>
	[SerializeField] private bool m_bAdvSceneDebugMode;

	/// <summary>
	/// 現在のサーバータイプ
	/// </summary>
	[SerializeField] private eServer m_eCurrentServer;
	
	//--------------------------------------commonspace--------------------------------------

	/// <summary>
	/// アプリケーションID
	/// </summary>
	/// <remarks>
	/// ニフティApp Navi SDKConstを参照<br/>
	/// 起動直後しか取得できないかもしれないので、Inspectorで直接入力する形にした<br/>
	/// UIのボタン選択時は、使われない場合がある？<br/>
	/// </remarks>
	[SerializeField] public string ApplicationId;

	/// <summary>
	/// スタンプ、LINEキャラクター中央配置の座標・サイズ(Left, Up, Right, Down)
	/// </summary>
	[SerializeField] public Vector4 CharaCenterPosition;

	/// <summary>
	/// スタンプ、LINEキャラクター左配置の座標・サイズ(Left, Up, Right, Down)
	/// </summary>
	[SerializeField] public Vector4 CharaLeftPosition;
	
	/// <summary>
	/// スタンプ、LINEキャラクター右配置の座標・サイズ(Left, Up, Right, Down)
	/// </summary>
	[SerializeField] public Vector4 CharaRightPosition;

	/// <summary>
	/// 共通ボタンの9Slice表示の指定
	/// </summary>
	[SerializeField] public Vector4 CommonBtnBorder = new Vector4(12f, 12f, 12f, 12f);

	/// <summary>
	/// メッセージウィンドウの9Slice表示の指定
	/// </summary>
	[SerializeField] public Vector4 TextWindowBorder = new Vector4(12f, 12f, 12f, 12f);

	/// <summary>
	/// 名前ウィンドウの9Slice表示の指定
	/// </summary>
	[SerializeField] public Vector4 NameWindowBorder = new Vector4(12f, 12f, 12f, 12f);

	/// <summary>
	/// テキストウィンドウ-アンカーフィット
	/// </summary>
	[SerializeField] public bool TextWindowAnchorFit;

	/// <summary>
	/// 公開鍵
	/// </summary>
	[SerializeField] public string PublicKey;

	/// <summary>
	/// 成果報告用通貨文字列
	/// </summary>
	/// <remarks>
	/// アプリで通貨として使用している一つの単位を入力<br/>
	/// ゲーム内のデータで通常はc_currencyを入力する<br/>
	/// NULLの場合はアプリ側で新規登録するように促す<br/>
	/// </remarks>
	[SerializeField] public string ProductString;

	/// <summary>
	/// 画面向きデフォルト設定
	/// </summary>
	[SerializeField]
	public eDefaultScreenOrientation DefaultScreenOrientation;

	/// <summary>
	/// 画面に表示できる向き
	/// </summary>
	[SerializeField]
	public eOrientationMode OrientationMode;

	//--------------------------------------push--------------------------------------

	/// <summary>
	/// GCM セダーID
	/// </summary>
	/// <remarks>
	/// 0番目にAndroidのSenderID<br/>
	/// 1番目にWindowsのSenderID<br/>
	/// 2番目以降は拡張用<br/>
	/// </remarks>
	[SerializeField]
	public string[] GcmSenderIds = { string.Empty };

	//--------------------------------------tpadd--------------------------------------
	/// <summary>
	/// Tapjoyのキー
	/// </summary>
	/// <remarks>
	/// Tap.Joyのアプリケーション登録ページで取得したキー<br/>
	/// </remarks>
	[SerializeField]public string TapjoySdkKey;

	/// <summary>
	/// Chartboostのアプリで取得したApp ID
	/// </summary>
	/// <remarks>
	/// Chartboostダッシュボードの左上のアプリを選択するとIDが出てます。
	/// </remarks>
	[SerializeField]public string ChartboostAppId;

	/// <summary>
	/// Chartboostのアプリで取得したAppSignature
	/// </summary>
	/// <remarks>
	/// Chartboostダッシュボードの左上のアプリを選択するとappsSignatureが出てます。
	/// </remarks>
	[SerializeField]public string ChartboostAppSignature;
	
	/// <summary>
	/// テップミニゲーム表示フラグ
	/// false:非表示、true:表示。<br/>
	/// releaseモードならfalse、developmentモードならtrueになる。<br/>
	/// </summary>
	[SerializeField]public bool TapMiniGameFlag;

	//--------------------------------------fox--------------------------------------
	/// <summary>
	/// Fox LTV目標額 T1&T2 prologue : Android
	/// </summary>
	[SerializeField] public int FoxLtvPrologueEnd_Android = -1;

	/// <summary>
	/// Fox LTV目標額 T1&T2 chapter1 : Android
	/// </summary>
	[SerializeField] public int FoxLtvChapter1End_Android = -1;

	/// <summary>
	/// Fox LTV目標額 T1&T2 purchase : Android
	/// </summary>
	[SerializeField] public int FoxLtvPurchase_Android = -1;

	/// <summary>
	/// Fox LTV目標額 T1&T2 prologue : iOS
	/// </summary>
	[SerializeField] public int FoxLtvPrologueEnd_iOS = -1;

	/// <summary>
	/// Fox LTV目標額 T1&T2 chapter1 : iOS
	/// </summary>
	[SerializeField] public int FoxLtvChapter1End_iOS = -1;

	/// <summary>
	/// Fox LTV目標額 T1&T2 purchase : iOS
	/// </summary>
	[SerializeField] public int FoxLtvPurchase_iOS = -1;

	//--------------------------------------appercise--------------------------------------
	

	/// <summary>
	/// サポート用メールアドレス.
	/// </summary>
	[SerializeField]
	public string SupportMailAddress = "support@app-support.example";





}
