// Stand-in for UIWidgets' Switch: an on/off control that keeps its state and raises OnValueChanged.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UIWidgets
{
	[System.Serializable]
	public class SwitchEvent : UnityEvent<bool> { }

	public class Switch : Selectable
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
	}
}
