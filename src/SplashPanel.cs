/*
 * Shows a panel that holds a description label set through SetDescription and an integer id set
 * through SetId.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Managers;
using Utils;
using Utils.Delegates.Shared;
using Game.UI;

public class SplashPanel : Panel
{
	[SerializeField]
	private Text _descriptionLabel;

	private int _id;

	public void SetId(int id)
	{
		_id = id;
	}

	public void SetDescription(string text)
	{
		_descriptionLabel.text = text;
	}

}
