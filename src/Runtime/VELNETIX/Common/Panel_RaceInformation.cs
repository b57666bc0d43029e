/*
 * Fills a race-information panel from a RaceData record and keeps its start-time header current.
 * ShowInformation writes every field, hides the panel when given null, and subscribes
 * UpdateStartTime to event time updates. HideInformation removes that subscription.
 * UpdateStartTime relies on the RaceId stored by ShowInformation to ignore updates for other
 * races, so ShowInformation must run first.
 */
using System;
using UnityEngine;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using TMPro;

namespace Briteto.VELNETIX
{
	public class PanelRaceInformation : BritetoBehaviour
	{
		#region Variables
		[Header("Scene Objects")]
		[SerializeField] private BritetoTextMeshProAddOn RaceNoAndLocationTime = default(BritetoTextMeshProAddOn);
		[SerializeField] private BritetoTextMeshProAddOn RaceName = default(BritetoTextMeshProAddOn);
		[SerializeField] private InformationRow Distance = default(InformationRow);
		[SerializeField] private BritetoTextMeshProAddOn Classes = default(BritetoTextMeshProAddOn);
		[SerializeField] private InformationRow WeightType = default(InformationRow);
		[SerializeField] private BritetoTextMeshProAddOn MinHcpWeight = default(BritetoTextMeshProAddOn);
		[SerializeField] private BritetoTextMeshProAddOn JockeyRestriction = default(BritetoTextMeshProAddOn);
		[SerializeField] private BritetoTextMeshProAddOn AgeRestriction = default(BritetoTextMeshProAddOn);
		[SerializeField] private BritetoTextMeshProAddOn SexRestriction = default(BritetoTextMeshProAddOn);
		[SerializeField] private BritetoTextMeshProAddOn ExpectedTrackCondition = default(BritetoTextMeshProAddOn);
		[SerializeField] private GameObject trackSurfaceBlock = default;
		[SerializeField] private BritetoTextMeshProAddOn trackSurfaceText = default(BritetoTextMeshProAddOn);
		[SerializeField] private BritetoTextMeshProAddOn TotalPrizeMoney = default(BritetoTextMeshProAddOn);
		[SerializeField] private BritetoTextMeshProAddOn Runners = default(BritetoTextMeshProAddOn);
		[SerializeField] private InformationRow earlyScratches = default(InformationRow);

		[Header("Debug Information")]
		[SerializeField] private GameObject debugBlock = default;
		[SerializeField] private BritetoTextMeshProAddOn debugText = default(BritetoTextMeshProAddOn);

		/// <summary>
		/// Event id of the race last shown, which UpdateStartTime compares incoming races against.
		/// It stays null until ShowInformation gets a non-null race, and hiding the panel does not
		/// clear it.
		/// </summary>
		public string RaceId { get; private set; }
		#endregion

		protected override void Awake()
		{
			base.Awake();

			// The debug block starts hidden on every instance, whatever its state in the scene.
			debugBlock.SetActive(false);
		}

		public void ShowInformation(RaceData raceData)
		{
			if (null == raceData)
			{
				// external code may try to "hide" a race panel that's already deactivated 
				// so grab onto Race Panel itself rather than BG panel when deactivating
				// (it only has a minor visual effect)
				if(base.gameObject.activeSelf)
				{
					base.gameObject.SetActive(false);
				}
				return;
			}

			// HideInformation is the only place this subscription is removed, so hiding the panel
			// by passing a null race leaves it in place.
			EventDataManager.SubscribeToEventTimeUpdate(UpdateStartTime);

			if (!base.gameObject.activeSelf)
			{
				base.gameObject.SetActive(true);
			}

			// Race Number Header
			RaceId = raceData.Id.EventId;

			// When the viewer's time differs from the track's local time the header shows both,
			// e.g. race 4 at the user's 14:30 with local 12:30. Otherwise only the user time is
			// given.
			if (raceData.UserTime != raceData.TimeLocal)
			{
				RaceNoAndLocationTime.SetText("ui_MeetingInformation_RaceTimeHeader_Local",
					raceData.Id.EventNumber.ToString(), raceData.UserTime.ToShortTimeString(), raceData.TimeLocal.ToShortTimeString());
			}
			else
			{
				RaceNoAndLocationTime.SetText("ui_MeetingInformation_RaceTimeHeader", raceData.Id.EventNumber.ToString(), raceData.UserTime.ToShortTimeString());
			}

			// Other header text
			RaceName.SetText("{0}", raceData.Name);

			Distance.SetDistance(raceData.Distance);

			Classes.SetText("{0}", RaceClassRestrictions.GetClassRestrictionDescription(raceData.Classes));

			// Common fields
			if (String.IsNullOrEmpty(raceData.WeightType))
			{
				// A missing or empty weight type hides the row entirely instead of showing a blank
				// value.
				WeightType.HideInformation();
			}
			else
			{
				WeightType.SetInformation("{0}", raceData.WeightType);
			}

			// The minimum handicap weight is always labelled in kilograms and its value is not
			// converted. A missing value shows the not-applicable text.
			var minHandicapUnits = WeightUnits.Kilograms;
			if (raceData.MinHandicapWeight.HasValue)
			{
				MinHcpWeight.SetText("{0}" + minHandicapUnits.GetLocalisationCode(true), raceData.MinHandicapWeight.Value.ToString("0.#'"));
			}
			else
			{
				MinHcpWeight.SetText("ui_NotApplicable", false);
			}

			// A null restriction falls back to the open-restriction key. An empty string is passed
			// through unchanged.
			JockeyRestriction.SetText("{0}", raceData.Restrictions.Jockey ?? "ui_OpenRestriction");
			AgeRestriction.SetText("{0}", raceData.Restrictions.Age ?? "ui_OpenRestriction");
			SexRestriction.SetText("{0}", raceData.Restrictions.Sex ?? "ui_OpenRestriction");

			ExpectedTrackCondition.SetText(raceData.Course.Condition.GetLocalisedCode(false), false);
			trackSurfaceText.SetText("{0}", raceData.Course.Surface.GetLocalisedTextCode());
			// The surface row is hidden for Unknown, although its text is still set first.
			trackSurfaceBlock.SetActive(raceData.Course.Surface != TrackSurface.Unknown);

			// The prize symbol is prefixed directly and the amount is shown with thousands
			// separators and no decimals, so 125000 becomes the symbol followed by 125,000.
			TotalPrizeMoney.SetText(raceData.PrizeSymbol + raceData.TotalPrizeMoney.ToString("#,##0"), false);

			Runners.SetText("{0}", raceData.HorseCount.ToString());

            // A null scratch list and an empty one both reach SetInformation as null. Otherwise
            // the scratches are joined with ", ".
            string earlyScratchesStr = null;
            if(raceData.EarlyScratches != null && raceData.EarlyScratches.Length > 0)
            {
                earlyScratchesStr = raceData.EarlyScratches.JoinToString(", ", false);
            }
            earlyScratches.SetInformation(earlyScratchesStr);
		}

		public void DebugTextClicked()
		{
		}

		public void HideInformation()
		{
			// Only drops the time-update subscription and does not deactivate the panel.
			EventDataManager.UnsubscribeToEventTimeUpdate(UpdateStartTime);
		}

		public void UpdateStartTime(RaceData raceData, DateTime newTime)
		{
			// Updates for any other race are ignored. The header is rebuilt from the passed
			// RaceData with the same two-format rule as ShowInformation, and newTime is not read.
			if (raceData.Id.EventId == RaceId)
			{
				if (raceData.UserTime != raceData.TimeLocal)
				{
					RaceNoAndLocationTime.SetText("ui_MeetingInformation_RaceTimeHeader_Local",
						raceData.Id.EventNumber.ToString(), raceData.UserTime.ToShortTimeString(), raceData.TimeLocal.ToShortTimeString());
				}
				else
				{
					RaceNoAndLocationTime.SetText("ui_MeetingInformation_RaceTimeHeader", raceData.Id.EventNumber.ToString(), raceData.UserTime.ToShortTimeString());
				}
			}
		}
	}
}
