/*
 * One skin tile in the market. A click first closes every other tile's buy-confirm box. Then it
 * equips an owned skin, asks for confirmation when the player can afford an unowned skin, or opens
 * the bank when they cannot. Confirming records this tile as the MarketPanel's last request and
 * reports the purchase by skin id. Ownership and the current skin come from LocalData, labels come
 * from the remote locale, and SetRootController and SetInfo must run before any click.
 */
using Game.Managers;
using Game.Network.RuntimeData;
using Game.User;
using Garmerel.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UIMarketItem : MonoBehaviour
{
	[HideInInspector] public bool isSelected = false;
	public bool isUnlockSelected = false;
	[SerializeField] private Text _hintLabel;
	[SerializeField] private Text _priceLabel;
	[SerializeField] private Image _priceIcon;
	[SerializeField] private Image _img;
	[SerializeField] private LiteButton _selectBtn;
	/// <summary>
	/// Taken from the select button in Awake; this is the sprite switched among the normal, lock
	/// and selected states.
	/// </summary>
	private Image _backgroundImg;
	[SerializeField] private RectTransform _buyConfirmPanel;
	[SerializeField] private LiteButton _cancelSkinBtn;
	[SerializeField] private LiteButton _confirmSkinBtn;

	[Header("State sprites")]
	[SerializeField] private Sprite _normalState;
	[SerializeField] private Sprite _lockState;
	[SerializeField] private Sprite _selectedState;

    private MarketPanel _marketPanel;

    private int _price;

    public int Price
    {
        get { return _price; }
    }

    private int _skinId;

    public int SkinId
    {
        get { return _skinId; }
    }

    private Color _skinColor;

    public Color SkinColor
    {
        get { return _skinColor; }
    }

    /// <summary>
    /// Set by SetState when LocalData owns the skin and by SelectItem, never cleared here; once
    /// true, clicks take the equip path.
    /// </summary>
    private bool _isBuyed = false;

    private bool _isUnlocked;
	public bool IsUnlocked { 
		get {
			return _isUnlocked;
		}
	}
	#region UnityMethods

	private void Awake()
	{
		_backgroundImg = _selectBtn.GetComponent<Image>();
		_selectBtn.OnClick += OnSelectBtnClick;
		_cancelSkinBtn.OnClick += OnCancelSkinBtnClick;
		_confirmSkinBtn.OnClick += OnConfirmSkinBtnClick;

		_backgroundImg.sprite = _normalState;
	}

	private void OnDestroy()
	{
		_selectBtn.OnClick -= OnSelectBtnClick;
		_cancelSkinBtn.OnClick -= OnCancelSkinBtnClick;
		_confirmSkinBtn.OnClick -= OnConfirmSkinBtnClick;
	}
	#endregion

	private void OnCancelSkinBtnClick()
	{
		_buyConfirmPanel.gameObject.SetActive(false);
	}

	private void OnConfirmSkinBtnClick()
	{
		_buyConfirmPanel.gameObject.SetActive(false);
		_marketPanel.lastRequestItem = this;
		NetworkClientManager.Instance.ReportMarketBuy(_skinId.ToString());
	}

	private void OnSelectBtnClick()
	{
		// Compared by SkinId, not by reference, so tiles sharing this skin id keep their confirm
		// box open.
		for (int i = 0; i < _marketPanel.Items.Length; i++) {
			if (_marketPanel.Items[i].SkinId != _skinId) {
				_marketPanel.Items[i]._buyConfirmPanel.gameObject.SetActive(false);
			}
		}

		// After equipping, other bought tiles are reset to the bought label and normal sprite,
		// which drops their "current" look.
		if (_isBuyed) {
			SelectItem();

			for (int i = 0; i < _marketPanel.Items.Length; i++) {
				if (_marketPanel.Items[i].SkinId != _skinId && LocalData.Instance.Skins.Contains(_skinId) && _marketPanel.Items[i]._isBuyed) {
					_marketPanel.Items[i]._hintLabel.text       = RemoteMutableData.localeData.response.locale.marketBoughtLabel;
					_marketPanel.Items[i]._backgroundImg.sprite = _normalState;
				}
			}
		}
        else {
            // A click on the tile of the skin currently worn, when that tile is not marked bought,
            // does nothing.
            if (_skinId != LocalData.Instance.CurrentSkin)
            {
                // Affordability is tested before ownership, so an owned skin is equipped on this
                // path only if SoftCurrency covers its price; e.g. price 500 with 300 in hand
                // opens the bank.
                if (LocalData.Instance.SoftCurrency >= _price)
                {
                    if (LocalData.Instance.Skins.Contains(_skinId))
                    {
                        // has skin
                        LocalData.Instance.CurrentSkin = _skinId;
                        LocalData.Instance.SkinColor = _skinColor;
                    }
                    else
                    {
                        _buyConfirmPanel.gameObject.SetActive(true);
                    }
                }
                else
                {
                    _marketPanel.OpenBankPanel();
                }
            }
        }
    }

    public void SetBuySectionState(bool enable)
	{
		isSelected = enable;
	}

	public void SetUnlockSectionState(bool enable)
	{
		isUnlockSelected = enable;
	}

	public void SetRootController(MarketPanel rootController)
	{
		_marketPanel = rootController;
	}

	/// <summary>
	/// Price is stored by parsing the label text back. skinColor must be "r,g,b" with at least
	/// three integer parts, e.g. "255,128,0" gives that color at alpha 255; fewer parts or
	/// non-numbers throw.
	/// </summary>
	public void SetInfo(int price, int skinId, string skinColor)
	{
		_priceLabel.text = price.ToString();
		_skinId = skinId;
		_price = System.Convert.ToInt32(_priceLabel.text);

		var rgbString = skinColor.Split(',');
		_skinColor = Extensions.ToColor(System.Convert.ToInt32(rgbString[0]), System.Convert.ToInt32(rgbString[1]), System.Convert.ToInt32(rgbString[2]), 255);
	}

	public void SetImage(Sprite img)
	{
		_img.sprite = img;
		_img.SetNativeSize();
	}

	/// <summary>
	/// flag is the unlocked state. An owned skin that is not the current one first switches to the
	/// bought look. Then an unlocked, unbought tile gets the normal sprite, and a locked, unbought
	/// tile other than the current skin gets the lock sprite; a bought tile keeps its sprite.
	/// </summary>
	public void SetState(bool flag)
	{
		if (LocalData.Instance.Skins.Contains(_skinId) && _skinId != LocalData.Instance.CurrentSkin) {
			_backgroundImg.sprite = _normalState;
			_priceLabel.gameObject.SetActive(false);
			_priceIcon.gameObject.SetActive(false);
			_hintLabel.gameObject.SetActive(true);
			_hintLabel.text = RemoteMutableData.localeData.response.locale.marketBoughtLabel;
			_isBuyed = true;
		}

		_isUnlocked = flag;

		if (_isUnlocked && !_isBuyed) {
			_backgroundImg.sprite = _normalState;
		}
        else if (!_isBuyed && _skinId != LocalData.Instance.CurrentSkin) {
			_backgroundImg.sprite = _lockState;
		}
	}

	/// <summary>
	/// Equips and saves this skin in LocalData, then shows the current-skin label on the selected
	/// sprite; other tiles are reset by OnSelectBtnClick, not here.
	/// </summary>
	public void SelectItem()
	{
		LocalData.Instance.CurrentSkin = _skinId;
		LocalData.Instance.SkinColor = _skinColor;
		LocalData.Instance.Save();

		_priceLabel.gameObject.SetActive(false);
		_priceIcon.gameObject.SetActive(false);
		_backgroundImg.sprite = _selectedState;
		_hintLabel.text = RemoteMutableData.localeData.response.locale.marketCurrentLabel;
		_hintLabel.gameObject.SetActive(true);
		_isBuyed = true;
	}
}
