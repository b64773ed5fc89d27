/*
 * Sets the text and color of one nickname label; the two setters are independent.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINicknameItem : MonoBehaviour
{
	[SerializeField] private Text _nicknameLabel;

	public void SetName(string input)
	{
		_nicknameLabel.text = input;
	}

	public void SetColor(Color color)
	{
		_nicknameLabel.color = color;
	}
}
