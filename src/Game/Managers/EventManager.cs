/*
 * Central hub of static events. Other code raises an event through the singleton's matching Call
 * method, and listeners subscribe to the static event directly. Server replies are passed on as
 * raw JSON text, and each listener parses them itself. Every Call method uses a null-conditional
 * invoke, so raising an event that has no subscribers does nothing. The back key is polled once
 * per frame in Update.
 */
using System;
using Garmerel.Utils;
using UnityEngine;
using Utils.Delegates.Shared;

namespace Game.Managers
{
    /// <summary>
    /// Event hub: the events are static, so listeners subscribe without the instance; each Call
    /// method raises its event. Escape (the Android back key) is raised from Update.
    /// </summary>
    public class EventManager : Singleton<EventManager>
    {
        /// <summary>
        /// These events are static, so they outlive the singleton and scene loads. A destroyed
        /// subscriber that does not unsubscribe stays referenced and keeps being called.
        /// </summary>
        public static event Action<string> OnAuthorizeResponse;
        public static event Action<string> OnPurchaseResponse;
        public static event Action<string> OnMarketBuyResponse;
        public static event Action<string> OnStatsResponse;
        public static event Action<string> OnTopHundredResponse;
        public static event Action<string> OnDailyQuestCompleteResponse;
        public static event Action<string> OnTutorialCompleteResponse;
        public static event VoidDelegate OnBillingInitialized;
        public static event VoidDelegate OnChangeSkinStart;
        public static event VoidDelegate OnChangeSkinEnd;
        public static event BoolDelegate OnDailyQuestsFlagChanged;
        public static event VoidDelegate OnEscapeDown;
        public static event VoidDelegate OnLeftTurnCompleted;
        public static event VoidDelegate OnRightTurnCompleted;
        public static event VoidDelegate OnPlayerStartAccelerate;
        public static event VoidDelegate OnTutorialStartExecute;
        public static event VoidDelegate OnPingReceived;
        public static event VoidDelegate OnTickOrSyncReceived;
        public static event Action<int> OnSoftCurrencyChanged;
        public static event Action<float> OnRatingChanged;

        /// <summary>
        /// Runs only while this component is active and enabled. GetKeyDown is true only on the
        /// frame of the press, so each press raises OnEscapeDown once.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnEscapeDown?.Invoke();
            }
        }

        /// <summary>
        /// Raises the event synchronously on the caller's thread, so every listener has run before
        /// this returns.
        /// </summary>
        public void CallOnAuthorizeHandler(string json)
        {
            OnAuthorizeResponse?.Invoke(json);
        }

        public void CallOnPurchaseHandler(string json)
        {
            OnPurchaseResponse?.Invoke(json);
        }

        public void CallOnMarketBuyHandler(string json)
        {
            OnMarketBuyResponse?.Invoke(json);
        }

        public void CallStatsHandler(string json)
        {
            OnStatsResponse?.Invoke(json);
        }

        public void CallTopHundredHandler(string json)
        {
            OnTopHundredResponse?.Invoke(json);
        }

        public void CallDailyQuestCompleteHandler(string json)
        {
            OnDailyQuestCompleteResponse?.Invoke(json);
        }

        public void CallTutorialCompleteHandler(string json)
        {
            OnTutorialCompleteResponse?.Invoke(json);
        }

        public void CallOnBillingInitialized()
        {
            OnBillingInitialized?.Invoke();
        }

        public void CallOnChangeSkinStart()
        {
            OnChangeSkinStart?.Invoke();
        }

        public void CallOnChangeSkinEnd()
        {
            OnChangeSkinEnd?.Invoke();
        }

        /// <summary>
        /// Raised on every set of LocalData.DailyQuestsAvailable, even when the value does not
        /// change.
        /// </summary>
        public void CallOnDailyQuestsFlagChanged(bool value)
        {
            OnDailyQuestsFlagChanged?.Invoke(value);
        }

        public void CallOnLeftTurnCompleted()
        {
            OnLeftTurnCompleted?.Invoke();
        }

        public void CallOnRightTurnCompleted()
        {
            OnRightTurnCompleted?.Invoke();
        }

        public void CallOnPlayerStartAccelerate()
        {
            OnPlayerStartAccelerate?.Invoke();
        }

        public void CallOnTutorialStartExecute()
        {
            OnTutorialStartExecute?.Invoke();
        }

        public void CallOnPingReceived()
        {
            OnPingReceived?.Invoke();
        }

        public void CallOnTickOrSyncReceived()
        {
            OnTickOrSyncReceived?.Invoke();
        }

        /// <summary>
        /// LocalData's currency setter passes the new total here, not the difference.
        /// </summary>
        public void CallOnSoftCurrencyChanged(int value)
        {
            OnSoftCurrencyChanged?.Invoke(value);
        }

        public void CallOnRatingChanged(float value)
        {
            OnRatingChanged?.Invoke(value);
        }
    }
}
