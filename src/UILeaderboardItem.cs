/*
 * Shows one leaderboard row. SetInfo writes the text and restores the default look, and SetLocal
 * then switches the row to a highlighted background with black text.
 */
using Garmerel.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UILeaderboardItem : MonoBehaviour
{
	[SerializeField] private Text _nicknameLabel;
	[SerializeField] private Text _scoreLabel;
	[SerializeField] private Image _bg;

	public void SetInfo(string nickname, string score)
	{
		_nicknameLabel.text = nickname;
		_scoreLabel.text = score;
		_bg.enabled = false;
		_nicknameLabel.color = Color.white;
		_scoreLabel.color = Extensions.ToColor("80FD7FFF");
	}

	public void SetLocal()
	{
		_bg.enabled = true;
		_nicknameLabel.color = Color.black;
		_scoreLabel.color = Color.black;
	}
}
