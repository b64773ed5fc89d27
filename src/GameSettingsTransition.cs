/*
 * Animates a settings screen. PreInitPush records the current resting layout as targets, then
 * hides the background and moves the title, back button and four option buttons off screen. Push
 * brings in the back button and options one after another while the background fades in and the
 * title drops in alongside. Pop lifts the back button and slides the title and top buttons panel
 * out to the left.
 */
using DG.Tweening;
using Game.UI;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsTransition : Transition
{
    [SerializeField] private Image _backgroundImg;
    [SerializeField] private RectTransform _titleRect;
    [SerializeField] private RectTransform _rectBack;
    [SerializeField] private RectTransform _topButtonsPanel;
    [SerializeField] private RectTransform _rectSound;
    [SerializeField] private RectTransform _rectMusic;
    [SerializeField] private RectTransform _rectQuality;
    [SerializeField] private RectTransform _rectExit;

    private Color _targetBgColor;
    private float _targetTitleY;
    private float _targetBackBtnY;
    private float _targetSoundBtnX;
    private float _targetMusicBtnX;
    private float _targetQualityBtnX;
    private float _targetExitBtnX;

    /// <summary>
    /// Left empty because all state is captured in PreInitPush instead.
    /// </summary>
    public override void Initialize()
    {
    }

    public override void PreInitPush()
    {
        // Targets are re-read on every call, so the elements must sit at their resting positions
        // when PreInitPush runs.
        _targetBgColor = _backgroundImg.color;
        _targetTitleY = _titleRect.anchoredPosition.y;
        _targetBackBtnY = _rectBack.anchoredPosition.y;
        _targetSoundBtnX = _rectSound.anchoredPosition.x;
        _targetMusicBtnX = _rectMusic.anchoredPosition.x;
        _targetQualityBtnX = _rectQuality.anchoredPosition.x;
        _targetExitBtnX = _rectExit.anchoredPosition.x;
        // Only alpha is zeroed, so the fade restores the original alpha while the RGB stays
        // untouched.
        Color newBgColor = _targetBgColor;
        newBgColor.a = 0;
        _backgroundImg.color = newBgColor;
        
        _titleRect.anchoredPosition = new Vector2(_titleRect.anchoredPosition.x, 200f);
        _rectBack.anchoredPosition = new Vector2(_rectBack.anchoredPosition.x, 80f);
        _rectSound.anchoredPosition = new Vector2(2470f, _rectSound.anchoredPosition.y);
        _rectMusic.anchoredPosition = new Vector2(2840f, _rectMusic.anchoredPosition.y);
        _rectQuality.anchoredPosition = new Vector2(2840f, _rectQuality.anchoredPosition.y);
        _rectExit.anchoredPosition = new Vector2(2100f, _rectExit.anchoredPosition.y);
    }

    public override Sequence Push
    {
        get
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_rectBack.DOAnchorPosY(_targetBackBtnY, 0.14f));
            sequence.Append(_rectSound.DOAnchorPosX(_targetSoundBtnX, 0.14f));
            sequence.Append(_rectMusic.DOAnchorPosX(_targetMusicBtnX, 0.16f));
            sequence.Append(_rectQuality.DOAnchorPosX(_targetQualityBtnX, 0.18f));
            sequence.Append(_rectExit.DOAnchorPosX(_targetExitBtnX, 0.2f));
            // Duration() at this point is 0.14 + 0.14 + 0.16 + 0.18 + 0.2 = 0.82 s. The background
            // fades across the whole button cascade, while the title lands after 0.4 s.
            sequence.Insert(0f, _backgroundImg.DOFade(_targetBgColor.a, sequence.Duration()));
            sequence.Insert(0f, _titleRect.DOAnchorPosY(_targetTitleY, 0.4f));
            return sequence;
        }
    }

    public override Sequence Pop
    {
        get
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Insert(0f, _rectBack.DOAnchorPosY(80f, 0.4f));
            sequence.Insert(0f, _topButtonsPanel.DOAnchorPosX(-2600f, 0.4f));
            sequence.Insert(0f, _titleRect.DOAnchorPosX(-2600f, 0.4f));

            // Here Duration() is 0.4 s, which matches the three slides.
            sequence.Insert(0f, _backgroundImg.DOFade(0f, sequence.Duration()));
            return sequence;
        }
    }
}
