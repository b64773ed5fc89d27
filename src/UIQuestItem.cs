/*
 * One quest row showing the reward as "+amount", a localized description chosen by quest type, and
 * a progress line of the form current/target. SetType must run before SetInfo, because the type
 * decides both the text and how the scores are scaled. An unknown type leaves the description
 * empty and the progress label unchanged.
 */
using Game.Network.RuntimeData;
using UnityEngine;
using UnityEngine.UI;

public class UIQuestItem : MonoBehaviour
{
	[SerializeField] private Text _descriptionLabel;
	[SerializeField] private Text _amountLabel;
	[SerializeField] private Text _conditionLabel;

	private string _type;
	private QuestPanel _questPanel;

	public void SetRootController(QuestPanel rootController)
	{
		_questPanel = rootController;
	}

	public void SetType(string type)
	{
		_type = type;
	}

	public void SetInfo(int amount, float currentScore, float targetScore)
	{
		_descriptionLabel.text = string.Empty;
		// e.g. amount 50 shows "+50".
		_amountLabel.text = "+" + amount;

		switch (_type) {
			// Mass quests scale both scores by 100 before rounding, e.g. 0.456 of 1.5 shows
			// "46/150".
			case "mass":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questItemDescription;
				_conditionLabel.text = string.Format(
					"{0}/{1}",
					Mathf.RoundToInt(currentScore*100),
					Mathf.RoundToInt(targetScore*100)
				);
				break;
			case "massOnce":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questMassOnce;
				_conditionLabel.text = string.Format(
					"{0}/{1}",
					Mathf.RoundToInt(currentScore*100),
					Mathf.RoundToInt(targetScore*100)
				);
				break;
			// Count quests round the raw scores, e.g. 2.6 of 10 shows "3/10"; Mathf.RoundToInt
			// sends exact halves to the even neighbour, so 2.5 shows 2.
			case "meals":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questMeals;
				_conditionLabel.text = string.Format(
					"{0}/{1}",
					Mathf.RoundToInt(currentScore),
					Mathf.RoundToInt(targetScore)
				);
				break;
			case "kills":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questKills;
				_conditionLabel.text = string.Format(
					"{0}/{1}",
					Mathf.RoundToInt(currentScore),
					Mathf.RoundToInt(targetScore)
				);
				break;
			case "boosts":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questBoosts;
				_conditionLabel.text = string.Format(
					"{0}/{1}",
					Mathf.RoundToInt(currentScore),
					Mathf.RoundToInt(targetScore)
				);
				break;
			case "rocks":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questRocks;
				_conditionLabel.text = string.Format(
					"{0}/{1}",
					Mathf.RoundToInt(currentScore),
					Mathf.RoundToInt(targetScore)
				);
				break;
			case "magnets":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questMagnets;
				_conditionLabel.text = string.Format(
					"{0}/{1}",
					Mathf.RoundToInt(currentScore),
					Mathf.RoundToInt(targetScore)
				);
				break;
			case "shields":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questShields;
				_conditionLabel.text = string.Format(
					"{0}/{1}",
					Mathf.RoundToInt(currentScore),
					Mathf.RoundToInt(targetScore)
				);
				break;
			case "stealthes":
				_descriptionLabel.text = RemoteMutableData.localeData.response.locale.questStealthes;
				_conditionLabel.text = string.Format(
					"{0}/{1}",
					Mathf.RoundToInt(currentScore),
					Mathf.RoundToInt(targetScore)
				);
				break;
		}
	}
}
