using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.Audio;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Briteto
{
	/// <summary>
	/// Base class for a screen, anything that inherits this MonoBehaviour will count as being governed by the ScreenManager
	/// </summary>
	public class BritetoScreen : BritetoBehaviour, System.IComparable<BritetoScreen>, IBritetoMessageSender, IBritetoElementId
	{
		public static readonly int MESSAGE_HASH_SCREEN_ENABLE_COMPLETE = "ScreenEnableComplete".ToHash();
		public static readonly int MESSAGE_HASH_SCREEN_DISABLE_COMPLETE = "ScreenDisableComplete".ToHash();

		public UnityEvent ActionEnableComplete;
		public UnityEvent ActionDisableComplete;
		[SerializeField] private AudioCue EnableAudioCue;
		[SerializeField] private AudioCue DisableAudioCue;

		/// <summary>
		/// Will apply when action is called from screen manager group's enable screen by id
		/// </summary>
		protected string elementId;

		protected int elementIdHash;

		public virtual int ElementIdHash
		{
			get
			{
				if (elementIdHash == 0)
				{
					elementIdHash = gameObject.name.ToHash();
				}

				return elementIdHash;
			}
		}

		public event OnBritetoMessageEventReceived OnBritetoMessageEventReceived;

		/// <summary>
		/// /// When a message event is received, the hash value of that message tells us what the sender is trying to communicate
		/// </summary>
		public int MessageHash { get; protected set; }

		public IBritetoElementId MessageData { get; protected set; }

		/// <summary>
		/// added to access the gameobject name by hash value
		/// </summary>
		public int NameHash { get; set; }

		/// <summary>
		/// List of jobs the screen must complete before it is considered Loaded
		/// </summary>
		public List<Job> LoadJobs { get; set; }

		public bool IsLoaded { get; set; }

		public bool Enabled { get; private set; }

		public bool IsInScreenTransition
		{
			get
			{
				return transitioningState != TransitionState.None;
			}
		}


		[Header("Optimizations")]
		[SerializeField]
		[Tooltip("This must be true for performance! Is a bool so that it does not break current implementation of current screens. Note: This will conflict with a briteto animator!")]
		private bool disableAnimatorOnDisable = false;


		[SerializeField]
		[Tooltip("Fully disables the gameobject when the screen is properly disabled, recommend you use a canvas with toggleCanvasVisibilityWithScreen enabled!")]
		private bool disableGameObjectWithScreen = false;

		[SerializeField]
		protected List<Animator> subAnimatorsToDisable = new List<Animator>();

		[Header("Screen Display")]
		[SerializeField]
		[FormerlySerializedAs("isDisableOnAwake")]
		protected bool StartDisabled = true;

		[Header("Screen Initialisation")]
		[SerializeField]
		private BritetoStringHash parentCanvasId;

		[SerializeField]
		public int SortOrder = 0;

		public int ParentCanvasHash
		{
			get
			{
				return parentCanvasId.Hash;
			}
		}

		[Space]
		[SerializeField]
		protected Canvas screenCanvas;

		[Space]
		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private bool toggleCanvasVisibilityWithScreen = true;

		[SerializeField]
		[FormerlySerializedAs("updateAlphaWithCanvasGroup")]
		private bool updateCanvasGroupAlpha = true;

		[SerializeField]
		private bool updateCanvasGroupInteractivity = true;

		[Header("Screen Transition")]
		[SerializeField]
		private ScreenTransitionEffect transitionEffect = ScreenTransitionEffect.Instant;

		[SerializeField]
		private TranstitionParameters transitionParameters;

		private enum ScreenTransitionEffect
		{
			Instant = 0,
			Transition,
			Animator
		}

		public enum TransitionState
		{
			None = 0,
			ToShowing,
			ToHiding
		}

		private Coroutine screenEnabledDisabledRoutine = null;
		private TransitionState transitioningState = TransitionState.None;
		private float pausedAnimatorSpeed = 1f;
		private int animatorPauseCount = 0;

		[System.Serializable]
		protected class AnimatorParameters
		{
			public string EnabledIdleStateName = "Enabled";
			public string DisabledIdleStateName = "Disabled";
		}

		[SerializeField]
		private AnimatorParameters animatorParameters;

		[Header("Animator Variables")]
		[SerializeField]
		private AnimatorPauseMode animatorPauseMode = AnimatorPauseMode.Never;

		public enum AnimatorPauseMode
		{
			Always,
			Never,
			OnPauseReasons,
			IgnorePauseReasons
		}

		[SerializeField]
		private string[] animatorPauseReasons;

		private int[] animatorPauseReasonHashes;

		[System.Serializable]
		protected class TranstitionParameters
		{
			[Tooltip("Optional")]
			public RectTransform transitionRectTransform;

			[Tooltip("Optional")]
			public CanvasGroup alphaOverTimeCanvas;

			[Header("Enabled State")]
			public Vector2 enabledMinAchor = new Vector2(0f, 0f);
			public Vector2 enabledMaxAchor = new Vector2(1f, 1f);
			public float enabledAlpha = 1f;

			[Header("Disabled State")]
			public Vector2 disabledMinAchor = new Vector2(-1f, 0f);
			public Vector2 disabledMaxAchor = new Vector2(0f, 1f);

			public bool UseDisablingState = false;
			[Header("Disabling State")]
			public Vector2 disablingMinAchor = new Vector2(1f, 0f);
			public Vector2 disablingMaxAchor = new Vector2(2f, 1f);

			public float disabledAlpha = 0f;
			public float Duration = 0.25f;
		}

		/*
		* Getters
		*/
		protected Animator Animator { get; private set; }

		protected virtual bool IsAnimatorTransitioning
		{
			get
			{
				switch (transitionEffect)
				{
				case ScreenTransitionEffect.Animator:
					if (Animator == null)
					{
						return false;
					}

					if (Animator.IsInTransition(0))
					{
						return true;
					}

					if (transitioningState == TransitionState.ToHiding &&
						!string.IsNullOrEmpty(animatorParameters.DisabledIdleStateName) &&
						!Animator.IsInState(animatorParameters.DisabledIdleStateName, 0, false, false))
					{
						return true;
					}

					if (transitioningState == TransitionState.ToShowing &&
						!string.IsNullOrEmpty(animatorParameters.EnabledIdleStateName) &&
						!Animator.IsInState(animatorParameters.EnabledIdleStateName, 0, false, false))
					{
						// This was added because it would go to the exit state of one animator, but the message of coroutine finished 
						// would be called twice weirdly, Once for the exit state of the other screen, but because we only have one coroutine firing
						// screens would be null refrence exceptioning when it tries to transition
						// to the other state, we are tracking if this isn't the state we want to be in even if it technically isn't transitioning
						return true;
					}

					return false;

				case ScreenTransitionEffect.Instant:
					return false;

				case ScreenTransitionEffect.Transition:
					return screenEnabledDisabledRoutine != null;
				}

				Debug.LogError("Unhanded Transition Effect: " + transitionEffect);

				return false;
			}
		}

		protected TransitionState GetTransitioningState()
		{
			return transitioningState;
		}

		#region Monobehaviour overrides
		protected override void Awake()
		{
			if (canvasGroup == null)
			{
				canvasGroup = gameObject.GetComponentSafely<CanvasGroup>();
			}

			base.Awake();

			// Force instant
			Disable(true);
		}


		/// <summary>
		/// Start is provided to be overriden by child screens, I'd recommend you call this first and then performing your end code
		/// </summary>
		public virtual void ScreenAwake()
		{
			LoadJobs = new List<Job>();

			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(AwakeCoroutine());
			}
			else
			{
				Debug.LogWarning("Screen: " + name + " can not run Awake coroutine, Game object is not active in the hierachy");
			}

			if (animatorPauseReasons != null)
			{
				animatorPauseReasonHashes = new int[animatorPauseReasons.Length];
				for (int i = 0; i < animatorPauseReasons.Length; i++)
				{
					animatorPauseReasonHashes[i] = Animator.StringToHash(animatorPauseReasons[i]);
				}
			}
		}

		private IEnumerator AwakeCoroutine()
		{
			// Call Load must set load job if necessecary 
			Load();

			// Wait for all load jobs to complete before assuming load complete
			if (LoadJobs.Count > 0)
			{
				yield return StartCoroutine(Job.WaitForJobs(LoadJobs));
			}
			else
			{
				yield return null;
			}

			// Loaded
			IsLoaded = true;

			// Enable screen after it has loaded
			if (!StartDisabled)
			{
				Enable(true);
			}

			ScreenStart();
		}

		// Callback after setup, simple start for screen, our children don't have to worry about overriding awake
		protected virtual void ScreenStart()
		{
		}

		protected virtual void Load()
		{
			// Main animator interface
			Animator = GetComponent<Animator>();

			if (disableAnimatorOnDisable)
			{
				if (Animator != null)
				{
					if (Animator.isActiveAndEnabled)
					{
						Animator.Update(0f);
					}

					Animator.enabled = false;
				}

				subAnimatorsToDisable.ForEach(subAnimator =>
				{
					if (subAnimator.isActiveAndEnabled)
					{
						subAnimator.Update(0f);
					}

					subAnimator.enabled = false;
				});
			}
		}

		#endregion Monobehaviour overrides


		#region Enable/Disable

		/// <summary>
		/// Enables a screen with transition, and reenables it's children only if the transitionary permits it. 
		/// Various scripts that are friends with GroupScreen should take responsibility for enabling disabling
		/// the screen
		/// 
		/// This is done partly in case the screen destination needs to retain itself without re-instantiating itself, because
		/// of this->
		/// 
		/// If a animation is the cause of enabling or disabling the screen, we can coroutine it to enable itself when finishing
		/// </summary>
		public virtual void Enable(bool instant = false)
		{
			// No need to enable if already enabling
			if (transitioningState == TransitionState.ToShowing)
			{
				return;
			}

			if (disableGameObjectWithScreen)
			{
				gameObject.SetActive(true);
			}

			// Status for this screen
			Enabled = true;

			// Overriden by CoroutineFinished
			transitioningState = TransitionState.ToShowing;

			// Stop any previous coroutine
			if (screenEnabledDisabledRoutine != null)
			{
				StopCoroutine(screenEnabledDisabledRoutine);
			}

			screenEnabledDisabledRoutine = null;

			if (EnableAudioCue != null)
			{
				var audioManager = BritetoAudioManager.Instance;
				if (audioManager != null)
				{
					audioManager.PlayAudioCue(EnableAudioCue);
				}
			}

			if (toggleCanvasVisibilityWithScreen && screenCanvas != null)
			{
				screenCanvas.enabled = true;
			}

			if (canvasGroup != null)
			{
				if (updateCanvasGroupAlpha)
				{
					canvasGroup.alpha = 1f;
				}

				if (updateCanvasGroupInteractivity)
				{
					canvasGroup.interactable = true;
				}
			}

			// Enable Animator
			if (Animator != null)
			{
				if (disableAnimatorOnDisable)
				{
					Animator.enabled = true;
				}
			}

			if (disableAnimatorOnDisable)
			{
				subAnimatorsToDisable.ForEach(x => x.enabled = true);
			}

			switch (transitionEffect)
			{
			case ScreenTransitionEffect.Animator:
				if (null != Animator && Animator.enabled)
				{
					Animator.SetBool("Enabled", true);
				}

				screenEnabledDisabledRoutine = StartCoroutine(WaitForTransitionToComplete(OnEnableComplete));
				break;

			case ScreenTransitionEffect.Transition:
				screenEnabledDisabledRoutine = TransitionScreenContent(true, instant, () => { OnEnableComplete(); });
				break;

			case ScreenTransitionEffect.Instant:
				OnEnableComplete();
				break;
			}
		}

		/*
		* Override screen
		*/
		public virtual void EnableWithData(object data, bool instant = false)
		{
			Enable(instant);
		}

		public virtual void OnEnableComplete()
		{
			if (transitioningState == TransitionState.ToShowing)
			{
				screenEnabledDisabledRoutine = null;
				transitioningState = TransitionState.None;

				EnableGroup(canvasGroup, updateCanvasGroupAlpha,updateCanvasGroupInteractivity);

				// Generic unity event, no need to override screen for this
				if (null != ActionEnableComplete)
				{
					ActionEnableComplete.Invoke();
				}


			}

			SendBritetoMessageEvent(MESSAGE_HASH_SCREEN_ENABLE_COMPLETE);
		}

		/// <summary>
		/// Added the parameter for the other two to allow this to be overriden!
		/// </summary>
		/// <param name="instant">If set to <c>true</c> instant.</param>
		public virtual void Disable(bool instant = false)
		{
			// No need to disable if already disabling
			if (transitioningState == TransitionState.ToHiding)
			{
				return;
			}

			Enabled = false;

			// Overriden by CoroutineFinished
			transitioningState = TransitionState.ToHiding;

			// Stop any previous coroutine
			if (screenEnabledDisabledRoutine != null)
			{
				StopCoroutine(screenEnabledDisabledRoutine);
			}

			screenEnabledDisabledRoutine = null;

			if (DisableAudioCue != null)
			{
				var audioManager = BritetoAudioManager.Instance;
				if (audioManager != null)
				{
					audioManager.PlayAudioCue(DisableAudioCue);
				}
			}

			if (canvasGroup != null && updateCanvasGroupInteractivity)
			{
				canvasGroup.blocksRaycasts = false;
			}

			switch (transitionEffect)
			{
			case ScreenTransitionEffect.Animator:
				if (null != Animator && Animator.enabled)
				{
					Animator.SetBool("Enabled", false);
				}

				if (gameObject.activeSelf)
				{
					screenEnabledDisabledRoutine = StartCoroutine(WaitForTransitionToComplete(OnDisableComplete));
				}

				break;

			case ScreenTransitionEffect.Transition:
				screenEnabledDisabledRoutine = TransitionScreenContent(false, instant, () => OnDisableComplete());
				break;

			case ScreenTransitionEffect.Instant:
				OnDisableComplete();
				break;
			}
		}



		public virtual void OnDisableComplete()
		{
			if (transitioningState == TransitionState.ToHiding)
			{
				screenEnabledDisabledRoutine = null;
				transitioningState = TransitionState.None;

				if (disableAnimatorOnDisable)
				{
					if (Animator != null)
					{
						Animator.Update(0f);
						Animator.enabled = false;
					}

					subAnimatorsToDisable.ForEach(x => x.enabled = false);
				}

				if (disableGameObjectWithScreen)
				{
					// Disable gameobject after screen was successful
					gameObject.SetActive(false);
				}

				DisableGroup(canvasGroup, updateCanvasGroupAlpha, updateCanvasGroupInteractivity);

				if (toggleCanvasVisibilityWithScreen && screenCanvas != null)
				{
					screenCanvas.enabled = false;
				}

				if (null != ActionDisableComplete)
				{
					ActionDisableComplete.Invoke();
				}
			}

			SendBritetoMessageEvent(MESSAGE_HASH_SCREEN_DISABLE_COMPLETE);
		}

		private Coroutine TransitionScreenContent(bool enable, bool instant = false, System.Action finishedCallback = null)
		{
			RectTransform rect = transitionParameters.transitionRectTransform;
			CanvasGroup alphaCanvasGroup = transitionParameters.alphaOverTimeCanvas;

			if (null == rect && null == alphaCanvasGroup)
			{
				finishedCallback();

				return null;
			}

			Vector2 startMinAnchor = Vector2.zero;
			Vector2 startMaxAnchor = Vector2.zero;

			Vector2 desiredMinAnchor = Vector2.zero;
			Vector2 desiredMaxAnchor = Vector2.zero;

			float startAlpha = 0f;
			float desiredAlpha = 0f;

			if (rect != null)
			{
				startMinAnchor = transitionParameters.transitionRectTransform.anchorMin;
				startMaxAnchor = transitionParameters.transitionRectTransform.anchorMax;

				desiredMinAnchor = enable ? transitionParameters.enabledMinAchor : transitionParameters.UseDisablingState && !instant ? transitionParameters.disablingMinAchor : transitionParameters.disabledMinAchor;
				desiredMaxAnchor = enable ? transitionParameters.enabledMaxAchor : transitionParameters.UseDisablingState && !instant ? transitionParameters.disablingMaxAchor : transitionParameters.disabledMaxAchor;
			}

			if (alphaCanvasGroup != null)
			{
				startAlpha = alphaCanvasGroup.alpha;
				desiredAlpha = enable ? transitionParameters.enabledAlpha : transitionParameters.disabledAlpha;
			}

			if (instant)
			{
				if (rect != null)
				{
					rect.anchorMin = desiredMinAnchor;
					rect.anchorMax = desiredMaxAnchor;
				}


				if (alphaCanvasGroup != null)
				{
					alphaCanvasGroup.alpha = desiredAlpha;
				}

				if (null != finishedCallback)
				{
					finishedCallback();
				}

				return null;
			}

			// Perform transition
			return TransitionManager.StartTransition(this, (lerp) =>
			{
				if (rect != null)
				{
					rect.anchorMin = Vector2.Lerp(startMinAnchor, desiredMinAnchor, (float)lerp);
					rect.anchorMax = Vector2.Lerp(startMaxAnchor, desiredMaxAnchor, (float)lerp);
				}

				if (alphaCanvasGroup != null)
				{
					alphaCanvasGroup.alpha = Mathf.Lerp(startAlpha, desiredAlpha, (float)lerp);
				}
			},
			new object[]
			{
				0f,
				1f
			},
			transitionParameters.Duration,
			TransitionManager.TransitionSquareRoot,
			1,
			0f,
			() =>
			{
				if (!enable && transitionParameters.UseDisablingState && rect != null)
				{
					rect.anchorMin = transitionParameters.disabledMinAchor;
					rect.anchorMax = transitionParameters.disabledMaxAchor;
				}
				finishedCallback();
			}
			);
		}

		private IEnumerator WaitForTransitionToComplete(System.Action onCompleteCallback)
		{
			do
			{
				yield return null;
			}
			while (IsAnimatorTransitioning);

			// Done
			onCompleteCallback();

			screenEnabledDisabledRoutine = null;
		}
		#endregion Enable/Disable

		#region OnDestroy
		protected override void OnDestroy()
		{
			if (Singleton<BritetoScreenManager>.Instance == null)
			{
				return;
			}

			base.OnDestroy();
		}
		#endregion OnDestroy

		#region Update

		public virtual void ScreenUpdate()
		{
		}
		#endregion Update

		public override void SetPaused(bool isPause, int pauseType)
		{
			base.SetPaused(isPause, pauseType);

			if (Animator != null)
			{
				bool shouldPause = false;

				switch (animatorPauseMode)
				{
				case AnimatorPauseMode.Always:
					shouldPause = true;
					break;

				case AnimatorPauseMode.IgnorePauseReasons:
					if (animatorPauseReasons != null)
					{
						shouldPause = !System.Array.Exists(animatorPauseReasonHashes, x => x == pauseType);
					}
					break;

				case AnimatorPauseMode.OnPauseReasons:
					if (animatorPauseReasons != null)
					{
						shouldPause = System.Array.Exists(animatorPauseReasonHashes, x => x == pauseType);
					}
					break;
				}

				if (shouldPause)
				{
					if (isPause && animatorPauseCount == 0)
					{
						pausedAnimatorSpeed = Animator.speed;
						Animator.speed = 0f;
					}

					animatorPauseCount += isPause ? 1 : -1;

					if (!isPause && animatorPauseCount == 0)
					{
						Animator.speed = pausedAnimatorSpeed;
					}
				}
			}
		}

		public virtual void Pause(bool paused)
		{
		}

		#region IComparable
		public int CompareTo(BritetoScreen other)
		{
			return SortOrder.CompareTo(other.SortOrder);
		}
		#endregion IComparable

		public bool IsInState(string name)
		{
			return Animator.IsInState(name, 0, true, true);
		}

		void IBritetoElementId.SetElementId(string newElementId)
		{
			elementId = newElementId;
			elementIdHash = elementId.ToHash();
		}

		void IBritetoElementId.SetElementIdHash(int newElementIdHash)
		{
			elementIdHash = newElementIdHash;
		}

		public virtual void ReceiveBritetoMessageEvent(IBritetoMessageSender sender)
		{
			if (OnBritetoMessageEventReceived != null)
			{
				OnBritetoMessageEventReceived(sender);
			}
		}

		protected void SendBritetoMessageEventUpwards(IBritetoMessageSender sender)
		{
			if (OnBritetoMessageEventReceived != null)
			{
				OnBritetoMessageEventReceived(this);
			}
		}

		protected void SendBritetoMessageEvent(int messageHash)
		{
			MessageHash = messageHash;

			if (OnBritetoMessageEventReceived != null)
			{
				OnBritetoMessageEventReceived(this);
			}
		}

		#region 'To String'


		public override string ToString()
		{
			return name + " (" + NameHash + ") Sort Order: " + SortOrder;
		}

		#endregion

		/*
		 * STATIC FUNCTIONS
		 */
		public static void EnableGroup(CanvasGroup canvasGroup, bool updateAlpha = false, bool updateInteractivity = true)
		{
			if (canvasGroup != null)
			{
				if (updateInteractivity)
				{
					canvasGroup.interactable = true;
					canvasGroup.blocksRaycasts = true;
				}

				if (updateAlpha)
				{
					canvasGroup.alpha = 1f;
				}
			}
		}

		public static void DisableGroup(CanvasGroup canvasGroup, bool updateAlpha = false, bool updateInteractivity = true)
		{
			if (canvasGroup != null)
			{
				if (updateInteractivity)
				{
					canvasGroup.interactable = false;
					canvasGroup.blocksRaycasts = false;
				}

				if (updateAlpha)
				{
					canvasGroup.alpha = 0f;
				}
			}
		}
	}
}
