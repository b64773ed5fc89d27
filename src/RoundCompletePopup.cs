/*
 * Shows the player's final leaderboard position as a number and a matching icon, then plays the
 * transition's push animation. Continue asks the game thread manager to change state to the menu
 * scene. The continue handler is removed again when the popup is destroyed.
 */
using Game.Managers;
using Game.UI;
using Garmerel.Utils;
using UnityEngine;
using UnityEngine.UI;
using Utils.Delegates.Shared;

public class RoundCompletePopup : Popup
{
    [SerializeField] private LiteButton _continueBtn;
    [SerializeField] private Transition _uiTransition;
    [SerializeField] private Text _leaderboardLabel;
    [SerializeField] private Image _leaderboardIcon;

    [Header("Leaderboard icons")]
    [SerializeField] private Sprite _firstPlaceIcon;
    [SerializeField] private Sprite _secondPlaceIcon;
    [SerializeField] private Sprite _thirdPlaceIcon;
    [SerializeField] private Sprite _otherPlaceIcon;

    private int _leaderboardPosition;

    public override void Load(params object[] options)
    {
        base.Load(options);

        // options[0] must be a boxed int; unboxing any other type throws.
        _leaderboardPosition = (int)options[0];
        SetLeaderboardIcon(_leaderboardPosition);
        _leaderboardLabel.text = _leaderboardPosition.ToString();

        _continueBtn.OnClick += OnContinueBtnClick;

        // Prepares the transition's start state before its Push sequence is taken.
        _uiTransition.PreInitPush();
        PushAnimation = _uiTransition.Push;
    }

    private void OnDestroy()
    {
        _continueBtn.OnClick -= OnContinueBtnClick;
    }

    private void OnContinueBtnClick()
    {
        Singleton<GameThreadManager>.Instance.ChangeState("MenuScene", true);
    }

    private void SetLeaderboardIcon(int leaderboardPlace)
    {
        // Places 1 to 3 get their own sprites, and every other value, including 0 or negatives,
        // keeps this fallback. For example, position 7 shows the other-place icon beside the label
        // 7.
        Sprite leaderboardIcon = _otherPlaceIcon;

        switch (leaderboardPlace)
        {
            case 1:
                leaderboardIcon = _firstPlaceIcon;
                break;
            case 2:
                leaderboardIcon = _secondPlaceIcon;
                break;
            case 3:
                leaderboardIcon = _thirdPlaceIcon;
                break;
        }

        _leaderboardIcon.sprite = leaderboardIcon;
    }
}
