/*
 * Loads a level in four states entered in order. Initialization shows a splash and finds the
 * LevelController. Loading downloads the scene's asset bundle in a coroutine and waits for both
 * the controller and the bundle. Preparation loads the bundle's scene additively, and Ready hides
 * the splash and connects to the game server. _lastLoadedScene carries the scene name from the
 * download callback to Preparation.
 */
using System.Collections.Generic;
using Garmerel.Bundles;
using Garmerel.FSM;
using UnityEngine;
using UnityEngine.SceneManagement;
using Game.Level;
using Game.Managers;
using Game.Match;
using Game.Network.RuntimeData;
using Garmerel.Utils;
using UnityEngine.Rendering;


namespace Game.Fsms
{
	public class LevelFsm : Fsm
	{
		private AsyncOperation _currentAsyncOp;
		private bool _isPrepareCompleted;
		private bool _isLevelBundleLoaded;

		private string _lastLoadedScene;

		public LevelFsm()
		{
		}

		//==============================================================
		// INITIALIZATION
		//==============================================================

		public void Initialization_OnEnter()
		{
			SplashPanelManager.Instance.ShowInfinitely(803);
			_currentAsyncOp = null;
			// FindObjectOfType returns the first active LevelController, or null if none exists;
			// Loading_OnUpdate reads it every frame.
			FastSingleton<GMatch>.Instance.levelController = 
				GameObject.FindObjectOfType<LevelController>();

			EnterState("Loading");
		}

		//==============================================================
		// LOADING
		//==============================================================

		public void Loading_OnEnter()
		{
			string file = string.Empty;
			string platform = string.Empty;
			
			platform = "and";
			int curScene = 1;
			// Picks the graphics entry for scene id 1 and platform "and"; if several match, the
			// last one wins, and if none match the URL stays empty.
			foreach (var s in RemoteMutableData.sceneData.response.scene)
			{
				if (s.id == curScene)
				{
					foreach (var g in s.graphics)
					{
						if (platform == g.platform)
						{
							file = $"http://dw.game-server.example/neon/{g.data.file}";
						}
					}
				}
			}

			uint crc = 0;
			
			GameThreadManager.Instance.StartCoroutine(DownloadAsset(file, crc));
		}

		private System.Collections.IEnumerator DownloadAsset(string url, uint crc)
		{
			return DLCManager.DownloadAllAssetBundle(url, 0, crc, result =>
			{
				var sceneBundle = DLCManager.GetAssetBundle(url, 0, crc);
				if (sceneBundle == null)
				{
					// The ready flag stays false here, so Loading_OnUpdate never moves on to
					// Preparation.
					Debug.Log("SCENE BUNDLE IS NULL");
				}
				else
				{
					string path = sceneBundle.GetAllScenePaths()[0];
					// Drops the first seven characters of the path, then keeps only the file name
					// without extension as the scene name.
					string unityAssetName = path.Substring(7, path.Length - 7);
					_lastLoadedScene = System.IO.Path.GetFileNameWithoutExtension(unityAssetName);
					Debug.Log("Scene bundle is loaded : " + _lastLoadedScene);
					_isLevelBundleLoaded = true;
				}
			});
		}
		
		public void Loading_OnUpdate()
		{
			if (FastSingleton<GMatch>.Instance.levelController.IsLevelLoaded && _isLevelBundleLoaded)
			{
				EnterState("Preparation");
			}
		}

		public void Loading_OnExit()
		{
			
		}

		//==============================================================
		// PREPARATION
		//==============================================================

		public void Preparation_OnEnter()
		{
			_currentAsyncOp = SceneManager.LoadSceneAsync(_lastLoadedScene, LoadSceneMode.Additive);
			// Set at once, so Preparation_OnUpdate waits only on the async load finishing.
			_isPrepareCompleted = true;
		}

		public void Preparation_OnUpdate()
		{
			if (_isPrepareCompleted && _currentAsyncOp.isDone)
			{
				EnterState("Ready");
			}
		}

		public void Preparation_OnExit()
		{
			
		}

		//==============================================================
		// BEFORE START
		//==============================================================

		public void Ready_OnEnter()
		{
			// GameObject.Find returns null when no object has this name.
			FastSingleton<GMatch>.Instance.levelController.reflectionBox = GameObject.Find("ReflectionBox");
			
			SplashPanelManager.Instance.HideImmediately(803);

			NetworkClientManager.Instance.ConnectToGameServer();
		}

		public void Ready_OnUpdate()
		{
			
		}

		public void Ready_OnExit()
		{
			Debug.Log("Ready OnExit");
			Resources.UnloadUnusedAssets();
		}
	}
}
