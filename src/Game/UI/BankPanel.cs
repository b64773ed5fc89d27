/*
 * Shows the bank's currency packs and credits purchases to the local balance. On load it
 * subscribes to purchase and billing events, then either fills the item slots from the remote bank
 * list or, if PurchaserManager has no store controller yet, asks it to initialize with that list.
 * A successful purchase response adds lastRequestAmount to LocalData's soft currency, so that
 * amount must be set before the response arrives. Push and pop animations come from the shared
 * Transition and are attached just before showing and hiding.
 */
using Game.Managers;
using Game.Network;
using Game.Network.RuntimeData;
using Game.User;
using Garmerel.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class BankPanel : Panel
    {
		[SerializeField] private Transform _itemPrefab;
		/// <summary>
		/// Filled by index from the remote bank list, so the bank list needs at least as many
		/// entries as there are slots.
		/// </summary>
		[SerializeField] private UIBankItem[] _items;

		/// <summary>
		/// Added to SoftCurrency when a success response arrives, so it must hold the requested
		/// amount before then; it starts at 0.
		/// </summary>
		[HideInInspector] public int lastRequestAmount = 0;

		[Header("Items images")]
		[SerializeField] private Sprite _credits1Img;
		[SerializeField] private Sprite _credits2Img;
		[SerializeField] private Sprite _credits3Img;
		[SerializeField] private Sprite _credits4Img;

		#region PanelAnimation
		[SerializeField] private Transition _uiTransition;
		#endregion

		public UIBankItem[] Items
		{
			get { return _items; }
		}

        protected override void OnLoad(params object[] options)
        {
			base.OnLoad(options);

			EventManager.OnPurchaseResponse += OnPurchaseResponse;
			EventManager.OnBillingInitialized += OnBillingInitialized;

			// Run once directly as well as on the event: with a controller the slots fill now, and
			// without one this call only starts initialization and the slots wait for a later
			// call.
			OnBillingInitialized();
			#region PanelAnimation
			_uiTransition.Initialize();
			// Attached to OnShow so PreInitPush runs before every push rather than once at load.
			OnShow += InitPushAnimation;
			#endregion
		}

        /// <summary>
        /// Removes the handlers added in OnLoad so EventManager stops calling into this panel once
        /// it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
			EventManager.OnPurchaseResponse -= OnPurchaseResponse;
			EventManager.OnBillingInitialized -= OnBillingInitialized;
        }

		#region PanelAnimation
		private void InitPushAnimation()
		{
			// Inject the function that we will need first and basic for creating animation
			_uiTransition.PreInitPush();
			PushAnimation = _uiTransition.Push;
		}

		public override void Hide()
		{
			// Add the function that we will need at popping for animation
			PopAnimation = _uiTransition.Pop;
			// PopAnimation is assigned before base.Hide so the pop transition is in place when
			// hiding starts.
			base.Hide();
		}
		#endregion

		private void OnPurchaseResponse(string data)
		{
			// Plain substring tests on the raw payload: text containing "response" counts as
			// success even if it also contains "error", and text with neither word is ignored.
			if (data.Contains("response"))
			{
				LocalData.Instance.SoftCurrency += lastRequestAmount;
				Debug.Log("Add currency to user");
			}
			else if (data.Contains("error"))
			{
				Debug.Log("Server purchase rejected");
			}
		}

		private void OnBillingInitialized()
		{
			var bank = RemoteMutableData.bankData.response.bank;
			// Without a store controller, no slot is filled here; initialization is requested with
			// the whole bank list.
			if (PurchaserManager.Instance.StoreController == null) {
					PurchaserManager.Instance.Init(RemoteMutableData.bankData.response.bank);
			}
			else {
				for (var i = 0; i < _items.Length; i++)
				{
                    _items[i].SetRootController(this);
                    // Slot i shows bank entry i, with an empty description and the numeric id
                    // passed as a string.
                    _items[i].SetInfo(bank[i].title, string.Empty, bank[i].amount, bank[i].commonId, bank[i].id.ToString());
					_items[i].SetImage(this.GetImageByCommonId(bank[i].commonId));
				}
			}
		}

		/// <summary>
		/// Maps the four known commonId values to their sprites; any other id, null included, falls
		/// back to the first credits image.
		/// </summary>
		private Sprite GetImageByCommonId(string id)
		{
			Sprite temp = null;
			switch (id)
			{
				case "CREDITS1":
					temp = _credits1Img;
					break;
				case "CREDITS2":
					temp = _credits2Img;
					break;
				case "CREDITS3":
					temp = _credits3Img;
					break;
				case "CREDITS4":
					temp = _credits4Img;
					break;
				default:
					temp = _credits1Img;
					break;
			}
			return temp;
		}
    }
}
