// Stand-in for the Tapjoy SDK: the purchase report is printed, no network.
namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public static void TrackPurchase(string productId, string currencyCode, double price, string campaignId)
		{
			UnityEngine.Debug.Log("[tapjoy] purchase " + productId + " " + price + " " + currencyCode);
		}
	}
}
