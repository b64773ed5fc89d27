/*
 * Shows one purchasable bank entry and handles a two-step buy. Selecting it hides the buy section
 * on every selected item in the parent BankPanel, then shows its own. Buying hides it again,
 * stores the shown amount on the panel and starts a consumable purchase with the two stored ids.
 * SetRootController and SetInfo must run before any click, since the handlers read the panel and
 * the ids.
 */
using System;
using Game.UI;
using UnityEngine;
using UnityEngine.UI;

public class UIBankItem : MonoBehaviour {
    [HideInInspector] public bool isSelected;
    
    [SerializeField] private Text _titleLabel;
    [SerializeField] private Text _descriptionLabel;
    [SerializeField] private Text _amountLabel;
    [SerializeField] private Text _priceLabel;
    [SerializeField] private Image _img;
    [SerializeField] private Button _selectBtn;
    [SerializeField] private Button _buyBtn;
    [SerializeField] private Text _buyHintLabel;

    private BankPanel _bankPanel;
    private string _commonBankId;
    private string _serverBankId;

    private void Awake() {
        _selectBtn.onClick.AddListener(OnSelectBtnClick);
        _buyBtn.onClick.AddListener(OnBuyBtnClick);
    }

    /// <summary>
    /// Removes exactly the listeners added in Awake, so no click reaches a destroyed item.
    /// </summary>
    private void OnDestroy() {
        _selectBtn.onClick.RemoveListener(OnSelectBtnClick);
        _buyBtn.onClick.RemoveListener(OnBuyBtnClick);
    }

    private void OnSelectBtnClick() {
        for (int i = 0; i < _bankPanel.Items.Length; ++i) {
            if (_bankPanel.Items[i].isSelected) _bankPanel.Items[i].SetBuySectionState(false); 
        }
        SetBuySectionState(true);
    }

    private void OnBuyBtnClick() {
        SetBuySectionState(false);
        // The amount is parsed back from the label SetInfo filled, so that label must hold only
        // the integer or Convert.ToInt32 throws.
        _bankPanel.lastRequestAmount = Convert.ToInt32(_amountLabel.text);
        Garmerel.Utils.Singleton<PurchaserManager>.Instance.BuyConsumable(_commonBankId, _serverBankId);
    }

    public void SetBuySectionState(bool enable) {
        isSelected = enable;
        _buyHintLabel.gameObject.SetActive(enable);
        _buyBtn.gameObject.SetActive(enable);
    }

    public void SetRootController(BankPanel rootController) {
        _bankPanel = rootController;
    }

    public void SetInfo(string title, string description, int amount, string commonId, string serverBankId) {
        _titleLabel.text = title;
        _descriptionLabel.text = description;
        _amountLabel.text = amount.ToString();
        // The price label is filled only when the store controller exists; otherwise it keeps its
        // previous text.
        if (Garmerel.Utils.Singleton<PurchaserManager>.Instance.StoreController != null ) {
            _priceLabel.text = Garmerel.Utils.Singleton<PurchaserManager>.Instance.StoreController.products.WithID(commonId).metadata.localizedPriceString;
        }

        _commonBankId = commonId;
        _serverBankId = serverBankId;
    }

    public void SetImage(Sprite img) {
        _img.sprite = img;
        _img.SetNativeSize();
        
    }
}
