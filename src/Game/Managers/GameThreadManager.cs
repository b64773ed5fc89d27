using Game.Fsms;
using Garmerel.Const;
using Garmerel.Native.Crossplatform;
using Garmerel.Network;
using Garmerel.Utils;
using UnityEngine.EventSystems;

namespace Game.Managers
{
    /// <summary>
    /// The start of the game: sets up the native plug-ins, the file log and the packet pool, runs
    /// GameFsm (LoadScene, MenuScene, GameScene) from Start, and hosts coroutines that must
    /// outlive a scene.
    /// </summary>
    public class GameThreadManager : Singleton<GameThreadManager>
    {
        private const int NET_POOL_SIZE = 64;

        private GameFsm _gameFsm;
        private EventSystem _eventSystem;

        public string CurrentState
        {
            get { return _gameFsm.CurrentState; }
        }

        public string PrevState
        {
            get { return _gameFsm.PrevState; }
        }

        /// <summary>
        /// The UI event system found in the loaded scenes, kept across scene loads.
        /// </summary>
        public EventSystem EventSystem
        {
            get
            {
                if (_eventSystem == null)
                {
                    _eventSystem = FindObjectOfType<EventSystem>();
                    if (_eventSystem != null)
                    {
                        DontDestroyOnLoad(_eventSystem.gameObject);
                    }
                }
                return _eventSystem;
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            FileAutologger.Instance.Start();
            Garmerel.Native.Crossplatform.SharedPrefs.Init();
            DeviceInfo.Init();

            _gameFsm = new GameFsm();
            _gameFsm.AddState(GameFsmState.LOAD_SCENE);
            _gameFsm.AddState(GameFsmState.MENU_SCENE);
            _gameFsm.AddState(GameFsmState.GAME_SCENE);
        }

        private void Start()
        {
            // NetPool sets its Instance in its own Awake; by Start every object of the first scene
            // has woken, so one is added here only if the scene has none.
            if (NetPool.Instance == null)
            {
                gameObject.AddComponent<NetPool>();
            }
            NetPool.Instance.Create(NET_POOL_SIZE);

            _gameFsm.EnterState(GameFsmState.LOAD_SCENE);
        }

        private void Update()
        {
            _gameFsm.Update();
        }

        /// <summary>
        /// With isForce the state is entered again even if it is the current one.
        /// </summary>
        public void ChangeState(string state, bool isForce)
        {
            if (!isForce && state == _gameFsm.CurrentState)
            {
                return;
            }
            _gameFsm.EnterState(state);
        }
    }
}
