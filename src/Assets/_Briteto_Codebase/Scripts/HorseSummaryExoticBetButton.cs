using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// One exotic bet leg (group) button of a horse summary: selects the horse for that leg, and shows when the bet is boxed.
	/// </summary>
	public class HorseSummaryExoticBetButton : BritetoBehaviour
	{
		[SerializeField] private UIHorseSummaryUpdated parentHorseSummary = null;
		[SerializeField] private int groupIndex = 0;
		[SerializeField] private Button button = null;
		[SerializeField] private ToggleButtonGraphic selectedToggle = null;
		[SerializeField] private GameObject boxedIndicator = null;

		public bool Selected { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			button.onClick.AddListener(() => parentHorseSummary.ButtonEvent_ToggleExoticBetSelection(groupIndex));
		}

		public void SetInteracable(bool interactable)
		{
			button.interactable = interactable;
		}

		public void SetSelected(bool selected, bool boxed)
		{
			Selected = selected;

			if (selected)
			{
				selectedToggle.SetButtonActive(0);
			}
			else
			{
				selectedToggle.SetButtonInactive(0);
			}

			if (boxedIndicator != null)
			{
				boxedIndicator.SetActive(boxed);
			}
		}
	}
}
