/*
 * Starts in-app purchases of fixed product keys and shows a loading overlay until the purchase
 * manager reports success or failure. Purchase events are subscribed only while the popup is
 * enabled. Start lays out the home and close buttons according to the active scene. Update runs a
 * 30 second timer that reveals a cancel button on the overlay when no result has arrived.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.SceneManagement;

//======================================================================
public class ShopPopup : LorvitiaBasePopup
{
	public UITexture GuideCharaTex;
	public GameObject HomeBtnObj;
	public GameObject CloseBtnObj;
	public GameObject LoadingPopObj;
	public GameObject LoadCancelBtnObj;
	public UILabel[] Price;
	private JSONObject ItemJson;
	//array number 0 = Extra Large
	//array number 1 = Large
	//array number 2 = Middle
	//array number 3 = Small
	//array number 4 = Mini
	//array number 5 = 親愛度特別イベント(追加シナリオ)
	//array number 6 = 親愛度特別イベントCG(追加シナリオ＆特別ルート1への課金)
	//array number 7 = 親愛度特別エピソード(特別ルート2への課金)

	private string[] m_pKeys = new string[] {
		"heart_potion_extra_large",
		"heart_potion_large",
		"heart_potion_middle",
		"heart_potion_small",
		"heart_potion_mini",
		"c01a002.extra_senario_tier150",
		"c01a002.extra_senario_tier240",
		"c01a002.special_branch_tier120"
	};
		
	float time;
	bool time_flg;

	/// <summary>
	/// Paired with OnDisable, so the handlers are detached whenever the popup is disabled or
	/// destroyed.
	/// </summary>
	void OnEnable ()
	{
		AndroidPurchaseMng.Instance.PurchaseComplete += OnPurchaseComplete;
		AndroidPurchaseMng.Instance.PurchaseFailed += OnPurchaseFailed;
	}

	void OnDisable ()
	{
		AndroidPurchaseMng.Instance.PurchaseComplete -= OnPurchaseComplete;
		AndroidPurchaseMng.Instance.PurchaseFailed -= OnPurchaseFailed;
	}

	//-------------------------------------------------------
	protected override void Start ()
	{
		base.Start ();

		time = 0.0f;
		time_flg = false;

		if (LoadCancelBtnObj != null) {
			LoadCancelBtnObj.SetActive (false);
		}

		if (LoadingPopObj != null) {
			LoadingPopObj.SetActive (false);
		}


		// In the Home scene only the close button is shown, centred at y = -500. In other scenes
		// the home and close buttons sit side by side at x = -140 and x = 140.
		if (SceneManager.GetActiveScene ().name == "Home") {
			if (HomeBtnObj != null) {
				HomeBtnObj.SetActive (false);
			}
			if (CloseBtnObj != null) {
				CloseBtnObj.SetActive (true);
				CloseBtnObj.transform.localPosition = new Vector3 (0.0f, -500.0f, 0.0f);
			}
		} else {
			if (HomeBtnObj != null) {
				HomeBtnObj.SetActive (true);
			}
			if (CloseBtnObj != null) {
				CloseBtnObj.SetActive (true);
			}
			if (HomeBtnObj != null) {
				HomeBtnObj.transform.localPosition = new Vector3 (-140.0f, -500.0f, 0.0f);
			}
			if (CloseBtnObj != null) {
				CloseBtnObj.transform.localPosition = new Vector3 (140.0f, -500.0f, 0.0f);
			}
		}
		Dictionary<string, ProductData> Products = null;
		Products = AndroidPurchaseMng.ProductList;
	}

	// Update is called once per frame
	protected override void Update ()
	{
		base.Update ();
		// Frame time accumulates while time_flg is set. Once it reaches 30 seconds the flag is
		// cleared and the cancel button is shown, so the button appears once per started timer.
		if (time_flg) {
			if (time >= 30.0f) {
				time_flg = false;
				LoadCancelBtnObj.SetActive (true);
			} else {
				time = time + Time.deltaTime;
			}
		}
	}

	//----------------------------------------
	public void OnClickCloseBtn ()
	{
		m_pSoundMng.PlaySe (Alleren.Lib.SoundManager.eSe.Cancel);

		Close ();
	}

	//----------------------------------------
	public void OnClickHomeBtn ()
	{
		m_pSoundMng.PlaySe (Alleren.Lib.SoundManager.eSe.Cancel);
		GameDataManager.GameDatas.home_page_flg = true;

		// home_page_flg is set before the scene loads, so the home scene can read it.
		SceneManager.LoadScene ("home");
	}

	/// <summary>
	/// Each size button buys the key at its matching index of m_pKeys. This one uses index 0 and
	/// also starts the cancel timer.
	/// </summary>
	public void OnClickExLarge ()
	{
		LoadingPopObj.SetActive (true);

		time_flg = true;
		// buy the corresponding product (based on which button was clicked)
		AndroidPurchaseMng.Instance.BuyItem (m_pKeys [0]);
	}

	/// <summary>
	/// Uses index 1 of m_pKeys, and the remaining size buttons use indices 2 to 4 the same way.
	/// </summary>
	public void OnClickLarge ()
	{
		LoadingPopObj.SetActive (true);
		AndroidPurchaseMng.Instance.BuyItem (m_pKeys [1]);
	}

	public void OnClickMiddle ()
	{
		LoadingPopObj.SetActive (true);
		AndroidPurchaseMng.Instance.BuyItem (m_pKeys [2]);
	}

	public void OnClickSmall ()
	{
		LoadingPopObj.SetActive (true);
		AndroidPurchaseMng.Instance.BuyItem (m_pKeys [3]);
	}

	public void OnClickMini ()
	{
		LoadingPopObj.SetActive (true);
		AndroidPurchaseMng.Instance.BuyItem (m_pKeys [4]);
	}

	/// <summary>
	/// Only the overlay is hidden here; a purchase already started is not touched.
	/// </summary>
	public void OnCloseLoadBtn ()
	{
		LoadingPopObj.SetActive (false);
	}

	/// <summary>
	/// Called by the purchase manager, and only hides the overlay; this class does not credit
	/// items.
	/// </summary>
	private void OnPurchaseComplete ()
	{
		Debug.Log ("購入成功");
		LoadingPopObj.SetActive (false);
	
	}

	private void OnPurchaseFailed ()
	{
		Debug.Log ("購入失敗");
		LoadingPopObj.SetActive (false);
	}

}
