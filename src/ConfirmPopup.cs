/*
 * Shows a title with OK and Cancel buttons, and reports the choice through the Action<bool> in
 * option 1: true for OK and false for Cancel.
 */
using Game.Managers;
using Game.UI;
using Utils.Delegates.Shared;
using UnityEngine.UI;
using UnityEngine;

public class ConfirmPopup : Popup
{
    [SerializeField]
    private Text _title;

    [SerializeField]
    private LiteButton _okBtn;

    [SerializeField]
    private LiteButton _cancelBtn;

    [SerializeField]
    private Transition _uiTransition;
    

    public override void Load(params object[] options)
    {
        base.Load();

        _title.text = (string) options[0];

        // A null callback is allowed; both buttons then only close the popup.
        System.Action<bool> callback = (System.Action<bool>) options[1];    

        _okBtn.OnClick += () =>
        {
            // Close is called before the callback in both handlers, so the callback runs after
            // closing has begun.
            PopAnimation = _uiTransition.Pop;
            Close();
            
            if (callback != null)
            {
                callback(true);
            }
        };

        _cancelBtn.OnClick += () =>
        {
            PopAnimation = _uiTransition.Pop;
            Close();
            if (callback != null)
            {
                callback(false);
            }
        };

        _uiTransition.Initialize();
        PushAnimation = _uiTransition.Push;
    }
}
