// Stand-in for Prime31's Google IAB plug-in. The store answers through GoogleIABManager's events,
// one frame after each call, as the plug-in's manager object does: billing binds one second after
// init; the inventory holds every sku asked for; a purchase fails (not paid) unless a test has set
// TestPays; a consume succeeds only for a purchase that the stand-in made and has not consumed.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class GooglePurchase
	{
		public string packageName;
		public string orderId;
		public string productId;
		public string developerPayload;
		public long purchaseTime;
		public string purchaseToken;
		public string signature;

		public override string ToString() { return "<GooglePurchase> " + productId + " " + orderId; }
	}

	public class GoogleSkuInfo
	{
		public string title;
		public string price;
		public string type;
		public string description;
		public string productId;
		public string priceCurrencyCode;
		public long priceAmountMicros;
	}

	public static class GoogleIAB
	{
		/// <summary>Set only by a test: purchases then succeed. Nothing else sets it.</summary>
		public static bool TestPays { get; set; }

		static int s_sOrder;
		static readonly List<string> s_pOwned = new List<string>();

		public static void init(string publicKey) { GoogleIABManager.Later(1f, () => GoogleIABManager.billingSupportedEvent?.Invoke()); }

		public static void setAutoVerifySignatures(bool shouldVerify) { }

		public static void queryInventory(string[] skus)
		{
			var list = new List<GoogleSkuInfo>();
			foreach (string sku in skus)
			{
				list.Add(new GoogleSkuInfo { productId = sku, title = sku, description = sku, price = "$0.99", priceCurrencyCode = "USD", priceAmountMicros = 990000, type = "inapp" });
			}
			GoogleIABManager.Later(0f, () => GoogleIABManager.queryInventorySucceededEvent?.Invoke(new List<GooglePurchase>(), list));
		}

		public static void purchaseProduct(string sku)
		{
			if (!TestPays)
			{
				GoogleIABManager.Later(0f, () => GoogleIABManager.purchaseFailedEvent?.Invoke("not paid: the store stand-in takes no payment", 1));
				return;
			}
			s_pOwned.Add(sku);
			var p = new GooglePurchase { productId = sku, orderId = "TEST." + (++s_sOrder), purchaseToken = "token", packageName = Application.productName, purchaseTime = 0, signature = "test" };
			GoogleIABManager.Later(0f, () => GoogleIABManager.purchaseSucceededEvent?.Invoke(p));
		}

		public static void consumeProduct(string sku)
		{
			if (!s_pOwned.Remove(sku))
			{
				GoogleIABManager.Later(0f, () => GoogleIABManager.consumePurchaseFailedEvent?.Invoke("not owned: " + sku));
				return;
			}
			GoogleIABManager.Later(0f, () => GoogleIABManager.consumePurchaseSucceededEvent?.Invoke(new GooglePurchase { productId = sku }));
		}
	}

	/// <summary>The plug-in's manager object: it raises the store's answers as events.</summary>
	public class GoogleIABManager : MonoBehaviour
	{
		public static System.Action billingSupportedEvent;
		public static System.Action<string> billingNotSupportedEvent;
		public static System.Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static System.Action<string> queryInventoryFailedEvent;
		public static System.Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static System.Action<GooglePurchase> purchaseSucceededEvent;
		public static System.Action<string, int> purchaseFailedEvent;
		public static System.Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static System.Action<string> consumePurchaseFailedEvent;

		static GoogleIABManager s_pInstance;
		readonly List<KeyValuePair<float, System.Action>> m_pQueue = new List<KeyValuePair<float, System.Action>>();

		internal static void Later(float seconds, System.Action raise)
		{
			if (s_pInstance == null)
			{
				var go = new GameObject("GoogleIABManager");
				DontDestroyOnLoad(go);
				s_pInstance = go.AddComponent<GoogleIABManager>();
			}
			s_pInstance.m_pQueue.Add(new KeyValuePair<float, System.Action>(Time.time + seconds, raise));
		}

		void Update()
		{
			foreach (KeyValuePair<float, System.Action> e in m_pQueue.ToArray())
			{
				if (e.Key > Time.time) { continue; }
				m_pQueue.Remove(e);
				e.Value();
			}
		}
	}

	public static class Utils
	{
		public static void logObject(object obj) { Debug.Log(obj); }
	}
}
