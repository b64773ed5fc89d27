/*
 * Shows an alert with a title from option 0, a description from option 1 and one OK button; an
 * optional action passed as option 2 replaces the default close on OK.
 */
using Game.Managers;
using Game.UI;
using Utils.Delegates.Shared;
using UnityEngine.UI;
using UnityEngine;

public class AlertPopup : Popup
{
    [SerializeField]
    private Text _title;

    [SerializeField]
    private Text _description;

    [SerializeField]
    private LiteButton _okBtn;

    [SerializeField]
    private Transition _uiTransition;


    public override void Load(params object[] options)
    {
        base.Load();

        _title.text = (string) options[0];
        _description.text = (string) options [1];

        System.Action confirmAction = null;

        if (options.Length > 2)
        {
            confirmAction = (System.Action) options[2];
        }

        // When an action is given, OK does not close the popup, so it stays open unless the action
        // closes it, for example through ForceClose.
        _okBtn.OnClick += () =>
        {
            if (confirmAction != null)
            {
                confirmAction();
            }
            else
            {
                PopAnimation = _uiTransition.Pop;
                Close();
            }
        };

        _uiTransition.Initialize();
        PushAnimation = _uiTransition.Push;
    }

    public void ForceClose()
    {
        PopAnimation = _uiTransition.Pop;
        Close();
    }
}
