/*
 * Progress overlay with a name texture. It hides itself on load and is shown by Initialize with a
 * guide type. Callers push progress through SetProgress. Update shows the fill as an integer
 * percentage and, once the bar is full, fades the widget at FadeoutRate per second. In Loading
 * mode a fully faded widget runs OnFinishMiniGame, which hides everything. In Download mode the
 * fade only reaches zero, and the finish comes through MiniGameTimeUp when no tap mini-game is
 * set. FinishMiniGame is raised only for Download.
 */
using UnityEngine;

/// <summary>
/// ゲーム起動シーンの起動ミニゲーム処理
/// </summary>
public class BootPopup : MonoBehaviour
{
	
	public enum GuideType
	{
		Download,		//ダウンロード
        Loading,        //ローディング
        VersionCheck,   //バージョンチェック
		Complete        //完了
	}

	/// <summary>
	/// Raised from OnFinishMiniGame only when the current guide type is Download.
	/// </summary>
	public System.Action FinishMiniGame;			//ダウンロードが完了した際のコールバック

	//ダウンロード管理クラス
	public DownloadMiniGameManager DownloadMiniGameMng;

	//表示オブジェクト
	public GameObject ProgressBgObj;					//プログレスバー用のオブジェクト
	public UITexture ComNameTex;						//ミニゲーム出現時の名前テクスチャ
	public UITexture ProgressBarTex;					//プログレスバー
	public UILabel GuideLbl;							//進捗ラベル
	public UILabel ProgressParLbl;						//ロードパーセント
    public UILabel Download_on_WifiLbl;                  //Wifi接続時のダウンロード中ラベル
    

	UIWidget m_pWidget;									//自身のウィジェット
    float NowPercent;                                   //現在の読み込み割合
    int NowPercentInt;                                 //現在の割合(int型)
	GuideType m_eGuideType;								//現在のステップ

	/// <summary>
	/// Alpha lost per second while fading. At 1, a fade from full alpha takes about one second.
	/// </summary>
	public float FadeoutRate = 1f;						//フェードアウトレート

	/// <summary>
	/// The object deactivates itself here, so nothing shows until Initialize activates it again.
	/// </summary>
	void Awake()
	{
		m_pWidget = GetComponent<UIWidget>();
		//プログレスバーの非表示
		ProgressBgObj.SetActive (false);
		//ミニゲーム名テクスチャのサイズを調整
		ComNameTex.width = ComNameTex.mainTexture.width;
		ComNameTex.height = ComNameTex.mainTexture.height;
		//ミニゲーム名テクスチャ非表示
		ComNameTex.enabled = false;
        //ミニゲーム起動指示があったら起動するため、一旦ミニゲームを非表示に
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Because Awake deactivates the object, Start first runs only after Initialize has activated
    /// it.
    /// </summary>
    public void Start() {
        //select_jsonに格納してある言語に対応した文章を取得し、ラベル部分に表示
        string label_download_descri = GameDataManager.start_up_json["app"]["lang"][GameDataManager.GameDatas.select_lang]["label_download_descri"].str;

        // Turns escape sequences stored in the JSON text, such as a backslash n, into real
        // characters before display.
        label_download_descri = System.Text.RegularExpressions.Regex.Unescape(label_download_descri);
        Download_on_WifiLbl.text = label_download_descri;
    }

	/// <summary>
	/// 開始時に呼び出される初期化関数
	/// </summary>
	/// <param name="type">タイプ</param>
	public void Initialize(GuideType type)
	{
		// Cleared first so Update does not see a full bar left from an earlier run and start
		// fading at once.
		ProgressBarTex.fillAmount = 0;
		//表示
		gameObject.SetActive(true);
		//ミニゲーム名テクスチャ表示
		ComNameTex.enabled = true;
		//プログレスバー表示
		ProgressBgObj.SetActive(true);
		//ウィジェットを透明でない状態に設定
		if(m_pWidget != null)
		{
			// Restores visibility after an earlier fade left alpha at or below zero.
			m_pWidget.alpha = 1f;
		}
		
		//タイプ保存
		m_eGuideType = type;
		//ラベルに進捗内容の表示
		GuideLbl.text = type.ToString();
	}

	/// <summary>
	/// プログレスバーの値を更新する
	/// </summary>
	/// <param name="fillAmount">Fill amount.</param>
	public void SetProgress(float fillAmount)
	{
		ProgressBarTex.fillAmount = fillAmount;

	}

	void  Update()
	{
		//終了部分
		switch(m_eGuideType)
		{
            case GuideType.Loading:
                if (ProgressBarTex.fillAmount >= 1)
                {
                    if (m_pWidget.alpha > 0)
                    {
                        // Alpha can go below zero on the last step. The next frame then takes the
                        // else branch and finishes.
                        m_pWidget.alpha -= Time.deltaTime * FadeoutRate;
                    }
                    else
                    {
                        OnFinishMiniGame();
                    }
                }
                break;
            case GuideType.Download:
                // Download mode only fades here and never finishes by itself.
                if (ProgressBarTex.fillAmount >= 1 && m_pWidget.alpha > 0)
                {
                    m_pWidget.alpha -= Time.deltaTime * FadeoutRate;
                }
                break;
		}

        //ボーダーライン超えた場合データを100表示に
        NowPercent = ProgressBarTex.fillAmount * 100;
	    // The cast truncates: a fill of 0.999 gives 99.9, which is shown as 99.
	    NowPercentInt = (int)NowPercent;
        if (ProgressParLbl.text == "NaN")
        {
            ProgressParLbl.text = "100";
        }
        else
        {
            ProgressParLbl.text = NowPercentInt.ToString();
        }
        
    }

	/// <summary>
	/// ミニゲーム時間切れ時に呼び出される関数
	/// </summary>
	public void MiniGameTimeUp()
	{
		//ガイドを完了してそうの内容に変更
		GuideLbl.text = GuideType.Complete.ToString();

		//ミニゲーム設置の場合はミニゲーム破棄
		if(NoahSystemManager.Instance.TapMiniGameFlag)
		{
			//パズルミニゲームを知らせる
			DownloadMiniGameMng.TimeUp();
		}
		else
		{
			//終了コールバック
			OnFinishMiniGame();
		}
	}

	/// <summary>
	/// ミニゲーム終了時に呼び出される関数
	/// </summary>
	void OnFinishMiniGame()
	{
		// Written just before the object is deactivated, so Update stops running and does not
		// overwrite it with the integer percentage.
		ProgressParLbl.text = "100.00";
		//ウィジェットを透明に
		m_pWidget.alpha = 0;
		//テクスチャ非表示
		ComNameTex.enabled = false;
		//プログレスバーの非表示
		ProgressBgObj.SetActive (false);
		//ミニゲーム非表示
		gameObject.SetActive(false);
		//ダウンロード完了のコールバック
		if(m_eGuideType == GuideType.Download && FinishMiniGame != null)
		{
			FinishMiniGame();
		}
	}

	/// プログレスバーの表示状態にアクセス
	public bool ProgressVisible
	{
		get
		{
			// Reads false whenever a parent is inactive, even right after the setter passed true.
			return ProgressBgObj.activeInHierarchy;
		}
		set
		{
			ProgressBgObj.SetActive(value);
		}
	}

	/// ミニゲーム名テクスチャの表示状態にアクセス
	public bool ComNameVisible
	{
		get
		{
			return ComNameTex.enabled;
		}
		set
		{
			ComNameTex.enabled = value;
		}
	}
}
