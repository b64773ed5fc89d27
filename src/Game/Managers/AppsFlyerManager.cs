// Stands in for the AppsFlyer SDK calls, which this tree does not hold: each event goes to the log.
using Garmerel.Native.Crossplatform;
using Garmerel.Utils;
using UnityEngine;

namespace Game.Managers
{
    public class AppsFlyerManager : Singleton<AppsFlyerManager>
    {
        public void SendUniqueIdGenerated()
        {
            Debug.Log("AppsFlyer: customer user id " + SharedPrefs.UniqueId);
        }

        public void SendRevenue(string sku, string localizedPriceString, string isoCurrencyCode)
        {
            Debug.LogFormat("AppsFlyer: af_purchase content_id {0} revenue {1} currency {2}", sku, localizedPriceString, isoCurrencyCode);
        }
    }
}
