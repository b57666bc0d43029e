/*
 * A race header row that shows a race's title and description and forwards its button clicks to a
 * callback given in Initialise. The panel colour is reset on each Initialise, and a race dated
 * before today is coloured as jumped.
 */
using System;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
	public class UIRaceSummary : BritetoBehaviour
	{
		//--------------------------------------------------------------------
		// Scene Objects
		//--------------------------------------------------------------------
		[Header("Scene Objects")]
		[SerializeField] private BritetoTextMeshProAddOn raceTitle = null;
		[SerializeField] private BritetoTextMeshProAddOn descriptionText = null;
		[SerializeField] private UnityEngine.UI.Image backgroundPanel = null;

		/// <summary>
		/// Set by Initialise; the separate RaceData property is cleared there.
		/// </summary>
		public RaceData RaceSummary { get; private set; }

		//--------------------------------------------------------------------
		// Race Data Summary for that particular header
		//--------------------------------------------------------------------
		public RaceData RaceData { get; set; }

		//--------------------------------------------------------------------
		// Race Colors
		//--------------------------------------------------------------------
		private readonly Color jumpedRaceColor = new Color(0.4117647f, 0.396078444f, 0.156862751f);

		//--------------------------------------------------------------------
		// Race Colors
		//--------------------------------------------------------------------
		private Nullable<Color> defaultBarColor = null;
		public Color DefaultBarBaseColor { get { return defaultBarColor ?? Color.white; } }

		public enum EventType
		{
			Information,
			FormGrid,
			FormGridUpdate,
		}
		private Action<UIRaceSummary, EventType> onClickCallback = null;

		public void Initialise(RaceData raceSummary, Action<UIRaceSummary, EventType> onClickCallback)
		{
			RaceSummary = raceSummary;
			RaceData = null;

			this.onClickCallback = onClickCallback;

			this.gameObject.SetActive(true);
			if (null != backgroundPanel)
			{
				// The first call captures the panel's colour, and later calls restore it, because
				// an earlier race may have left the jumped colour on the panel.
				if (defaultBarColor == null)
				{
					defaultBarColor = backgroundPanel.color;
				}
				else
				{
					backgroundPanel.color = defaultBarColor.Value;
				}
			}

			DateTime raceTime = raceSummary.UserTime;

			// Compares against midnight today, so a race from 23:00 yesterday is coloured but one
			// from earlier today is not.
			if (raceTime < DateTime.Today)
			{
				backgroundPanel.color = jumpedRaceColor;
			}

			// Title Text
			if (string.IsNullOrEmpty(raceSummary.Name))
			{
				// Note: Not on the translation sheet
				raceTitle.SetText("Race {0}", raceSummary.Id.EventNumber.ToString());
			}
			else
			{
				// Note: Not on the translation sheet
				raceTitle.SetText("Race {0} - {1}", raceSummary.Id.EventNumber.ToString(), raceSummary.Name);
			}

			// Description Text
			descriptionText.SetText(string.Format("{0}. {1}. {2}",
					"DISTANCE",
					RaceClassRestrictions.GetClassRestrictionDescription(raceSummary.Classes) ?? "ui_RaceInfo_ClassRestriction_None",
					raceSummary.WeightType
			), false);
		}

		/// <summary>
		/// The buttons here raise Information and FormGrid; nothing is sent when no callback was
		/// given.
		/// </summary>
		public void ButtonInformationClicked()
		{
			if (onClickCallback != null)
			{
				onClickCallback(this, EventType.Information);
			}
		}

		public void ButtonFormGridClicked()
		{
			if (onClickCallback != null)
			{
				onClickCallback(this, EventType.FormGrid);
			}
		}
	}
}
