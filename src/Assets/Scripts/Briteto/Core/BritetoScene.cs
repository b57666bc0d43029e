using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.InputModule;
using Briteto.ContentLibrary.ScreensModule;

namespace Briteto
{
	/// <summary>
	/// Each 'Scene' will have its own Scene object as well as initial screens to load in screenGroup when started.
	/// Will also be responsible for handling linking human controllers with player actors in scene.
	/// </summary>
	public class BritetoScene : BritetoBehaviour
	{
		public const int numPlayerActors = 4;

		public string[] subScenes;

		[Tooltip("If this value is set and once all SubScenes are loaded, this scene will be set as active scene, bringing along all it's lighting settings")]
		public string globalSettingsScene;

		[SerializeField] private ScreenGroup screenGroup;

		/// <summary>
		/// Simple array for human will be mapped directly to player actors, with equal size to the max amount of human players a game can have.
		/// </summary>
		protected BritetoActor[] playerActors;

		/// <summary>
		/// These are the overall jobs the scene needs to load, basically other tasks such as screens
		/// </summary>
		public List<Job> LoadJobs { get; set; }

		public bool IsLoaded { get; set; }

		public bool IsInitialised { get; set; }
		

		protected override void Awake()
		{
			base.Awake();

			// Set instance, player actors sized by the input manager
			if (BritetoSceneManager.SetCurrentScene(this) && BritetoInputManager.Instance)
			{
				playerActors = new BritetoActor[BritetoInputManager.Instance.PlayerCount];
			}
		}

		protected override void OnDestroy()
		{
			if (screenGroup != null)
			{
				screenGroup.DestroyScreens();
			}

			base.OnDestroy();
		}

		public void SceneAwake()
		{
			StartCoroutine(AwakeCoroutine());
		}

		private IEnumerator AwakeCoroutine()
		{
			LoadJobs = new List<Job>();

			// Load Screens asynchorously, 
			if (screenGroup != null)
			{
				// First Job
				Job loadScreensjob = new Job(() => screenGroup.hasLoaded);
				LoadJobs.Add(loadScreensjob);

				StartCoroutine(screenGroup.LoadScreensAsync(this));
			}

			// Call Load
			Load();

			// Wait for all LoadJobs
			if (LoadJobs.Count > 0)
			{
				yield return StartCoroutine(Job.WaitForJobs(LoadJobs));
			}

			yield return null;

			// Loaded!
			IsLoaded = true;
		}

		/// <summary>
		/// Callback for when this respective scene has been loaded, it can contain load jobs or perform work itself
		/// </summary>
		protected virtual void Load()
		{
		}

		protected virtual void LoadJobsComplete()
		{
		}

		public virtual void SceneInitialise()
		{
			IsInitialised = true;
		}

		public virtual void SceneBegin()
		{
		}

		public virtual void SceneUpdate()
		{
		}

		/// <summary>
		/// Possess and state a new BritetoActor to physical input, override current actor for that physical port 
		/// if occupied
		/// </summary>
		public virtual void HumanPossess<T>(int physicalControllerIndex, T PlayerActor) where T : BritetoActor
		{
			if (physicalControllerIndex >= 0 && physicalControllerIndex < playerActors.Length)
			{
				// Unpossess current player on port
				HumanUnpossess(physicalControllerIndex);

				// Set new player actor
				playerActors[physicalControllerIndex] = PlayerActor;

				PlayerActor.AssignPlayerIndex(physicalControllerIndex);

				BritetoInputManager.Instance.HumanPossess(physicalControllerIndex, PlayerActor.GetActorBrain<BritetoActorBrain>().GetInputController<BritetoInputControllerCharacter>());
			}
			else
			{
				HumanUnpossess(physicalControllerIndex);

				BritetoInputManager.Instance.HumanPossess(physicalControllerIndex, PlayerActor.GetActorBrain<BritetoActorBrain>().GetInputController<BritetoInputControllerCharacter>());
			}
		}

		public void OnHumanPossessed(int playerIndex, BritetoActor playerActor)
		{
			if (playerIndex >= 0 && playerIndex < playerActors.Length)
			{
				playerActors[playerIndex] = playerActor;
				playerActor.AssignPlayerIndex(playerIndex);
			}
		}

		/// <summary>
		/// Unpossess the BritetoActor currently set to the physical input port, if any
		/// </summary>
		public virtual void HumanUnpossess(int physicalControllerIndex)
		{
			if (physicalControllerIndex >= 0 && physicalControllerIndex < playerActors.Length)
			{
				if (null != playerActors[physicalControllerIndex])
				{
					playerActors[physicalControllerIndex].UnassignPlayerIndex();
				}

				playerActors[physicalControllerIndex] = null;

				BritetoInputManager.Instance.HumanPossess(physicalControllerIndex, null);
			}
		}

		/// <summary>
		/// Grabs a reference for a typed player actor, passes in most likely default value for player index for human possessed actors
		/// </summary>
		/// <param name="playerIndex"></param>
		/// <returns>
		/// Either a typed reference to the player actor or null if invalid index or not the correct type
		/// </returns>
		public virtual T GetPlayerActor<T>(int playerIndex = 0) where T : BritetoActor
		{
			if (playerIndex >= 0 && playerIndex < playerActors.Length)
			{
				return playerActors[playerIndex] as T;
			}

			return null;
		}


	}
}
