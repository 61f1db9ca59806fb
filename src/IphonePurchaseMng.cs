using UnityEngine;
using UnityEngine.Advertisements;
using TapjoyUnity;	// metrics系
using ChartboostSDK;	// インストール率上げるために追加　ものによってはいらないかも

// iOSStoreKitバージョン
public class IphonePurchaseMng : MonoBehaviour {

}
