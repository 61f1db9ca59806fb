// Stand-in for the Chartboost SDK: the purchase report is printed, no network.
namespace ChartboostSDK
{
	public static class Chartboost
	{
		public static void trackInAppGooglePlayPurchaseEvent(string title, string description, string price, string currency, string productID, string purchaseData, string purchaseSignature)
		{
			UnityEngine.Debug.Log("[chartboost] purchase " + productID + " " + price + " " + currency);
		}
	}
}
