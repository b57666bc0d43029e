/*
 * Switches a set of UI buttons between on and off looks, changing each button's panel sprite and
 * colour, icon sprite and colour, and label text and colour from values set in the inspector.
 * SetButtonActive works like a radio group: the chosen index gets the on look and every other
 * element gets the off look. ToggleButtons instead flips only the first element between its two
 * looks. Awake applies the starting state from startToggledOn only if no set call has already run,
 * which the toggled flag records.
 */
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class ToggleButtonGraphic : BritetoBehaviour
	{
		[System.Serializable]
		private class ButtonToggleElements
		{
			[Header("Components")]
			public Image PanelImage;

			public Image IconImage;

			public BritetoTextMeshProAddOn text;

			[Header("Panel")]
			public Sprite PanelOnSprite;

			public Sprite PanelOffSprite;

			[Header("Icon")]
			public Sprite IconOnSprite;

			public Sprite IconOffSprite;

			public Color PanelOnColor = Color.white;

			public Color PanelOffColor = Color.white;

			public Color IconOnColor = Color.white;

			public Color IconOffColor = Color.white;

			[Header("Text")]
			public string TextOnString = string.Empty;

			public string TextOffString = string.Empty;

			public Color TextOnColor = Color.white;

			public Color TextOffColor = Color.white;
		}

		[SerializeField]
		private ButtonToggleElements[] toggleElements;

		[SerializeField]
		private int defaultSelected;

		[SerializeField]
		private bool startToggledOn;

		/// <summary>
		/// Current on/off state, read and flipped by ToggleButtons.
		/// </summary>
		private bool isButtonActive;

		/// <summary>
		/// Set by any SetButtonActive or SetButtonInactive call, so Awake keeps a state chosen
		/// before it ran.
		/// </summary>
		private bool toggled;

		protected override void Awake()
		{
			base.Awake();
			if (!toggled)
			{
				if (startToggledOn)
				{
					SetDefaultButtonActive();
				}
				else
				{
					SetAllButtonsInactive();
				}
			}
		}

		public void SetDefaultButtonActive(bool overrideDisabled = false)
		{
			if (overrideDisabled)
			{
				startToggledOn = false;
			}
			SetButtonActive(defaultSelected);
		}

		/// <summary>
		/// Unlike SetButtonInactive, this sets neither the toggled flag nor the on/off state.
		/// </summary>
		public void SetAllButtonsInactive()
		{
			int i = 0;
			for (int count = toggleElements.Length; i < count; i++)
			{
				ButtonToggleElements buttonToggleElements = toggleElements[i];
				if (null != buttonToggleElements.PanelImage)
				{
					if (buttonToggleElements.PanelOnSprite != null && buttonToggleElements.PanelOffSprite != null)
					{
						buttonToggleElements.PanelImage.sprite = buttonToggleElements.PanelOffSprite;
					}
					buttonToggleElements.PanelImage.color = buttonToggleElements.PanelOffColor;
				}
				if (null != buttonToggleElements.IconImage)
				{
					if (buttonToggleElements.IconOnSprite != null && buttonToggleElements.IconOffSprite != null)
					{
						buttonToggleElements.IconImage.sprite = buttonToggleElements.IconOffSprite;
					}
					buttonToggleElements.IconImage.color = buttonToggleElements.IconOffColor;
				}
				if (null != buttonToggleElements.text)
				{
					// An empty off string leaves the current label text in place; only its colour
					// changes.
					if (!string.IsNullOrEmpty(buttonToggleElements.TextOffString))
					{
						buttonToggleElements.text.SetText(buttonToggleElements.TextOffString);
					}
					buttonToggleElements.text.TextComponent.color = buttonToggleElements.TextOffColor;
				}
			}
		}

		public void SetButtonInactive(int buttonIndex = 0)
		{
			toggled = true;
			// buttonIndex must lie within toggleElements.
			ButtonToggleElements buttonToggleElements = toggleElements[buttonIndex];
			if (null != buttonToggleElements.PanelImage)
			{
				if (buttonToggleElements.PanelOnSprite != null && buttonToggleElements.PanelOffSprite != null)
				{
					buttonToggleElements.PanelImage.sprite = buttonToggleElements.PanelOffSprite;
				}
				buttonToggleElements.PanelImage.color = buttonToggleElements.PanelOffColor;
			}
			if (null != buttonToggleElements.IconImage)
			{
				if (buttonToggleElements.IconOnSprite != null && buttonToggleElements.IconOffSprite != null)
				{
					buttonToggleElements.IconImage.sprite = buttonToggleElements.IconOffSprite;
				}
				buttonToggleElements.IconImage.color = buttonToggleElements.IconOffColor;
			}
			if (null != buttonToggleElements.text)
			{
				if (!string.IsNullOrEmpty(buttonToggleElements.TextOffString))
				{
					buttonToggleElements.text.SetText(buttonToggleElements.TextOffString);
				}
				buttonToggleElements.text.TextComponent.color = buttonToggleElements.TextOffColor;
			}
			isButtonActive = false;
		}

		public void SetButtonActive(int buttonIndex = 0)
		{
			toggled = true;
			for (int i = 0; i < toggleElements.Length; i++)
			{
				// Every element other than the chosen one is turned off through SetButtonInactive,
				// so an index of -1 or one past the array turns them all off.
				if (i != buttonIndex)
				{
					SetButtonInactive(i);
					continue;
				}
				ButtonToggleElements buttonToggleElements = toggleElements[i];
				if (null != buttonToggleElements.PanelImage)
				{
					if (buttonToggleElements.PanelOnSprite != null && buttonToggleElements.PanelOffSprite != null)
					{
						buttonToggleElements.PanelImage.sprite = buttonToggleElements.PanelOnSprite;
					}
					buttonToggleElements.PanelImage.color = buttonToggleElements.PanelOnColor;
				}
				if (null != buttonToggleElements.IconImage)
				{
					if (buttonToggleElements.IconOnSprite != null && buttonToggleElements.IconOffSprite != null)
					{
						buttonToggleElements.IconImage.sprite = buttonToggleElements.IconOnSprite;
					}
					buttonToggleElements.IconImage.color = buttonToggleElements.IconOnColor;
				}
				if (null != buttonToggleElements.text)
				{
					if (!string.IsNullOrEmpty(buttonToggleElements.TextOnString))
					{
						buttonToggleElements.text.SetText(buttonToggleElements.TextOnString);
					}
					buttonToggleElements.text.TextComponent.color = buttonToggleElements.TextOnColor;
				}
				isButtonActive = true;
			}
		}

		public void SetButtonActive(GameObject button)
		{
			// Finds the element whose panel image sits under a Button on the given object; with no
			// match FindIndex returns -1 and every button ends up off. Each element needs a
			// PanelImage for this search.
			int index = System.Array.FindIndex(toggleElements, (ButtonToggleElements x) => x.PanelImage.GetComponentInParent<Button>()?.gameObject == button);
			SetButtonActive(index);
		}

		private void ToggleButtons()
		{
			isButtonActive = !isButtonActive;
			// Only the first element takes part in toggling; the others keep their look.
			ButtonToggleElements buttonToggleElements = toggleElements[0];
			if (null != buttonToggleElements.PanelImage)
			{
				if (buttonToggleElements.PanelOnSprite != null && buttonToggleElements.PanelOffSprite != null)
				{
					buttonToggleElements.PanelImage.sprite = (isButtonActive ? buttonToggleElements.PanelOnSprite : buttonToggleElements.PanelOffSprite);
				}
				buttonToggleElements.PanelImage.color = (isButtonActive ? buttonToggleElements.PanelOnColor : buttonToggleElements.PanelOffColor);
			}
			if (null != buttonToggleElements.IconImage)
			{
				if (buttonToggleElements.IconOnSprite != null && buttonToggleElements.IconOffSprite != null)
				{
					buttonToggleElements.IconImage.sprite = (isButtonActive ? buttonToggleElements.IconOnSprite : buttonToggleElements.IconOffSprite);
				}
				buttonToggleElements.IconImage.color = (isButtonActive ? buttonToggleElements.IconOnColor : buttonToggleElements.IconOffColor);
			}
			if (null != buttonToggleElements.text)
			{
				// Text is swapped only when both strings are set, whereas SetButtonActive and
				// SetButtonInactive need only the string they apply.
				if (!string.IsNullOrEmpty(buttonToggleElements.TextOnString) && !string.IsNullOrEmpty(buttonToggleElements.TextOffString))
				{
					buttonToggleElements.text.SetText(isButtonActive ? buttonToggleElements.TextOnString : buttonToggleElements.TextOffString);
				}
				buttonToggleElements.text.TextComponent.color = (isButtonActive ? buttonToggleElements.TextOnColor : buttonToggleElements.TextOffColor);
			}
		}

		public void ButtonEvent_SetButtonAsActive(int buttonIndex)
		{
			SetButtonActive(buttonIndex);
		}

		public void ButtonEvent_ToggleButton()
		{
			ToggleButtons();
		}
	}
}
