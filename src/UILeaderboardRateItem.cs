/*
 * One selectable row in the round-over rating list. A click turns its own toggle on and fades in
 * its marker. It then turns off and fades out every other active row of the same RoundOverPanel,
 * and finally passes its stored rating, mass and kills to that panel. SetRootController must be
 * called before the first click.
 */
using DG.Tweening;
using Game.UI;
using UnityEngine;
using UnityEngine.UI;

public class UILeaderboardRateItem : MonoBehaviour
{
    [SerializeField] private Text _orderLabel;
    [SerializeField] private Text _nicknameLabel;
    [SerializeField] private Image _ballIcon;
	[SerializeField] private LiteButton _selectBtn;
	[SerializeField] private ButtonImageToggle _btnImageToggle;
	[SerializeField] private Image _nodeImage;

	private RoundOverPanel _roundOverPanel;
	private float _playerRating;
	private float _playerMass;
	private int _playerKills;

	private void Awake()
	{
		_selectBtn.OnClick += OnSelectBtnClick;
	}

	private void OnDestroy()
	{
		_selectBtn.OnClick -= OnSelectBtnClick;
	}

	public void SetRootController(RoundOverPanel rootController)
	{
		_roundOverPanel = rootController;
	}

	public void SetInfo(int order, string nickname, Sprite ballImage)
	{
		_orderLabel.text = order.ToString();
		_nicknameLabel.text = nickname;
		_ballIcon.sprite = ballImage;
	}

	public void SetAdditionalInfo(float playerRating, float playerMass, int playerKills)
	{
		_playerRating = playerRating;
		_playerMass = playerMass;
		_playerKills = playerKills;
	}

    public void OnSelectBtnClick()
	{
		if (_btnImageToggle.IsOff) {
			_btnImageToggle.SetState(false);
		}
		// The fade-in waits 0.2 s, the time the other rows take to fade out.
		_nodeImage.DOFade(1, 0.2f).SetDelay(0.2f);

		// Reads other rows' private fields, which C# allows within the same class; rows already
		// off, and this row itself, are skipped.
		for (int i = 0; i < _roundOverPanel.RateItems.Length; i++) {
			if (!_roundOverPanel.RateItems[i]._btnImageToggle.IsOff && _roundOverPanel.RateItems[i] != this) {
				_roundOverPanel.RateItems[i]._nodeImage.DOFade(0, 0.2f);
				_roundOverPanel.RateItems[i]._btnImageToggle.SetState(true);
			}
		}

		_roundOverPanel.UpdatePlayerInfo(_playerRating, _playerMass, _playerKills);
    }
}
