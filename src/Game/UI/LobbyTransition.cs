/*
 * Slides the lobby panel in and out using DOTween sequences. Initialize records the laid-out
 * positions of the panels and four buttons as targets and fetches the middle and right navigation
 * bar items. PreInitPush then parks the buttons off to the right, and the top panel and bar items
 * at Y 200. Push slides the buttons back one after another while the top panel and bar items drop
 * in together, and Pop sends everything out at once. Initialize has to run before PreInitPush,
 * because it captures whatever positions the elements hold at that moment.
 */
using DG.Tweening;
using UnityEngine;

namespace Game.UI
{
    public class LobbyTransition : Transition
    {
        [SerializeField] private RectTransform _middlePanel;
        [SerializeField] private RectTransform _topPanel;

        [SerializeField] private RectTransform _rectMarket;
        [SerializeField] private RectTransform _rectStats;
        [SerializeField] private RectTransform _rectQuest;
        [SerializeField] private RectTransform _rectPlay;

        private Panel _panel;
        private UIBarItem _middleBarItem;
        private UIBarItem _rightBarItem;

        /// <summary>
        /// Targets captured by Initialize from the layout; _targetBottomPanelY holds the top
        /// panel's Y.
        /// </summary>
        private float _targetMiddlePanelX;
        private float _targetBottomPanelY;

        private float _targetMarketBtnX;
        private float _targetStatsBtnX;
        private float _targetQuestBtnX;
        private float _targetPlayBtnX;

        public override Sequence Push
        {
            get
            {
                Sequence sequence = DOTween.Sequence();
                // Appended tweens run one after another, so the buttons arrive in order over 0.18
                // + 0.2 + 0.26 + 0.28 = 0.92 seconds.
                sequence.Append(_rectMarket.DOAnchorPosX(_targetMarketBtnX, 0.18f));
                sequence.Append(_rectStats.DOAnchorPosX(_targetStatsBtnX, 0.2f));
                sequence.Append(_rectQuest.DOAnchorPosX(_targetQuestBtnX, 0.26f));
                sequence.Append(_rectPlay.DOAnchorPosX(_targetPlayBtnX, 0.28f));

                // Duration() is read after the appends, so these three tweens start at time zero
                // and last 0.46 seconds, half the button cascade; inserting them does not lengthen
                // the sequence.
                sequence.Insert(0, _topPanel.DOAnchorPosY(_targetBottomPanelY, sequence.Duration() / 2));
                sequence.Insert(0, _middleBarItem.ParentTransform.DOAnchorPosY(_middleBarItem.StartParentPosition.y, sequence.Duration() / 2));
                sequence.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(_rightBarItem.StartParentPosition.y, sequence.Duration() / 2));

                return sequence;
            }
        }

        public override Sequence Pop
        {
            get
            {
                Sequence sequence = DOTween.Sequence();

                sequence.Insert(0, _middleBarItem.ParentTransform.DOAnchorPosY(200, 0.4f));
                sequence.Insert(0, _rightBarItem.ParentTransform.DOAnchorPosY(200, 0.4f));
                // All four tweens start together and last 0.4 seconds, so the whole Pop takes 0.4
                // seconds.
                sequence.Insert(0, _middlePanel.DOAnchorPosX(-2600, 0.4f));
                sequence.Insert(0, _topPanel.DOAnchorPosY(200, 0.4f));

                return sequence;
            }
        }

        public override void Initialize()
        {
            _panel = GetComponent<Panel>();

            _middleBarItem = _panel.NavigationController.navigationBar.GetItem((int)BarPosition.Middle);
            _rightBarItem = _panel.NavigationController.navigationBar.GetItem((int)BarPosition.RightMain);

            _targetMiddlePanelX = _middlePanel.anchoredPosition.x;
            _targetBottomPanelY = _topPanel.anchoredPosition.y;

            _targetMarketBtnX = _rectMarket.anchoredPosition.x;
            _targetStatsBtnX = _rectStats.anchoredPosition.x;
            _targetQuestBtnX = _rectQuest.anchoredPosition.x;
            _targetPlayBtnX = _rectPlay.anchoredPosition.x;
        }

        public override void PreInitPush()
        {
            _middleBarItem.ParentTransform.anchoredPosition = new Vector2(_middleBarItem.StartParentPosition.x, 200);
            _rightBarItem.ParentTransform.anchoredPosition = new Vector2(_rightBarItem.StartParentPosition.x, 200);

            // The middle panel is snapped straight back to its captured X rather than tweened,
            // because Push never animates it.
            _middlePanel.anchoredPosition = new Vector2(_targetMiddlePanelX, _middlePanel.anchoredPosition.y);
            _topPanel.anchoredPosition = new Vector2(_topPanel.anchoredPosition.x, 200);

            _rectMarket.anchoredPosition = new Vector2(2470, _rectMarket.anchoredPosition.y);
            _rectStats.anchoredPosition = new Vector2(2840, _rectStats.anchoredPosition.y);
            _rectQuest.anchoredPosition = new Vector2(2840, _rectQuest.anchoredPosition.y);
            _rectPlay.anchoredPosition = new Vector2(2840, _rectPlay.anchoredPosition.y);
        }
    }
}
