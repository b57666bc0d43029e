/*
 * Button that flips a boolean on each accepted click, pushes the new value into the animator's
 * IsOn parameter and raises OnValueChanged with it.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class AnimatedUISwitch : Button
	{
		static readonly int AnimationBoolIsOn = UnityEngine.Animator.StringToHash("IsOn");

		private bool isOn = false;
		public bool IsOn
		{
			get { return isOn; }
			set
			{
				// Setting the property always drives the animator and fires the event, even when
				// the value is unchanged.
				isOn = value;
				animator.SetBool(AnimationBoolIsOn, isOn);
				OnValueChanged.Invoke(isOn);
			}
		}

		public UnityEventBool OnValueChanged = new UnityEventBool();

		public override void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			// Toggled before the base click runs, so OnValueChanged listeners hear the new state
			// before the button's own onClick handlers.
			IsOn = !IsOn;
			base.OnPointerClick(eventData);
		}
	}
}
