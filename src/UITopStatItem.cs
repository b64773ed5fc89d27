/*
 * One top-rating row: the zero-based index is shown one higher, the rate is rounded, and
 * weighScore is scaled by 100, e.g. index 0, rate 1499.6 and weighScore 0.873 show 1, 1500 and 87.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITopStatItem : MonoBehaviour
{
    [SerializeField] private Text _rateIndexLabel;
    [SerializeField] private Text _nicknameLabel;
    [SerializeField] private Text _rateLabel;
    [SerializeField] private Text _weighScoreLabel;

    public void SetInfo(int rateIndex, string nickname, float rate, float weighScore)
	{
		_rateIndexLabel.text = (rateIndex+1).ToString();
		_nicknameLabel.text = nickname;
        _rateLabel.text = Mathf.RoundToInt(rate).ToString();
		_weighScoreLabel.text = Mathf.RoundToInt(weighScore*100).ToString();
	}
}
