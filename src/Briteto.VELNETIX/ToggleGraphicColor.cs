/*
 * Colours a group of UI graphics with one of two inspector colours according to an on/off flag,
 * which a button handler can flip, and reports changes through OnValueChanged.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class ToggleGraphicColor : MonoBehaviour, IToggleEvent
	{
		[SerializeField]
		protected Graphic[] graphics;

		[SerializeField]
		protected Color colorOn = Color.white;

		[SerializeField]
		protected Color colorOff = Color.white;

		private bool isOn;

		public UnityEventBool OnValueChanged = new UnityEventBool();

		public bool IsOn
		{
			get
			{
				return isOn;
			}
			set
			{
				// With no graphics assigned, the setter returns early, so isOn keeps its old value
				// and no event fires.
				if (graphics == null)
				{
					return;
				}
				int graphicCount = graphics.Length;
				if (0 >= graphicCount)
				{
					return;
				}
				for (int i = 0; i < graphicCount; i++)
				{
					graphics[i].color = (value ? colorOn : colorOff);
					isOn = value;
					OnValueChanged.Invoke(isOn);
				}
			}
		}

		public void ButtonEvent_ToggleIsOn()
		{
			IsOn = !IsOn;
		}
	}
}
