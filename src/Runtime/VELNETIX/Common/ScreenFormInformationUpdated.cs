/*
 * Side-tab screen that shows one of four views for a selected race form cell: no selection, the
 * horse's form card, a rest-break notice, or a summary. A state machine tracks which view is
 * current. Each state's enter callback fills and shows its view, and its exit callback hides it.
 * EnableWithData stores the selection and picks the state before the base enable runs, and
 * activating or deactivating a race returns to the no-selection state.
 */
using TMPro;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
	public class ScreenFormInformationUpdated : TormeTiaSideTabScreen
	{
		[Header("Views")]
		[SerializeField] private RacingView noSelectionView = null;
		[SerializeField] private FormInformationFormView formView = null;
		[SerializeField] private FormInformationBreakView breakView = null;
		[SerializeField] private RacingView summaryView = null;

		protected override GameConstants.SideTabFlag SideTabFlag
		{
			get
			{
				return GameConstants.SideTabFlag.FormInformation;
			}
		}

		//State Machine
		private StateMachine viewStatemaching;
		private State stateNoSelectionView;
		private State stateFormView;
		private State stateBreakView;
		private State stateSummaryView;

		private RaceFormCellData selectedData = null;

		#region screen-defaults
		protected override void Awake()
		{
			base.Awake();

			// Every view starts hidden, and the machine is built with the no-selection state as
			// its initial state.
			noSelectionView.DisableView(true);
			formView.DisableView(true);
			breakView.DisableView(true);
			summaryView.DisableView(true);

			stateNoSelectionView = new State(StateNoSelectionView_Enter, null, StateNoSelectionView_Exit);
			stateFormView = new State(StateFormView_Enter, null, StateFormView_Exit);
			stateBreakView = new State(StateBreakView_Enter, null, StateBreakView_Exit);
			stateSummaryView = new State(StateSummaryView_Enter, null, StateSummaryView_Exit);

			viewStatemaching = new StateMachine(stateNoSelectionView);
		}

		public override void EnableWithData(object data, bool instant = false)
		{
			// Data that is not a RaceFormCellData becomes null and leads to the no-selection
			// state.
			selectedData = data as RaceFormCellData;

			RefreshView();

			base.EnableWithData(data, instant);
		}
		#endregion

		#region activate-form-cell
		public override void ActivateRace(MeetingData meetingData, RaceData race)
		{
			base.ActivateRace(meetingData, race);

			viewStatemaching.ChangeState(stateNoSelectionView, true);
		}

		public override void DeactivateRace(RaceData race)
		{
			base.DeactivateRace(race);

			viewStatemaching.ChangeState(stateNoSelectionView, true);
		}

		private void RefreshView()
		{
			if (selectedData == null)
			{
				viewStatemaching.ChangeState(stateNoSelectionView, true);
			}
			else
			{
				// Form data takes priority over a break, so a cell with both shows the form card.
				// A break is chosen only when the day count reaches the short rest threshold.
				if (selectedData.Form != null)
				{
					viewStatemaching.ChangeState(stateFormView, true);
				}
				else if (selectedData.BreakDays >= GameConstants.DaysForRestShort)
				{
					viewStatemaching.ChangeState(stateBreakView, true);
				}
			}
		}
		#endregion

		#region state-machine
		private void StateNoSelectionView_Enter(StateMachine stateMachine)
		{
			noSelectionView.EnableView(true);
		}

		private void StateNoSelectionView_Exit(StateMachine stateMachine)
		{
			noSelectionView.DisableView(true);
		}

		private void StateFormView_Enter(StateMachine stateMachine)
		{
			// Data is filled from selectedData before the view is enabled, so it appears with the
			// new horse's contents.
			formView.SetData(selectedData.Horse, selectedData.Form);
			formView.EnableView(true);
		}

		private void StateFormView_Exit(StateMachine stateMachine)
		{
			formView.DisableView(true);
		}

		private void StateBreakView_Enter(StateMachine stateMachine)
		{
			// The break view picks its wording from the same day count that was checked against
			// the short threshold in RefreshView.
			breakView.SetData(selectedData.BreakDays);
			breakView.EnableView(true);
		}

		private void StateBreakView_Exit(StateMachine stateMachine)
		{
			breakView.DisableView(true);
		}

		private void StateSummaryView_Enter(StateMachine stateMachine)
		{
			summaryView.EnableView(true);
		}

		private void StateSummaryView_Exit(StateMachine stateMachine)
		{
			summaryView.DisableView(true);
		}
		#endregion
	}
}
