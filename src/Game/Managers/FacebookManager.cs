// Stands in for the Facebook SDK calls, which this tree does not hold: each event goes to the log.
using Garmerel.Utils;
using UnityEngine;

namespace Game.Managers
{
    public class FacebookManager : Singleton<FacebookManager>
    {
        public void ReportPurchase(decimal localizedPrice, string isoCurrencyCode)
        {
            Debug.LogFormat("Facebook: purchase {0} {1}", localizedPrice, isoCurrencyCode);
        }
    }
}
