// Stand-in for UIWidgets' Switch: an on/off control that keeps its state and raises OnValueChanged; a click flips it.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIWidgets
{
	[System.Serializable]
	public class SwitchEvent : UnityEvent<bool> { }

	public class Switch : Selectable, IPointerClickHandler
	{
		[SerializeField]
		private bool isOn;

		public SwitchEvent OnValueChanged = new SwitchEvent();

		public bool IsOn
		{
			get => isOn;
			set
			{
				if (isOn == value) return;
				isOn = value;
				OnValueChanged.Invoke(isOn);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable()) IsOn = !IsOn;
		}
	}
}
