/*
 * Drives a lobby screen where the player enters a nickname, picks a ball colour, browses ball
 * skins, buys or equips them, and starts a game or opens the quest panel. OnLoad receives the
 * showcase renderers and particle system, wires every button and creates the quest panel.
 * RefreshSkinsItems then has to fill the skin tables before the panel is shown or browsed, because
 * the show animation and the skin arrows read them. ShowPrevSkin and ShowNextSkin move
 * _currentSkinIndex through market order and set a MarketItem in _lastRequestItem. Buy
 * confirmation sends that item to the server, and OnMarketBuyResponse applies the result to
 * LocalData and the unlocked-skin table.
 */
using DG.Tweening;
using Game.Managers;
using Game.Network.RuntimeData;
using Game.Network.SerializableData;
using Game.UI;
using Game.User;
using Garmerel.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LobbyPanelOld : Panel
{
    [SerializeField] private Text _nameHintLabel;
    [SerializeField] private InputField _nicknameInput;
    [SerializeField] private Text _nicknamePlaceholder;
    [SerializeField] private Color _nicknameHintColor;
    [SerializeField] private LiteButton _playBtn;
    [SerializeField] private LiteButton _questBtn;
    [SerializeField] private Button _marketBtn;
    [SerializeField] private ColorPicker _colorPicker;
    [SerializeField] private GameObject _colorBoxContainer;
    [SerializeField] private LiteButton _lArrow;
    [SerializeField] private LiteButton _rArrow;
    [SerializeField] private Image _showcaseBorder;
    [SerializeField] private Color _selectedBorderColor;

    /// <summary>
    /// Captured from the border's authored colour in OnLoad before it is overwritten, so that skins
    /// which are not equipped can return to it.
    /// </summary>
    private Color _normalBorderColor;

    [Header("Buy menu")]
    [SerializeField] private LiteButton _buySkinBtn;
    [SerializeField] private LiteButton _selectSkinBtn;
    [SerializeField] private RectTransform _buyConfirmPanel;
    [SerializeField] private LiteButton _cancelSkinBtn;
    [SerializeField] private LiteButton _confirmSkinBtn;
    [SerializeField] private Text _skinPriceLabel;
    [SerializeField] private Text _skinPrice2Label;
    [SerializeField] private Color _skinPriceUnavailableColor;

    /// <summary>
    /// Captured from the price label's authored colour in OnLoad, so an affordable price can be
    /// shown again after it was tinted as unavailable.
    /// </summary>
    private Color _skinPriceNormalColor;

    [SerializeField] Text _currentHintLabel;
    [SerializeField] Text _skinHintLabel;
    [SerializeField] Text _colorHintLabel;
    [SerializeField] RectTransform _rendererTexGo;

    [Header("Animation")]
    [SerializeField] private RectTransform _leftPanel;
    [SerializeField] private RectTransform _rightPanel;
    private UIMenuController _uiMenuController;
    private UIBarItem _topMiddleItem;
    private UIBarItem _topRightItem;
    private Renderer _ballRenderer;
    private Renderer _fakeTrailRenderer;
    /// <summary>
    /// Skins the player owns, keyed by skin id. Membership in this table decides whether the
    /// showcase offers Select or Buy.
    /// </summary>
    private Dictionary<int, Material> _availableSkins;
    private Dictionary<int, Material> _allSkins;
    /// <summary>
    /// _availableSkinsIndex is not written in this class. _allSkinsIndex lists skin ids in market
    /// order, and _currentSkinIndex is a position in it, not a skin id.
    /// </summary>
    private int[] _availableSkinsIndex;
    private int[] _allSkinsIndex;
    private int _currentSkinIndex;
    private Panel _marketPanel;
    private Color _userColor;
    private MarketLibData[] _marketLib;
    /// <summary>
    /// The pending purchase. It is set whenever a locked skin is shown, and it is read by the buy,
    /// confirm and server-response handlers.
    /// </summary>
    private MarketItem _lastRequestItem;
    private Panel _questPanel;
    private ParticleSystem _backgroundParticle;
    /// <summary>
    /// The authored X positions captured in OnLoad. They are the end points every push animation
    /// slides the widgets back to.
    /// </summary>
    private float _targetSkinHintX;
    private float _targetRendererTexX;
    private float _targetColorHintX;
    private RectTransform _colorPickerTransform;
    private float _targetColorPickerX;
    private float _targetNameHintX;
    private RectTransform _nicknameInputTransform;
    private float _targetNameInputX;
    private float _targetPlayBtnX;
    private float _targetQuestBtnX;
    private float _targetLeftPanelX;
    private float _targetRightPanelX;

    /// <summary>
    /// options must hold, in this order, the ball Renderer, the trail Renderer and the background
    /// ParticleSystem. The casts throw if the order or types differ.
    /// </summary>
    protected override void OnLoad(params object[] options)
    {
        base.OnLoad(options);

        _uiMenuController = FindObjectOfType<UIMenuController>();

        // This event is accessed through the type name, not an instance, so the subscription is
        // removed in OnDestroy rather than OnClose. That keeps the event from reaching a destroyed
        // panel.
        EventManager.OnMarketBuyResponse += OnMarketBuyResponse;

        _ballRenderer = (Renderer)options[0];
        _fakeTrailRenderer = (Renderer)options[1];
        _backgroundParticle = (ParticleSystem)options[2];
        
        _playBtn.OnClick += OnPlayBtnClick;
        _questBtn.OnClick += OnQuestBtnClick;
        _marketBtn.onClick.AddListener(OnMarketBtnClick);
        _lArrow.OnClick += OnLArrowClick;
        _rArrow.OnClick += OnRArrowClick;
        _buySkinBtn.OnClick += OnBuySkinBtnClick;
        _selectSkinBtn.OnClick += OnSelectSkinBtnClick;
        _cancelSkinBtn.OnClick += OnCancelSkinBtnClick;
        _confirmSkinBtn.OnClick += OnConfirmSkinBtnClick;
        _colorPicker.onValueChanged.AddListener(OnColorPickerChanged);
        
        _nicknameInput.text = LocalData.Instance.Nickname;

        _skinPriceNormalColor = _skinPriceLabel.color;
        // The authored colour is stored first, then the border starts as selected, because the
        // skin shown at load is the equipped one.
        _normalBorderColor = _showcaseBorder.color;
        _showcaseBorder.color = _selectedBorderColor;

        _topMiddleItem = NavigationController.navigationBar.GetItem(1);
        _topRightItem = NavigationController.navigationBar.GetItem(3);

        // These reads must run before InitPushAnimation first moves the widgets, or the start
        // positions would be recorded as targets.
        _targetSkinHintX = _skinHintLabel.rectTransform.anchoredPosition.x;
        _targetRendererTexX = _rendererTexGo.anchoredPosition.x;
        _targetColorHintX = _colorHintLabel.rectTransform.anchoredPosition.x;
        _colorPickerTransform = _colorPicker.GetComponent<RectTransform>();
        _targetColorPickerX = _colorPickerTransform.anchoredPosition.x;
        _targetNameHintX = _nameHintLabel.rectTransform.anchoredPosition.x;
        _nicknameInputTransform = _nicknameInput.GetComponent<RectTransform>();
        _targetNameInputX = _nicknameInputTransform.anchoredPosition.x;
        _targetPlayBtnX = _playBtn.RectTransform.anchoredPosition.x;
        _targetQuestBtnX = _questBtn.RectTransform.anchoredPosition.x;
        _targetLeftPanelX = _leftPanel.anchoredPosition.x;
        _targetRightPanelX = _rightPanel.anchoredPosition.x;
        
        // The push sequence is rebuilt on each show, because the widgets have to be reset to their
        // start positions every time.
        OnShow += InitPushAnimation;

        // The quest panel is created and loaded once, with this panel as its Root. Each time it
        // shows, it narrows the navigation bar to items 3 and 4.
        _questPanel = Singleton<UIManager>.Instance.Init("QuestPanel", "Canvas") as Panel;
        _questPanel.OnShow += () =>
        {
            NavigationController.navigationBar.SetAvailableItems(new int[] { 3, 4 });
        };
        _questPanel.Root = this;
        _questPanel.Load();
    }

    private void OnDestroy()
    {
        EventManager.OnMarketBuyResponse -= OnMarketBuyResponse;
    }

    private void InitPushAnimation()
    {
        // Reads _allSkinsIndex, so RefreshSkinsItems must already have run. Select is hidden when
        // the showcased skin is the equipped one.
        _selectSkinBtn.gameObject.SetActive(LocalData.Instance.CurrentSkin != _allSkinsIndex[_currentSkinIndex]);

        _leftPanel.anchoredPosition = new Vector2(_targetLeftPanelX, _leftPanel.anchoredPosition.y);
        _rightPanel.anchoredPosition = new Vector2(_targetRightPanelX, _rightPanel.anchoredPosition.y);

        // The two top bar items are placed at Y 200 and the content widgets at fixed large X
        // values. The tweens below then slide each one back to its stored position.
        _topMiddleItem.ParentTransform.anchoredPosition = new Vector2(_topMiddleItem.StartParentPosition.x, 200);
        _topRightItem.ParentTransform.anchoredPosition = new Vector2(_topRightItem.StartParentPosition.x, 200);

        _skinHintLabel.rectTransform.anchoredPosition = new Vector2(2200, _skinHintLabel.rectTransform.anchoredPosition.y);
        _rendererTexGo.anchoredPosition = new Vector2(2200, _rendererTexGo.anchoredPosition.y);
        _colorHintLabel.rectTransform.anchoredPosition = new Vector2(2040, _colorHintLabel.rectTransform.anchoredPosition.y);
        _colorPickerTransform.anchoredPosition = new Vector2(2645, _colorPickerTransform.anchoredPosition.y);

        _nameHintLabel.rectTransform.anchoredPosition = new Vector2(2300, _nameHintLabel.rectTransform.anchoredPosition.y);
        _nicknameInputTransform.anchoredPosition = new Vector2(2300, _nicknameInputTransform.anchoredPosition.y);
        _questBtn.RectTransform.anchoredPosition = new Vector2(2300, _questBtn.RectTransform.anchoredPosition.y);
        _playBtn.RectTransform.anchoredPosition = new Vector2(2300, _playBtn.RectTransform.anchoredPosition.y);

        // Append chains the eight 0.1 s tweens one after another, so s.Duration() is 0.8. The two
        // Insert calls at time 0 then move the bar items down over 0.4 s while the first half of
        // the chain plays.
        Sequence s = DOTween.Sequence();
        s.Append(_skinHintLabel.rectTransform.DOAnchorPosX(_targetSkinHintX, 0.1f));
        s.Append(_rendererTexGo.DOAnchorPosX(_targetRendererTexX, 0.1f));
        s.Append(_colorHintLabel.rectTransform.DOAnchorPosX(_targetColorHintX, 0.1f));
        s.Append(_colorPickerTransform.DOAnchorPosX(_targetColorPickerX, 0.1f));
        s.Append(_nameHintLabel.rectTransform.DOAnchorPosX(_targetNameHintX, 0.1f));
        s.Append(_nicknameInputTransform.DOAnchorPosX(_targetNameInputX, 0.1f));
        s.Append(_questBtn.RectTransform.DOAnchorPosX(_targetQuestBtnX, 0.1f));
        s.Append(_playBtn.RectTransform.DOAnchorPosX(_targetPlayBtnX, 0.1f));

        s.Insert(0, _topMiddleItem.ParentTransform.DOAnchorPosY(_topMiddleItem.StartParentPosition.y, s.Duration() / 2));
        s.Insert(0, _topRightItem.ParentTransform.DOAnchorPosY(_topRightItem.StartParentPosition.y, s.Duration() / 2));

        PushAnimation = s;
    }

    /// <summary>
    /// The colour is written back to LocalData before the panel leaves, so a picker change is kept
    /// even without pressing Play. It is not saved to disk here.
    /// </summary>
    public override void Hide()
    {
        LocalData.Instance.SkinColor = _userColor;

        // All four tweens start at time 0 and last 0.4 s, so the side panels move to X -2600 and
        // the bar items to Y 200 together. The sequence is built before base.Hide runs.
        Sequence s = DOTween.Sequence();
        s.Insert(0, _leftPanel.DOAnchorPosX(-2600, 0.4f));
        s.Insert(0, _rightPanel.DOAnchorPosX(-2600, 0.4f));
        s.Insert(0, _topMiddleItem.ParentTransform.DOAnchorPosY(200, 0.4f));
        s.Insert(0, _topRightItem.ParentTransform.DOAnchorPosY(200, 0.4f));
        PopAnimation = s;

        base.Hide();
    }

    /// <summary>
    /// Removes only the button and picker handlers. The market response subscription stays until
    /// OnDestroy.
    /// </summary>
    protected override void OnClose()
    {
        base.OnClose();
        _playBtn.OnClick -= OnPlayBtnClick;
        _questBtn.OnClick -= OnQuestBtnClick;
        _marketBtn.onClick.RemoveListener(OnMarketBtnClick);
        _lArrow.OnClick -= OnLArrowClick;
        _rArrow.OnClick -= OnRArrowClick;
        _buySkinBtn.OnClick -= OnBuySkinBtnClick;
        _selectSkinBtn.OnClick -= OnSelectSkinBtnClick;
        _cancelSkinBtn.OnClick -= OnCancelSkinBtnClick;
        _confirmSkinBtn.OnClick -= OnConfirmSkinBtnClick;
        _colorPicker.onValueChanged.RemoveListener(OnColorPickerChanged);
    }

    /// <summary>
    /// A non-empty nickname is stored in LocalData and under the PlayerPrefs key "nickname", and
    /// LocalData is saved before the server join is requested. An empty one only plays the
    /// placeholder hint.
    /// </summary>
    private void OnPlayBtnClick()
    {
        if (!string.IsNullOrEmpty(_nicknameInput.text))
        {
            LocalData.Instance.SkinColor = _userColor;
            LocalData.Instance.Nickname = _nicknameInput.text;
            PlayerPrefs.SetString("nickname", _nicknameInput.text);
            LocalData.Instance.Save();

            Singleton<NetworkClientManager>.Instance.JoinToGameServer();
        }
        else
        {
            // The placeholder turns the hint colour over 0.05 s, then scales 1.4, 0.8, 1.2 and
            // back to 1 at 0.13 s per step, about 0.57 s in all.
            float shakeDelay = 0.13f;
            var s = DOTween.Sequence();
            s.Append(_nicknamePlaceholder.DOColor(_nicknameHintColor, 0.05f));
            s.Append(_nicknamePlaceholder.transform.DOScale(new Vector3(1.4f, 1.4f, 1.4f), shakeDelay));
            s.Append(_nicknamePlaceholder.transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), shakeDelay));
            s.Append(_nicknamePlaceholder.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), shakeDelay));
            s.Append(_nicknamePlaceholder.transform.DOScale(new Vector3(1, 1, 1), shakeDelay));
            s.Play();
        }
    }

    private void OnQuestBtnClick()
    {
        Singleton<NetworkClientManager>.Instance.StatsOnMasterServer();
        // The stats request is sent before the quest panel is pushed and the menu UI is rotated.
        NavigationController.Push(_questPanel, true);
        _uiMenuController.RotateUi(true);
    }

    private void OnMarketBtnClick()
    {
        NavigationController.Push(_marketPanel, true);
    }

    private void OnLArrowClick()
    {
        ShowPrevSkin();
    }

    private void OnRArrowClick()
    {
        ShowNextSkin();
    }

    /// <summary>
    /// Only the in-memory _userColor changes here. It is tinted onto the ball emission, the trail
    /// and the particles, and LocalData receives it on Play or Hide.
    /// </summary>
    private void OnColorPickerChanged(Color userColor)
    {
        _userColor = userColor;

        _ballRenderer.material.SetColor("_EmissionColor", userColor);
        _fakeTrailRenderer.material.SetColor("_TintColor", userColor);
        _backgroundParticle.startColor = userColor;
    }

    /// <summary>
    /// Compares only horizontal press and release positions. For example, a press at X 100 and
    /// release at X 300 shows the next skin, and equal X values change nothing. The cast result is
    /// used without a null check, so pointer event data is expected.
    /// </summary>
    public void OnSkinPointerUp(BaseEventData eventData)
    {
        var data = eventData as PointerEventData;
        if (data.pressPosition.x < data.position.x)
        {
            UnityEngine.Debug.Log("Swipe right");
            ShowNextSkin();
        }
        else if (data.pressPosition.x > data.position.x)
        {
            UnityEngine.Debug.Log("Swipe left");
            ShowPrevSkin();
        }
    }

    public void OnSkinPointerDown(BaseEventData eventData)
    {
        var data = eventData as PointerEventData;
    }

    /// <summary>
    /// Does nothing at index 0. After stepping back there is always a later skin, so the right
    /// arrow is always re-shown.
    /// </summary>
    private void ShowPrevSkin()
    {
        if (_currentSkinIndex > 0)
        {
            Singleton<EventManager>.Instance.CallOnChangeSkinStart();

            Singleton<AudioManager>.Instance.PlaySfx("menu_change_ball");
            _currentSkinIndex--;

            int currentSkin = _allSkinsIndex[_currentSkinIndex];

            // Assigning the material replaces the ball's look, so the user colour has to be
            // applied again to the new material.
            _ballRenderer.material = _allSkins[currentSkin];
            _ballRenderer.material.SetColor("_EmissionColor", _userColor);
            _fakeTrailRenderer.material.SetColor("_TintColor", _userColor);

            bool equipped = LocalData.Instance.CurrentSkin == currentSkin;

            _showcaseBorder.color = equipped ? _selectedBorderColor : _normalBorderColor;

            _currentHintLabel.gameObject.SetActive(equipped);

            // A skin not in _availableSkins is locked. Its price is looked up by skin id, and
            // _lastRequestItem is set for the buy flow.
            if (!_availableSkins.ContainsKey(currentSkin))
            {
                _selectSkinBtn.gameObject.SetActive(false);

                // The lookup takes the first market entry with this skin id. A match exists
                // because _allSkinsIndex was copied from this same _marketLib.
                for (int i = 0; i < _marketLib.Length; i++)
                {
                    if (_marketLib[i].skin == currentSkin)
                    {
                        _skinPriceLabel.text = _marketLib[i].price.ToString();
                        _skinPrice2Label.text = _marketLib[i].price.ToString();
                        _lastRequestItem = new MarketItem { price = _marketLib[i].price, skinId = _marketLib[i].skin };
                        break;
                    }
                }

                // Affordability only picks the price colour. For example, with 150 soft currency
                // and a price of 200, the labels use the unavailable colour. The buy button is
                // activated in both branches.
                if (LocalData.Instance.SoftCurrency >= _lastRequestItem.price)
                {
                    _skinPriceLabel.color = _skinPriceNormalColor;
                    _skinPrice2Label.color = _skinPriceNormalColor;
                    _buySkinBtn.gameObject.SetActive(true);
                }
                else
                {
                    _skinPriceLabel.color = _skinPriceUnavailableColor;
                    _skinPrice2Label.color = _skinPriceUnavailableColor;
                    _buySkinBtn.gameObject.SetActive(true);
                }
            }
            else
            {
                _selectSkinBtn.gameObject.SetActive(!equipped);
                _buySkinBtn.gameObject.SetActive(false);
            }
            _rArrow.gameObject.SetActive(true);
            _lArrow.gameObject.SetActive(_currentSkinIndex != 0);

            Singleton<EventManager>.Instance.CallOnChangeSkinEnd();
        }
    }

    /// <summary>
    /// Mirrors ShowPrevSkin in the other direction. It does nothing at the last index, and it hides
    /// the right arrow once the last skin is reached.
    /// </summary>
    private void ShowNextSkin()
    {
        if (_currentSkinIndex < _allSkinsIndex.Length - 1)
        {
            Singleton<EventManager>.Instance.CallOnChangeSkinStart();

            Singleton<AudioManager>.Instance.PlaySfx("menu_change_ball");
            _currentSkinIndex++;

            int currentSkin = _allSkinsIndex[_currentSkinIndex];

            _ballRenderer.material = _allSkins[currentSkin];
            _ballRenderer.material.SetColor("_EmissionColor", _userColor);
            _fakeTrailRenderer.material.SetColor("_TintColor", _userColor);

            bool equipped = LocalData.Instance.CurrentSkin == currentSkin;

            _showcaseBorder.color = equipped ? _selectedBorderColor : _normalBorderColor;

            _currentHintLabel.gameObject.SetActive(equipped);

            if (!_availableSkins.ContainsKey(currentSkin))
            {
                _selectSkinBtn.gameObject.SetActive(false);

                for (int i = 0; i < _marketLib.Length; i++)
                {
                    if (_marketLib[i].skin == currentSkin)
                    {
                        _skinPriceLabel.text = _marketLib[i].price.ToString();
                        _skinPrice2Label.text = _marketLib[i].price.ToString();
                        _lastRequestItem = new MarketItem { price = _marketLib[i].price, skinId = _marketLib[i].skin };
                        break;
                    }
                }

                if (LocalData.Instance.SoftCurrency >= _lastRequestItem.price)
                {
                    _skinPriceLabel.color = _skinPriceNormalColor;
                    _skinPrice2Label.color = _skinPriceNormalColor;
                    _buySkinBtn.gameObject.SetActive(true);
                }
                else
                {
                    _skinPriceLabel.color = _skinPriceUnavailableColor;
                    _skinPrice2Label.color = _skinPriceUnavailableColor;
                    _buySkinBtn.gameObject.SetActive(true);
                }
            }
            else
            {
                _selectSkinBtn.gameObject.SetActive(!equipped);
                _buySkinBtn.gameObject.SetActive(false);
            }
            _lArrow.gameObject.SetActive(true);
            _rArrow.gameObject.SetActive(_currentSkinIndex != _allSkinsIndex.Length - 1);

            Singleton<EventManager>.Instance.CallOnChangeSkinEnd();
        }
    }

    /// <summary>
    /// Rechecks the balance at click time. For example, with 150 soft currency and a price of 200,
    /// the bank opens instead of the confirmation panel.
    /// </summary>
    private void OnBuySkinBtnClick()
    {
        if (LocalData.Instance.SoftCurrency >= _lastRequestItem.price)
        {
            _buySkinBtn.gameObject.SetActive(false);
            _buyConfirmPanel.gameObject.SetActive(true);
        }
        else
        {
            UnityEngine.Debug.Log("Open bank panel");
            _uiMenuController.OpenBank();
        }
    }

    /// <summary>
    /// Equips the skin at the current showcase position and sets the border and hint to the
    /// equipped state.
    /// </summary>
    private void OnSelectSkinBtnClick()
    {
        int currentSkin = _allSkinsIndex[_currentSkinIndex];

        LocalData.Instance.CurrentSkin = currentSkin;

        _selectSkinBtn.gameObject.SetActive(false);
        _showcaseBorder.color = _selectedBorderColor;
        _currentHintLabel.gameObject.SetActive(true);
    }

    private void OnCancelSkinBtnClick()
    {
        _buyConfirmPanel.gameObject.SetActive(false);
        _buySkinBtn.gameObject.SetActive(true);
    }

    /// <summary>
    /// The skin id is sent as a string, and nothing local changes until OnMarketBuyResponse handles
    /// the server reply.
    /// </summary>
    private void OnConfirmSkinBtnClick()
    {
        _buyConfirmPanel.gameObject.SetActive(false);
        Singleton<NetworkClientManager>.Instance.ReportMarketBuy(_lastRequestItem.skinId.ToString());
    }

    /// <summary>
    /// Payloads are classified by substring, and "response" is tested first, so a payload
    /// containing both words counts as a success. A payload with neither leaves the buy button
    /// hidden.
    /// </summary>
    private void OnMarketBuyResponse(string data)
    {
        UnityEngine.Debug.Log("Market response : " + data);

        if (data.Contains("response"))
        {

            // Deducts the price, adds the id to the owned skins and the lookup table, then equips
            // the skin currently showcased. Add throws if the id is already in _availableSkins.
            LocalData.Instance.SoftCurrency -= _lastRequestItem.price;
            LocalData.Instance.Skins.Add(_lastRequestItem.skinId);

            _availableSkins.Add(_lastRequestItem.skinId, _allSkins[_lastRequestItem.skinId]);

            UnityEngine.Debug.Log("Unlock skin id : " + _lastRequestItem.skinId);

            int currentSkin = _allSkinsIndex[_currentSkinIndex];
            LocalData.Instance.CurrentSkin = currentSkin;

            _showcaseBorder.color = _selectedBorderColor;
            _currentHintLabel.gameObject.SetActive(true);
        }
        else if (data.Contains("error"))
        {
            UnityEngine.Debug.Log("Server market buy rejected");
            // The buy button is shown again so the player can retry.
            _buySkinBtn.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Must run before the panel is shown, because it builds _allSkinsIndex and sets _marketLib.
    /// currentSkin must be a key of availableSkins, or the indexer throws.
    /// </summary>
    public void RefreshSkinsItems(Dictionary<int, Material> allSkins, Dictionary<int, Material> availableSkins, int currentSkin)
    {
        UnityEngine.Debug.Log("Current skin : " + currentSkin);

        _marketLib = RemoteMutableData.marketData.response.market;
        UnityEngine.Debug.Log("All skins count : " + _marketLib.Length);


        _allSkins = allSkins;
        _availableSkins = availableSkins;
        _ballRenderer.material = _availableSkins[currentSkin];

        _colorBoxContainer.gameObject.SetActive(true);

        // With no stored "skinColor" key, red is written and saved, so the picker and renderers
        // below always start from a stored colour.
        if (!PlayerPrefs.HasKey("skinColor"))
        {
            UnityEngine.Debug.Log("Set default color");
            LocalData.Instance.SkinColor = Color.red;
            LocalData.Instance.Save();
        }

        _colorPicker.CurrentColor = LocalData.Instance.SkinColor;
        _userColor = LocalData.Instance.SkinColor;

        _buySkinBtn.gameObject.SetActive(false);
        _currentHintLabel.gameObject.SetActive(true);

        _ballRenderer.material.SetColor("_EmissionColor", LocalData.Instance.SkinColor);
        _fakeTrailRenderer.material.SetColor("_TintColor", LocalData.Instance.SkinColor);

        // The browse order is market order. For example, market skins 5, 2 and 9 with currentSkin
        // 9 give _currentSkinIndex 2, so the left arrow is shown and the right arrow hidden.
        _allSkinsIndex = new int[_marketLib.Length];

        for (int i = 0; i < _marketLib.Length; i++)
        {
            _allSkinsIndex[i] = _marketLib[i].skin;
        }

        // If currentSkin is not among the market skins, _currentSkinIndex keeps its previous
        // value, which is 0 on the first call.
        for (int i = 0; i < _allSkinsIndex.Length; i++)
        {
            if (_allSkinsIndex[i] == currentSkin)
            {
                _currentSkinIndex = i;
                break;
            }
        }

        _lArrow.gameObject.SetActive(_currentSkinIndex != 0);
        _rArrow.gameObject.SetActive(_currentSkinIndex != _allSkinsIndex.Length - 1);
    }

    /// <summary>
    /// Shows or hides both arrows together, without the end-of-list checks the browse methods
    /// apply.
    /// </summary>
    private void SetArrowsFlag(bool flag)
    {
        _lArrow.gameObject.SetActive(flag);
        _rArrow.gameObject.SetActive(flag);
    }

    /// <summary>
    /// Holds the price and skin id of the last locked skin shown, as copied from its market entry.
    /// </summary>
    private struct MarketItem
    {
        public int price;
        public int skinId;
    }
}
