/*
 * Keeps a fixed set of ten leaderboard rows under the content object. They are created blank in
 * Start and rewritten from a player array on each refresh, and the local player's row is
 * highlighted.
 */
using Game.Actors;
using Game.UI;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardPanel : MonoBehaviour
{
	[SerializeField] private GameObject _content;
	[SerializeField] private Transform _itemPrefab;
	private UILeaderboardItem[] _items;

	private const int _maxAmount = 10;

    public UILeaderboardItem[] Items
    {
        get { return _items; }
    }

    private void Start()
	{
		_items = new UILeaderboardItem[_maxAmount];
		for (var i = 0; i < _maxAmount; i++) {
			var instance = Instantiate(_itemPrefab);
            instance.SetParent(_content.transform, false);
			_items[i] = instance.GetComponent<UILeaderboardItem>();
			_items[i].SetInfo(string.Empty, string.Empty);
		}
	}

	/// <summary>
	/// Row i mirrors entry i, so the array may hold at most ten entries; rows past its length keep
	/// their old text, and entries failing the truth test become blank rows.
	/// </summary>
	public void RefreshLeaderboard(Player[] topTenPlayers)
	{
		for (var i = 0; i < topTenPlayers.Length; i++) {
			if (topTenPlayers[i]) {
				var nickname = topTenPlayers[i].data.nickname;
				// Mass is scaled by 100 and rounded, e.g. 1.234 shows as 123.
				var mass = Mathf.RoundToInt(topTenPlayers[i].data.Mass * 100).ToString();

				_items[i].SetInfo(nickname, mass); //0: #FFFFFFFF 1: #80FD7FFF

				// SetInfo has just reset the highlight, so a row keeps it only while its player is
				// local.
				if (topTenPlayers[i].data.isLocal) {
					_items[i].SetLocal();
				}
			} else {
				_items[i].SetInfo(string.Empty, string.Empty);
			}
		}
	}
}
