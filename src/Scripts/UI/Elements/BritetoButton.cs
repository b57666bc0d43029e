/*
 * Unity UI button whose look is driven only through animator bool and trigger parameters. Its lock
 * state sends clicks and submits to OnClickLocked instead of onClick. Hovering moves selection
 * onto the button, selection starts an optional hover countdown, and releasing a press away from
 * the button hands selection to the first button under the pointer. Clicks, submits and an
 * optional polled input action all end in onClick, whose listener stamps the Activated message
 * hash and then raises the message event to subscribers.
 */
using System.Collections;
using Briteto;
using Briteto.ContentLibrary.InputModule;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Briteto.ContentLibrary.UIModule
{
	public class BritetoButton : Button, IBritetoMessageReceiver, IBritetoMessageSender, IBritetoElementId
	{
		/// <summary>
		/// Stored in MessageHash just before the Activated message is raised, so receivers can tell
		/// which message the sender carries.
		/// </summary>
		public static readonly int MESSAGE_ID_ACTIVATED = "Activated".ToHash();

		public event OnBritetoMessageEventReceived OnBritetoMessageEventReceived;

		[Header("Animator Parameters")]
		[SerializeField]
		private string pressedString = "Pressed";
		[SerializeField]
		private string pressedTriggerString = "PressedTrigger";
		[SerializeField]
		[FormerlySerializedAs("highlight")]
		private string highlightString = "Highlight";
		[SerializeField]
		private string attentionString = "Attention";
		[SerializeField]
		private string lockedString = "Locked";

		[Header("Animator States")]
		[SerializeField]
		private string highlightStateName = "Highlight";

		public UnityEvent OnClickLocked;
		public UnityEvent OnSelected;
		public UnityEvent OnDeselected;
		public UnityEvent OnHoverTimerExpired;

		[SerializeField]
		[Tooltip("The name used for message events.\nWhen being hashes, any spaces will be removed and is case-insensitive.")]
		private string elementId;
		/// <summary>
		/// Hash of elementId, set in Awake; both interface setters overwrite it.
		/// </summary>
		public int ElementIdHash { get; private set; }

		[SerializeField]
		[Tooltip("Optional Rewired action that can also trigger the button click.")]
		private string actionString;

		[Header("Settings")]
		[SerializeField]
		private bool locked;
		[SerializeField]
		private bool attention;
		/// <summary>
		/// Seconds the button must stay selected before OnHoverTimerExpired fires; zero or less
		/// turns the timer off.
		/// </summary>
		[SerializeField]
		private float hoverTimer;

		private Coroutine hoverTimerCoroutine;
		private WaitForSeconds hoverTimerWaitForSeconds;

		public int MessageHash
		{
			get;
			private set;
		}
		/// <summary>
		/// True when an action name is set; UpdateInputActions does nothing otherwise.
		/// </summary>
		public bool RequiresInputActionUpdate { get { return actionString != null; } }


		void IBritetoElementId.SetElementId(string newElementId)
		{
			ElementIdHash = newElementId.ToHash();
		}

		void IBritetoElementId.SetElementIdHash(int newElementIdHash)
		{
			ElementIdHash = newElementIdHash;
		}

		public void ReceiveBritetoMessageEvent(IBritetoMessageSender sender)
		{
			// A null sender or no subscribers makes this a no-op.
			if (sender != null && OnBritetoMessageEventReceived != null)
			{
				OnBritetoMessageEventReceived(sender);
			}
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			// A locked button swallows the click: base handling, which fires onClick, is skipped
			// and OnClickLocked runs instead.
			if (!locked)
			{
				base.OnPointerClick(eventData);
				return;
			}
			OnClickLocked.Invoke();
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);

			if (animator != null)
			{
				animator.SetBool(pressedString, true);
			}
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);

			// If the pointer is released away from this button, its selection is dropped and given
			// to the first BritetoButton in the hovered list, if any; otherwise only the pressed
			// animation is cleared.
			if (!eventData.hovered.Contains(gameObject))
			{
				OnDeselect(eventData);
				BritetoButton button;

				foreach (var overGameObject in eventData.hovered)
				{
					button = overGameObject.GetComponent<BritetoButton>();
					if (button != null)
					{
						button.Select();
						break;
					}
				}
			}
			else if (animator != null)
			{
				animator.SetBool(pressedString, false);
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			// Re-entering while this button still owns the press restores the pressed look, and
			// hovering with no press in progress takes selection. If another object owns the
			// press, nothing happens, base handling included.
			if (eventData.pointerPress == gameObject)
			{
				base.OnPointerEnter(eventData);

				if (animator != null)
				{
					animator.SetBool(pressedString, true);
				}
			}
			else if (eventData.pointerPress == null && interactable)
			{
				base.OnPointerEnter(eventData);

				// Deselect anything else then select this button
				SelectableUtility.Deselect();
				this.Select();
			}
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);

			// While this button owns the press it keeps its selection when the pointer leaves;
			// OnPointerUp settles it on release.
			if (eventData.pointerPress != gameObject)
			{
				OnDeselect(eventData);
			}
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ShowHighlight();
			OnSelected.Invoke();

			// Restarts the countdown, so reselecting the button resets it.
			StartHoverTimerCoroutine();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);
			HideHighlight();
			OnDeselected.Invoke();

			StopHoverTimerCoroutine();
		}

		public override void OnSubmit(BaseEventData eventData)
		{
			// Without an animator the default of true lets submit through; with one, submit acts
			// only while layer 0 is in the highlight state.
			if (IsInHighlightState(true))
			{
				if (animator != null)
				{
					animator.SetTrigger(pressedTriggerString);
					// Steps the animator by a near-zero time so the trigger is processed at once.
					animator.Update(Mathf.Epsilon);
				}

				if (!locked)
				{
					base.OnSubmit(eventData);
				}
				else
				{
					OnClickLocked.Invoke();
				}
			}
		}

		public bool IsLocked()
		{
			// Either condition counts: a non-interactable button reports locked even when locked
			// is false.
			return !interactable || locked;
		}

		public bool IsInHighlightState(bool @default = false)
		{
			var value = @default;

			if (animator != null)
			{
				value = animator.IsInState(highlightStateName, 0);
			}

			return value;
		}

		public void ToggleAttention()
		{
			SetAttention(!attention);
		}

		public void ToggleLocked()
		{
			SetLocked(!locked);
		}

		public void SetAttention(bool value)
		{
			attention = value;

			if (animator != null)
			{
				animator.SetBool(attentionString, value);
			}
		}

		public void SetLocked(bool isLocked)
		{
			locked = isLocked;

			if (animator != null)
			{
				animator.SetBool(lockedString, isLocked);
			}
		}

		public void ShowHighlight()
		{
			if (animator != null)
			{
				animator.SetBool(highlightString, true);
			}
		}

		public void HideHighlight()
		{
			if (animator != null)
			{
				animator.SetBool(highlightString, false);
				animator.SetBool(pressedString, false);
			}
		}

		public void SetInteractable(bool interactable)
		{
			this.interactable = interactable;

			if (animator != null)
			{
				// Uses the same Locked parameter as SetLocked, so whichever of the two runs last
				// decides the locked look.
				animator.SetBool(lockedString, !interactable);
			}
		}

		public void TestButton()
		{
			Debug.Log("Button Pressed: " + gameObject.name, this);
		}

		protected override void Awake()
		{
			base.Awake();

			// Update element id from serialized value
			((IBritetoElementId)this).SetElementId(elementId);


			// With Selectable's built-in transition off, the visual state comes only from the
			// animator parameters set in this class.
			transition = Transition.None;
			// Pushes the serialized flags into the animator so it starts in the matching state.
			SetLocked(locked);
			SetAttention(attention);

			if (hoverTimer > 0)
			{
				// Cached once here and reused by every countdown.
				hoverTimerWaitForSeconds = new WaitForSeconds(hoverTimer);
			}

			onClick.AddListener(OnActivated);
		}

		public void UpdateInputActions()
		{
			if (actionString != null)
			{
				// The interactable check runs first, so the input query is skipped for disabled
				// buttons. The click goes through OnPointerClick with fresh event data, so it
				// behaves like a pointer click.
				if (interactable && BritetoInputManager.ActionPressedS(actionString))
				{
					if (!locked)
					{
						OnPointerClick(new PointerEventData(EventSystem.current));
					}
					else
					{
						OnClickLocked.Invoke();
					}
				}
			}
		}

		void OnActivated()
		{
			// Set before the event is raised so receivers reading MessageHash see the Activated
			// value.
			MessageHash = MESSAGE_ID_ACTIVATED;

			if (OnBritetoMessageEventReceived != null)
			{
				OnBritetoMessageEventReceived(this);
			}
		}

		IEnumerator UpdateHoverTimer()
		{
			yield return hoverTimerWaitForSeconds;
			OnHoverTimerExpired.Invoke();
		}

		void StartHoverTimerCoroutine()
		{
			if (hoverTimer > 0)
			{
				// Stopping first also nulls the handle, so a new countdown always starts.
				StopHoverTimerCoroutine();

				if (hoverTimerCoroutine == null)
				{
					hoverTimerCoroutine = StartCoroutine(UpdateHoverTimer());
				}
			}
		}

		void StopHoverTimerCoroutine()
		{
			if (hoverTimerCoroutine != null)
			{
				StopCoroutine(hoverTimerCoroutine);
				hoverTimerCoroutine = null;
			}
		}
	}
}
