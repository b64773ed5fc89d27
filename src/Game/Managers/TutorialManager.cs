/*
 * Runs a step-by-step in-match tutorial whose progress is saved in PlayerPrefs under
 * "TutorialTask". StartExecute parks the leaderboard and map off screen, waits, then queues the
 * task actions from the saved task onward and runs the first. Each task sets CurrenTask and shows
 * a caption or comic; game events or comic timers and button clicks call NextTask only when the
 * current task matches and the game state is "GameScene". Captions and comics change by sliding to
 * a hidden Y, swapping content mid-tween and sliding back. When the queue empties, completion is
 * reported and the session is left two seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.Match;
using Game.Network.RuntimeData;
using Game.Network.SerializableData;
using Garmerel.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.Managers
{
    public class TutorialManager : Singleton<TutorialManager>
    {
        [SerializeField]
        private Sprite _eatComicsImage;
        [SerializeField]
        private Sprite _killComicsImage;

        /// <summary>
        /// Start assigns this field directly, so restoring the saved value does not write it back.
        /// </summary>
        private ETutorialTask _currentTask;
        public bool TutorialAvailable { get; set; }

        /// <summary>
        /// Every assignment through the setter is saved, so a restart resumes at the last task that
        /// was started.
        /// </summary>
        public ETutorialTask CurrenTask
        {
            get { return _currentTask; }
            set
            {
                _currentTask = value;
                PlayerPrefs.SetInt("TutorialTask", (int) _currentTask);
            }
        }

        /// <summary>
        /// Filled by InternalStartExecute; NextTask removes and runs one action per call.
        /// </summary>
        public Queue<Action> remainingTasks = new Queue<Action>();
        /// <summary>
        /// Every enum value from the saved task up to 6, except None, needs an entry here, or the
        /// lookup in InternalStartExecute throws.
        /// </summary>
        private readonly Dictionary<ETutorialTask, Action> _tasks = new Dictionary<ETutorialTask, Action>();

        /// <summary>
        /// On-screen resting Y values recorded by PreInitAnimation; the tweens slide elements back
        /// to them.
        /// </summary>
        private float _targetTutorialLabelY;
        private float _targetComicsY;

        private string _nextTutorialText;
        private Sprite _nextTutorialComics;
        /// <summary>
        /// Only one callback is held; a newer SetTutorialText call overwrites the previous one.
        /// </summary>
        private Action _OnSetTutorialTextEnd;

        /// <summary>
        /// The coroutine objects are stored so the comic button can stop the exact timer that is
        /// running.
        /// </summary>
        private IEnumerator _eatComics;
        private IEnumerator _killComics;

        /// <summary>
        /// Must run before any tween: it records the layout Y values first, then parks the label at
        /// 700 and the comic at 300, the same hidden positions the tweens use.
        /// </summary>
        private void PreInitAnimation()
        {
            _targetTutorialLabelY = GMatch.Instance.levelController.uiGameController.tutorialLabel.rectTransform.anchoredPosition.y;
            _targetComicsY = GMatch.Instance.levelController.uiGameController.comicsImageTutorialImage.rectTransform.anchoredPosition.y;
            GMatch.Instance.levelController.uiGameController.tutorialLabel.rectTransform.anchoredPosition = new Vector2(GMatch.Instance.levelController.uiGameController.tutorialLabel.rectTransform.anchoredPosition.x, 700);
            GMatch.Instance.levelController.uiGameController.comicsImageTutorialImage.rectTransform.anchoredPosition = new Vector2(GMatch.Instance.levelController.uiGameController.comicsImageTutorialImage.rectTransform.anchoredPosition.x, 300);
        }

        /// <summary>
        /// Sequence: the label slides to Y 700 in 0.5 s, the text is swapped, it slides back in 0.5
        /// s, then waits delay before onEnd runs; with delay .5, onEnd fires about 1.5 s after the
        /// call.
        /// </summary>
        private void SetTutorialText(string text, Action onEnd = null, float delay = 0)
        {
            _OnSetTutorialTextEnd = onEnd;
            _nextTutorialText = text;
            var s = DOTween.Sequence();
            s.OnComplete(OnSetTutorialTextCompleted);
            s.Append(GMatch.Instance.levelController.uiGameController.tutorialLabel.rectTransform.DOAnchorPosY(700, .5f));
            s.AppendCallback(OnTutorialTextInvisible);
            s.Append(GMatch.Instance.levelController.uiGameController.tutorialLabel.rectTransform.DOAnchorPosY(_targetTutorialLabelY, .5f));
            s.AppendInterval(delay);
            s.Play();
        }

        private void OnSetTutorialTextCompleted()
        {
			if (_OnSetTutorialTextEnd != null) 
			{
				_OnSetTutorialTextEnd ();
				_OnSetTutorialTextEnd = null;
			}
        }

        /// <summary>
        /// Follows the same slide-out, swap and slide-in pattern with hidden Y 300, taking the
        /// sprite from _nextTutorialComics; it has no delay or completion callback.
        /// </summary>
        private void SetComics(RectTransform targetRect)
        {
            var s = DOTween.Sequence();
            s.Append(targetRect.DOAnchorPosY(300, .5f));
            s.AppendCallback(OnTutorialComicsInvisible);
            s.Append(targetRect.DOAnchorPosY(_targetComicsY, .5f));
            s.Play();
        }

        /// <summary>
        /// Slides the comic to hidden Y 300, and disables the image only after the slide completes.
        /// </summary>
        private void HideComics(RectTransform targetRect)
        {
            var s = DOTween.Sequence();
            s.OnComplete(OnHideComicsComplete);
            s.Append(targetRect.DOAnchorPosY(300, .5f));
            s.Play();
        }

        private void OnTutorialComicsInvisible()
        {
            GMatch.Instance.levelController.uiGameController.comicsImageTutorialImage.sprite = _nextTutorialComics;
        }

        private void OnHideComicsComplete()
        {
            GMatch.Instance.levelController.uiGameController.comicsImageTutorialImage.enabled = false;
        }

        private void OnTutorialTextInvisible()
        {
            GMatch.Instance.levelController.uiGameController.tutorialLabel.text = _nextTutorialText;
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // Subscribes to static events; OnDestroy removes the same three handlers so a
            // destroyed manager is no longer called.
            EventManager.OnPlayerStartAccelerate += OnPlayerStartAccelerate;
            EventManager.OnLeftTurnCompleted += OnLeftTurnCompleted;
            EventManager.OnRightTurnCompleted += OnRightTurnCompleted;
            _tasks.Add(ETutorialTask.TurnLeft, TurnLeftTask);
            _tasks.Add(ETutorialTask.TurnRight, TurnRightTask);
            _tasks.Add(ETutorialTask.Acceleration, AccelerationTask);
            _tasks.Add(ETutorialTask.MealEating, EatTask);
            _tasks.Add(ETutorialTask.EnemyKill, KillTask);
            _tasks.Add(ETutorialTask.Completed, TutorialCompletedTask);
        }

        public void StartExecute(float delay)
        {
            // Example: with delay 2, the leaderboard and map move off screen at once and the first
            // task starts 2 s later.
            StartCoroutine(WaitForExecute(delay));
        }

        private void Start()
        {
            // Without a saved key, _currentTask keeps its default value.
            if (PlayerPrefs.HasKey("TutorialTask"))
            {
                _currentTask = (ETutorialTask) PlayerPrefs.GetInt("TutorialTask");
            }
        }

        private IEnumerator WaitForExecute(float seconds)
        {
            // Twice the screen size puts both panels beyond the visible area.
            var outOffScreen = new Vector3(Screen.width * 2, Screen.height * 2);
            GMatch.Instance.levelController.uiGameController.leaderboardPanel.gameObject.transform.position = outOffScreen;
            GMatch.Instance.levelController.uiGameController.mapController.gameObject.transform.transform.position = outOffScreen;
            yield return new WaitForSeconds(seconds);
            InternalStartExecute();
        }

        private void InternalStartExecute()
        {
            _nextTutorialText = string.Empty;
            PreInitAnimation();
            Debug.Log("Current task : " + _currentTask);
            if (!TutorialAvailable)
            {
                // An unavailable tutorial is saved as completed and falls into the report branch
                // below.
                CurrenTask = ETutorialTask.Completed;
            }
            if (_currentTask == ETutorialTask.Completed)
            {
                Debug.Log("Tutorial already completed");
                NetworkClientManager.Instance.ReportTutorialComplete();
                return;
            }
            remainingTasks.Clear();

            // Example: a saved value of 3 queues the actions for values 3, 4, 5 and 6, skipping
            // None if it falls in that range.
            var taskCount = 7;
            Debug.Log("Task count : " + taskCount);

            var currentTaskInt = (int) _currentTask;
            for (var i = currentTaskInt; i < taskCount; i++)
            {
                // None has no action in _tasks, so it is skipped.
                if (i == (int) ETutorialTask.None)
                {
                    continue;
                }
                var task = (ETutorialTask) i;
                remainingTasks.Enqueue(_tasks[task]);
            }

            EventManager.Instance.CallOnTutorialStartExecute();
            NextTask();
        }

        private void OnDestroy()
        {
            EventManager.OnPlayerStartAccelerate -= OnPlayerStartAccelerate;
            EventManager.OnLeftTurnCompleted -= OnLeftTurnCompleted;
            EventManager.OnRightTurnCompleted -= OnRightTurnCompleted;
        }

        private void OnPlayerStartAccelerate()
        {
            // An event outside the matching task is ignored; for example, a left turn during the
            // acceleration step does nothing.
            if (_currentTask == ETutorialTask.Acceleration &&
                GameThreadManager.Instance.CurrentState == "GameScene")
            {
                SetTutorialText(string.Empty);
                GMatch.Instance.levelController.uiGameController.touchMarkerTutorial1.enabled = false;
                GMatch.Instance.levelController.uiGameController.touchMarkerTutorial2.enabled = false;
                NextTask();
            }
        }

        private void OnLeftTurnCompleted()
        {
            if (_currentTask == ETutorialTask.TurnLeft &&
                GameThreadManager.Instance.CurrentState == "GameScene")
            {
                GMatch.Instance.levelController.uiGameController.touchMarkerTutorial1.enabled = false;
                NextTask();
            }
        }

        private void OnRightTurnCompleted()
        {
            if (_currentTask == ETutorialTask.TurnRight &&
                GameThreadManager.Instance.CurrentState == "GameScene")
            {
                GMatch.Instance.levelController.uiGameController.touchMarkerTutorial2.enabled = false;
                NextTask();
            }
        }

        private void TurnLeftTask()
        {
            Debug.Log("Turn left task");
            // The task is set before the text animates, so the matching event handler accepts the
            // turn immediately.
            CurrenTask = ETutorialTask.TurnLeft;
            SetTutorialText(RemoteMutableData.localeData.response.locale.turnLeftTutorialTask);
            GMatch.Instance.levelController.uiGameController.touchMarkerTutorial1.enabled = true;
            // The marker sits 200 px from the left edge at mid height.
            GMatch.Instance.levelController.uiGameController.touchMarkerTutorial1.transform.position = new Vector3(200, Screen.height/2f);
        }

        private void TurnRightTask()
        {
            Debug.Log("Turn right task");
            CurrenTask = ETutorialTask.TurnRight;
            // Shows the complement title, then, after its animation plus 0.5 s, shows the
            // instruction and the right-side marker.
            SetTutorialText(RemoteMutableData.localeData.response.locale.tutorialComplementTitle, () =>
                {
                    SetTutorialText(RemoteMutableData.localeData.response.locale.turnRightTutorialTask);
                    GMatch.Instance.levelController.uiGameController.touchMarkerTutorial2.enabled = true;
                    GMatch.Instance.levelController.uiGameController.touchMarkerTutorial2.transform.position = new Vector3(Screen.width - 200, Screen.height/2f);
                }, .5f);
        }

        private void AccelerationTask()
        {
            Debug.Log("Acceleration task");
            CurrenTask = ETutorialTask.Acceleration;
            SetTutorialText(RemoteMutableData.localeData.response.locale.tutorialComplementTitle, () =>
                {
                    SetTutorialText(RemoteMutableData.localeData.response.locale.accelerationTutorialTask);
                    GMatch.Instance.levelController.uiGameController.touchMarkerTutorial1.enabled = true;
                    GMatch.Instance.levelController.uiGameController.touchMarkerTutorial2.enabled = true;
                    // The two markers sit 400 px left and right of the screen centre.
                    GMatch.Instance.levelController.uiGameController.touchMarkerTutorial1.transform.position = new Vector3(Screen.width/2f - 400, Screen.height/2f);
                    GMatch.Instance.levelController.uiGameController.touchMarkerTutorial2.transform.position = new Vector3(Screen.width/2f + 400, Screen.height/2f);
                }, .5f);
        }

        private void EatTask()
        {
            Debug.Log("Eat task");
            CurrenTask = ETutorialTask.MealEating;
            _eatComics = ShowEatComics(RemoteMutableData.controlData.response.control.client.eatTutorialComicsDelay);
            // The comic button's listeners are replaced so a click closes this comic; otherwise
            // the coroutine closes it after the configured delay.
            GMatch.Instance.levelController.uiGameController.comicsBtn.onClick.RemoveAllListeners();
            GMatch.Instance.levelController.uiGameController.comicsBtn.onClick.AddListener(ForceCloseEatComics);
            StartCoroutine(_eatComics);
        }

        private IEnumerator ShowEatComics(float delay)
        {
            // The nickname canvas stays hidden until TutorialCompletedTask enables it again.
            GMatch.Instance.levelController.uiGameController.nicknameCanvas.enabled = false;
            _nextTutorialComics = _eatComicsImage;
            GMatch.Instance.levelController.uiGameController.comicsImageTutorialImage.enabled = true;
            SetComics(GMatch.Instance.levelController.uiGameController.comicsImageTutorialImage.rectTransform);
            yield return new WaitForSeconds(delay);
            CloseEatComics();
        }

        private void CloseEatComics()
        {
            // Whichever of the timer or the button arrives second finds a different current task,
            // so NextTask runs only once.
            if (_currentTask == ETutorialTask.MealEating &&
                GameThreadManager.Instance.CurrentState == "GameScene")
            {
                // The eat comic is switched off instantly, while the kill comic slides out through
                // HideComics.
                GMatch.Instance.levelController.uiGameController.comicsImageTutorialImage.enabled = false;
                NextTask();
            }
        }

        private void ForceCloseEatComics()
        {
            Debug.Log("ForceCloseEatComics");
            // Stopping the stored enumerator cancels the timer before the comic closes.
            StopCoroutine(_eatComics);
            CloseEatComics();
        }

        private void KillTask()
        {
            Debug.Log("Kill task");
            CurrenTask = ETutorialTask.EnemyKill;
            _killComics = ShowKillComics(RemoteMutableData.controlData.response.control.client.killTutorialComicsDelay);
            GMatch.Instance.levelController.uiGameController.comicsBtn.onClick.RemoveAllListeners();
            GMatch.Instance.levelController.uiGameController.comicsBtn.onClick.AddListener(ForceCloseKillComics);
            StartCoroutine(_killComics);
        }

        private IEnumerator ShowKillComics(float delay)
        {
            GMatch.Instance.levelController.uiGameController.nicknameCanvas.enabled = false;
            _nextTutorialComics = _killComicsImage;
            GMatch.Instance.levelController.uiGameController.comicsImageTutorialImage.enabled = true;
            SetComics(GMatch.Instance.levelController.uiGameController.comicsImageTutorialImage.rectTransform);
            yield return new WaitForSeconds(delay);
            CloseKillComics();
        }

        private void CloseKillComics()
        {
            if (_currentTask == ETutorialTask.EnemyKill &&
                GameThreadManager.Instance.CurrentState == "GameScene")
            {
                HideComics(GMatch.Instance.levelController.uiGameController.comicsImageTutorialImage.rectTransform);
                NextTask();
            }
        }

        private void ForceCloseKillComics()
        {
            Debug.Log("ForceCloseKillComics");
            StopCoroutine(_killComics);
            CloseKillComics();
        }

        private void TutorialCompletedTask()
        {
            CurrenTask = ETutorialTask.Completed;
            SetTutorialText(RemoteMutableData.localeData.response.locale.tutorialCompletedTitle);
            GMatch.Instance.levelController.uiGameController.nicknameCanvas.enabled = true;
            // With the queue empty, this starts the completion coroutine while the completed
            // caption is still animating.
            NextTask();
        }

        /// <summary>
        /// Each task or its handler calls this again, which moves the tutorial through the queue.
        /// </summary>
        private void NextTask()
        {
            if (remainingTasks.Count > 0)
            {
                var task = remainingTasks.Dequeue();
                task();
            }
            else
            {
                Debug.Log("Tutorial completed");
                StartCoroutine(WaitForShowCompletedState());
            }

        }

        private IEnumerator WaitForShowCompletedState()
        {
            NetworkClientManager.Instance.ReportTutorialComplete();
            yield return new WaitForSeconds(2);
            // Runs 2 s after the completion report.
            GMatch.Instance.levelController.LeaveSession();
        }
    }
}
