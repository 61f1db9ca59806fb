/*
 * Runs Google Play in-app billing through the Prime31 GoogleIAB plugin and reports each sale to
 * the game server, Tapjoy and Chartboost. Awake registers the single instance and starts billing.
 * Once billing is supported, the Android entries of the start-up JSON become ProductData records,
 * and the store query attaches SKU details to them. A purchase goes BuyItem, then
 * purchaseSucceededEvent posts the receipt, the server's success reply triggers consumption, and
 * consumePurchaseSucceededEvent grants the item. m_pProductId carries the product through every
 * step, so purchases are handled one at a time, with results signalled through PurchaseComplete
 * and PurchaseFailed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using TapjoyUnity;
using ChartboostSDK;

public class AndroidPurchaseMng : MonoBehaviour {
	
	/// <summary>
	/// Invoked after a consumed purchase has been granted, whatever the product type.
	/// </summary>
	public System.Action PurchaseComplete;
	/// <summary>
	/// Invoked when the inventory query fails, a consume fails, or a purchase fails with any
	/// response other than 7.
	/// </summary>
	public System.Action PurchaseFailed;
	
	// IDは[for Android]を確認する
	static string[] s_pProductIds = { "heart_potion_extra_large", "heart_potion_large", "heart_potion_middle", "heart_potion_small", "heart_potion_mini",	// Heart課金
														"c01a002.special_branch_tier120", "c01a002.special_branch_tier360",				// Special課金
														"c01a002.extra_senario_tier150", "c01a002.extra_senario_tier240", "c01a002.extra_senario_tier360" };	// Ex課金
	/// <summary>
	/// Product being bought or consumed: set by BuyItem, replaced by the first owned purchase after
	/// an inventory query, and read by every later step.
	/// </summary>
	private string m_pProductId = null;
	private string m_pOrderId = null;

	private static AndroidPurchaseMng s_pInstance = null;
	/// <summary>
	/// Product id to ProductData, rebuilt each time billing is reported supported; static so other
	/// classes can read it through ProductList.
	/// </summary>
	private static Dictionary<string, ProductData> s_pProductList;
	public static AndroidPurchaseMng Instance {
		get { return s_pInstance; }
	}
	public static string[] ProductIds {
		get { return s_pProductIds; }
	}
	public static Dictionary<string, ProductData> ProductList {
		get { return s_pProductList; }
	}

	/// <summary>
	/// The last Awake wins, since both statics are replaced, so only one of these components should
	/// exist. Billing is initialised here, before OnEnable subscribes to its events.
	/// </summary>
	void Awake ()
	{
		// 全局で持てるように自身を代入
		s_pInstance = this;
		s_pProductList = new Dictionary<string, ProductData>();

		GoogleIAB.init( "YOUR_GOOGLE_PLAY_LICENSE_KEY" );
		// 自動検証(一応な)
		GoogleIAB.setAutoVerifySignatures( true );
	}

	/// <summary>
	/// This only starts the store flow. The result arrives later in purchaseSucceededEvent or
	/// purchaseFailedEvent, and both rely on the m_pProductId stored here.
	/// </summary>
	public void BuyItem( string productId )
	{
		Debug.Log( "BuyItemName : " + productId );
		m_pProductId = productId;
		GoogleIAB.purchaseProduct( productId );
	}

	/// <summary>
	/// These are static plugin events, so OnDisable removes exactly these handlers; otherwise a
	/// disabled manager would still be called, and re-enabling would add them twice.
	/// </summary>
	void OnEnable()
	{
		// These events are fired immediately if the billing service is already bound.
		// If you get a bindingEvent(true or false) you can then call initiateBilling if you want.
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}


	void OnDisable()
	{
		GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}


	/// <summary>
	/// Rebuilds the product list from the start-up JSON, keeping only entries whose target is
	/// android, then queries the store. The query uses the fixed s_pProductIds rather than the ids
	/// read here, so only ids present in both lists get SKU details. start_up_json must already be
	/// loaded when billing binds.
	/// </summary>
	void billingSupportedEvent()
	{
		Debug.Log("billingSupportedEventが呼ばれた");
		// jsonから課金アイテムデータを取得
		JSONObject json = GameDataManager.start_up_json["app"]["item"];
		Debug.Log("Json[item]を表示\n" + json);

		// ProductData、ProductList初期化
		s_pProductList.Clear();
		ProductData data = null;
		// jsonを舐める
		foreach( JSONObject sItem in json.list )
		{
			// そのitemがAndroidのアイテムだったら
			if( sItem["target"].str == "android" )
			{
				// ProductDataへ読み込む
				data = new ProductData( sItem );
				// product_idが一致するものをProductListに含んでいなかったら
				if( !s_pProductList.ContainsKey( data.product_id ) )
				{
					// ProductListに追加
					s_pProductList.Add( data.product_id, data );
					Debug.Log("s_pProductListをaddした\n" + "pData.product_id : " + data.product_id + "\npData : " + data);
				}
				else
				{
					// ProductListのproduct_idのProductDataを代入
					s_pProductList[ data.product_id ] = data;
					// A repeated product_id replaces the stored entry, so when two android rows
					// share an id, the later row is kept.
					Debug.Log("s_pProductListを代入した\n" + "pData.product_id : " + data.product_id + "\npData : " + data);
				}
			}
		}
		// Googleへの問い合わせ
		QueryInventory( s_pProductIds );
	}

	/// <summary>
	/// Handles only the reply to the user_purchase receipt post. Consumption happens only on status
	/// "0". Any other reply, or none, leaves the purchase owned and unconsumed, and raises no
	/// failure event.
	/// </summary>
	void OnServerRequestCallback( ServerRequest.eApi api, JSONObject json )
	{
		if( api != ServerRequest.eApi.user_purchase ) { return; }

		// アイテムの消費
		if( json != null && json[ "status" ].str == "0" )
		{
			// 課金サーバーに消費する
			GoogleIAB.consumeProduct( m_pProductId );
		}
	}

	/// <summary>
	/// Consumes whatever m_pProductId holds, for example the owned purchase found by the last
	/// inventory query.
	/// </summary>
	public void Consume()
	{
		GoogleIAB.consumeProduct( m_pProductId );
	}

	void billingNotSupportedEvent( string error )
	{
		Debug.Log( "billingNotSupportedEventのエラー: " + error );
	}

	public void QueryInventory( string[] productIds )
	{
		GoogleIAB.queryInventory( productIds );
	}

	/// <summary>
	/// Copies store SKU details onto the records built from JSON. SKUs without a record are
	/// ignored. Records the store did not return keep a null sku, but purchaseSucceededEvent needs
	/// it set.
	/// </summary>
	void queryInventorySucceededEvent( List<GooglePurchase> purchases,  List<GoogleSkuInfo> skus )
	{
		Debug.Log( string.Format( "queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count ) );
		Prime31.Utils.logObject( purchases );
		Prime31.Utils.logObject( skus );
		foreach( GoogleSkuInfo sku in skus )
		{
			Debug.Log( "s_pProductList.ContainsKey(" + sku.productId + ")の中身\nがあるか : " + s_pProductList.ContainsKey( sku.productId ) );
			if( s_pProductList.ContainsKey( sku.productId ) )
			{
				Debug.Log( "s_pProductList[sku.productId].skuのskuをupdate\n" + s_pProductList[ sku.productId ].sku );
				s_pProductList[ sku.productId ].sku = sku;
			}
		}
		// Owned, unconsumed purchases show up here. Only purchases[0] becomes m_pProductId, so
		// Consume can finish that one.
		if ( purchases.Count > 0 && skus.Count > 0 )
		{
			foreach( GooglePurchase purchase in purchases )
			{
				Debug.Log( purchase.ToString() );
			}
			m_pProductId = purchases[ 0 ].productId;
		}
	}

	void queryInventoryFailedEvent( string error )
	{
		Debug.Log( "queryInventoryFailedEvent: " + error );
		if( PurchaseFailed != null ) { PurchaseFailed(); }
	}

	void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
	{
		Debug.Log( "purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature );
	}

	/// <summary>
	/// Sends the receipt to the server and records the sale with the trackers. Consumption waits
	/// for the server reply in OnServerRequestCallback. m_pProductId must be a key of ProductList
	/// with its sku filled in, or the lookups below throw.
	/// </summary>
	void purchaseSucceededEvent( GooglePurchase purchase )
	{
		Debug.Log( "purchaseSucceededEvent: " + purchase );
		m_pOrderId=purchase.orderId;
		var oss=new GameObject("pay_request");
		var req=oss.AddComponent<ServerRequest>();
		req.ApiCallback+=OnServerRequestCallback;
		WWWForm form=new WWWForm();
		form.AddField("uid",GameDataManager.GameDatas.user_id);
		form.AddField("language",GameDataManager.GameDatas != null ? GameDataManager.GameDatas.select_lang: "en");
		form.AddField("os",SystemInfo.operatingSystem);
		form.AddField("app_id",GameDataManager.GameDatas.app_number);
		form.AddField("version",Application.version);
		Debug.Log("order_id= "+purchase.orderId);
		// A missing receipt field is sent as the text "null", so the server always receives every
		// key.
		if(purchase.orderId!=null){
			form.AddField("order_id",purchase.orderId);
		}else{
			form.AddField("order_id","null");
		}
		Debug.Log("purchase_token= "+purchase.purchaseToken);
		if(purchase.purchaseToken!=null){
			form.AddField("purchase_token",purchase.purchaseToken);
		}else{
			form.AddField("purchase_token","null");
		}
		Debug.Log("purchase_time= "+purchase.purchaseTime);
		if(purchase.purchaseTime!=null){
			form.AddField("purchase_time",purchase.purchaseTime.ToString());
		}else{
			form.AddField("purchase_time","null");
		}

		Debug.Log("package_name= "+purchase.packageName);
		if(purchase.packageName!=null){
			form.AddField("package_name",purchase.packageName);
		}else{
			form.AddField("package_name","null");
		}
		Debug.Log("developer_pay_load= "+purchase.developerPayload);
		if(purchase.developerPayload!=null){
			form.AddField("developer_pay_load",purchase.developerPayload);
		}else{
			form.AddField("developer_pay_load","null");
		}
		Debug.Log("signature= "+purchase.signature);
		if(purchase.signature!=null){
			form.AddField("signature",purchase.signature);
		}else{
			form.AddField("signature","null");	
		}
		Debug.Log("purchase_product_id= "+purchase.productId);
		if(purchase.productId!=null){
			form.AddField("purchase_product_id",purchase.productId);
		}else{
			form.AddField("purchase_product_id","null");
		}
		form.AddField("title",ProductList[m_pProductId].sku.title);
		form.AddField("description",ProductList[m_pProductId].sku.description);
		form.AddField("product_id",ProductList[m_pProductId].sku.productId);
		form.AddField("price",ProductList[m_pProductId].sku.price);
		form.AddField("price_currency_code",ProductList[m_pProductId].sku.priceCurrencyCode);
		form.AddField("price_amount_micros",ProductList[m_pProductId].sku.priceAmountMicros.ToString());
		form.AddField("type",ProductList[m_pProductId].sku.type);
		req.SetParam( ServerRequest.eApi.user_purchase,form,
												true,	// use version set GameDataManager.cs
												true,	// if not connect internet  then return the last data
												false,	// not use check should connect internet
												true,  // use loding
												0 ); 
		// TapJoy計測
		// OutPut : productId , currencyCode , price
		string temp = ProductList[m_pProductId].sku.price.Remove(0, 1);
		// The price text loses its first character before parsing: "$0.99" becomes "0.99", which
		// parses to 0.99. Any text that is not a plain number after that first character makes
		// double.Parse throw.
		double price = double.Parse (temp);
		Debug.LogFormat ("TapJoy : {0} , {1} , {2} , null", ProductList[m_pProductId].sku.productId, ProductList[m_pProductId].sku.priceCurrencyCode, price);
		Tapjoy.TrackPurchase (ProductList[m_pProductId].sku.productId, ProductList[m_pProductId].sku.priceCurrencyCode, price, null);

		// ChartBoost計測
		Debug.LogFormat("ChartBoost : {0} , {1} , {2} , {3} , {4} , {5} , {6}", ProductList[m_pProductId].sku.title, ProductList[m_pProductId].sku.description,
																										   ProductList[m_pProductId].sku.price, ProductList[m_pProductId].sku.priceCurrencyCode,
																										   ProductList[m_pProductId].sku.productId, purchase.orderId, purchase.signature);
		Chartboost.trackInAppGooglePlayPurchaseEvent (ProductList[m_pProductId].sku.title, ProductList[m_pProductId].sku.description,
		                                               ProductList[m_pProductId].sku.price, ProductList[m_pProductId].sku.priceCurrencyCode,
		                                               ProductList[m_pProductId].sku.productId, purchase.orderId, purchase.signature);
	}

	/// <summary>
	/// Response 7 is not reported as a failure. The product in m_pProductId is consumed instead,
	/// and a successful consume grants it through consumePurchaseSucceededEvent.
	/// </summary>
	void purchaseFailedEvent( string result, int response )
	{
		Debug.Log( "purchaseFailedEvent: " + result );
		if( response == 7 )
		{
			Debug.Log( m_pProductId + "を消費する" );
			GoogleIAB.consumeProduct( m_pProductId );
		}
		else
		{
			if( PurchaseFailed != null ) { PurchaseFailed(); }
		}
	}

	/// <summary>
	/// Looks the product up by the purchase's own id, not by m_pProductId. recovery_value is parsed
	/// before the switch, so it must be integer text for every type. Each listed type reports
	/// completion to the server and raises PurchaseComplete; an unlisted type does neither.
	/// </summary>
	void consumePurchaseSucceededEvent( GooglePurchase purchase )
	{
		Debug.Log( "consumePurchaseSucceededEvent: " + purchase );

		ProductData pData = s_pProductList[ purchase.productId ];
		Debug.Log( "s_pProductList[purchase.productId]を`roductData pDataへ追加\n" + s_pProductList[ purchase.productId ].ToString() );

		// 回復量を取得
		int value = int.Parse( pData.recovery_value );

		Debug.Log( "product_type : " + pData.product_type );
		switch( pData.product_type )
		{
			// 行動力回復
			case ProductData.ProductType.heart:
				{
					Debug.Log( "heart : ここまでくれば後少し" );
					// 行動力回復
					GameDataManager.RecoveryStamina( value );
					UserPurchaseComplete();

					// Popupのメッセージ内容を生成
					string message = value.ToString() + GameDataManager.start_up_json[ "app" ][ "lang" ][ GameDataManager.GameDatas.select_lang ][ "label_shop_after_purchase" ].str;
					// The message is the recovery amount followed by the localised label. Unescape
					// turns escape sequences stored in the JSON text, such as \n, into real
					// characters.
					message = System.Text.RegularExpressions.Regex.Unescape( message );
					Hashtable hash = new Hashtable();
					hash.Add( "message_text", message );
					// Popup
					PopupController.CallPopup( PopupController.ePopup.MessagePopup, hash, null );

					// 課金成功を伝える
					if( PurchaseComplete != null ) { PurchaseComplete(); }
				}
				break;
			// セレクトストーリー購入(支線)
			case ProductData.ProductType.special_branch:
				{
					// For the three story types nothing is granted in this method; they only
					// report completion and raise PurchaseComplete.
					Debug.Log( "Special : ここまでくれば後少し\n" + ( PurchaseComplete != null ) );
					// 解放
					UserPurchaseComplete();
					// ゲームへ戻る(Storyを次にすすめる)
					if( PurchaseComplete != null ) { PurchaseComplete(); }
				}
				break;
			// セレクトルート購入(ルート選択)
			case ProductData.ProductType.special_route_branch:
				{
					Debug.Log( "SpecialRoute : ここまでくれば後少し\n" + ( PurchaseComplete != null ) );
					// 解放
					UserPurchaseComplete();
					// ゲームへ戻る(Storyを次にすすめる)
					if( PurchaseComplete != null ) { PurchaseComplete(); }
				}
				break;
			// エクストラストーリー購入
			case ProductData.ProductType.extra_senario:
				{
					Debug.Log( "Ex :ここまでくれば後少し\n" + ( PurchaseComplete != null ) );
					// 解放
					UserPurchaseComplete();
					// ゲームへ戻る(Storyを次にすすめる)
					if( PurchaseComplete != null ) { PurchaseComplete(); }
				}
				break;
		}
	}

	// アイテムの開封(課金成功報告)
	private void UserPurchaseComplete()
	{
		// Tells the server, via user_purchase_complete, that a purchase was granted, using the
		// order id saved in purchaseSucceededEvent. No callback is attached, so the reply is not
		// handled.
		Debug.Log( "消費したよ通信" );
		GameObject sOss = new GameObject( "USER_PURCHASE_COMPLETE" );
		ServerRequest sReq = sOss.AddComponent< ServerRequest >();
		WWWForm sForm = new WWWForm();
		Debug.Log( "m_pOrderId= " + m_pOrderId );
		if( m_pOrderId != null )
		{
			sForm.AddField( "order_id", m_pOrderId );
		}
		else
		{
			sForm.AddField( "order_id", "null" );
		}
		sForm.AddField( "uid", GameDataManager.GameDatas.user_id );
		sForm.AddField( "language", GameDataManager.GameDatas.select_lang );
		sForm.AddField( "os", SystemInfo.operatingSystem );
		sForm.AddField( "app_id", GameDataManager.GameDatas.app_number );
		sForm.AddField( "version", Application.version );
		sReq.SetParam( ServerRequest.eApi.user_purchase_complete,
																 sForm,
																 true,	// use version set GameDataManager.cs
																 true,	// if not connect internet  then return the last data
																 false,	// not use check should connect internet
																 true, // use loding
																 0 );	
	}

	/// <summary>
	/// After a failed consume the purchase stays owned, so Consume or the response-7 path can
	/// consume it later.
	/// </summary>
	void consumePurchaseFailedEvent( string error )
	{
		Debug.Log( "consumePurchaseFailedEvent: " + error );
		if( PurchaseFailed != null ) { PurchaseFailed(); }
	}

}
