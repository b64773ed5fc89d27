/*
 * One row of the quest-complete list showing a title, a reward amount and a localized description
 * chosen by quest type. SetType must therefore be called before SetInfo.
 */
using Game.Network.RuntimeData;
using UnityEngine;
using UnityEngine.UI;

public class UIQuestCompleteItem : MonoBehaviour
{
	[SerializeField] private Text _titleLabel;
	[SerializeField] private Text _descriptionLabel;
	[SerializeField] private Text _amountLabel;

	private QuestCompletePanel _questCompletePanel;
	private string _type;

	public void SetRootController(QuestCompletePanel rootController)
	{
		_questCompletePanel = rootController;
	}

	public void SetType(string type)
	{
		_type = type;
	}

	public void SetInfo(string title, int amount)
	{
		_titleLabel.text = title;
		// Cleared first so an unknown or null type leaves an empty description rather than text
		// from an earlier call.
		_descriptionLabel.text = string.Empty;
		_amountLabel.text = amount.ToString();

		switch (_type) {
			// The "mass" type uses the general questItemDescription string, while every other type
			// has its own locale key.
			case "mass":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questItemDescription;
				break;
			case "massOnce":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questMassOnce;
				break;
			case "meals":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questMeals;
				break;
			case "kills":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questKills;
				break;
			case "boosts":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questBoosts;
				break;
			case "rocks":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questRocks;
				break;
			case "magnets":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questMagnets;
				break;
			case "shields":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questShields;
				break;
			case "stealthes":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questStealthes;
				break;
		}
	}
}
