using UnityEngine;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using System;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// Lets the player choose a login region. The choice only takes effect when it is applied.
	/// </summary>
	public class ScreenInGameRegionSelector : ALVATIAScreen
	{
		#region Preinitialised Variables

		[SerializeField] private BritetoTextMeshProAddOn currentRegionText = null;	
		[SerializeField] private ToggleButtonGraphic buttonToggle = null;

		private RegionId currentRegionId;
		private RegionId selectedRegionId;
		#endregion

		#region Public Functions
		public override void Enable(bool instant = false)
		{
			base.Enable(instant);

			// The current region is read again on every enable, so an unapplied selection is
			// discarded.
			currentRegionId = DatabaseManager.LoginRegionId;
			selectedRegionId = currentRegionId;
			//set the default toggle status based on current region
			buttonToggle.SetButtonActive((int)selectedRegionId - 1);
			RefreshCurrentRegionText();
		}
		#endregion

		#region Internal Functions

		//show the currently active region ID in the text field
		private void RefreshCurrentRegionText()
		{
			// Check the text field has been assigned
			if (currentRegionText != null)
			{
				// The text for region IDs are not localised
				currentRegionText.SetFormatArg(0, "c_" + currentRegionId.ToString());
			}
		}
		
		//Temp toggle for Region changer
		public void ButtonEvent_SetRegionToAustralia()
		{
			//Set region ID
			selectedRegionId = RegionId.AsiaPacific;
			//set the toggle display to match current region
			buttonToggle.SetButtonActive((int)selectedRegionId - 1);
		}

		//Temp toggle for Region changer
		public void ButtonEvent_SetRegionToNorthAmerica()
		{
			//Set region ID
			selectedRegionId = RegionId.NorthAmerica;
			//set the toggle display to match current region
			buttonToggle.SetButtonActive((int)selectedRegionId - 1);
		}

		//Apply the updated region and assets
		public void ButtonEvent_ApplyRegionChange()
		{
			//if the selected region has changed
			if (selectedRegionId != currentRegionId)
			{
				//close the UI
				Disable();

				//Clear the event download cache so any downloaded race events will refresh on next load
				EventDataManager eventDataManager = EventDataManager.Instance;
				if (eventDataManager != null)
				{
					eventDataManager.ClearDownloadCache();
				}

				//display the loading screen
				ScreenManagerTormeTia screenManager = ScreenManagerTormeTia.Instance;
				if (screenManager != null)
				{
					//set the region from the new value early to update the images in the loading screen
					DatabaseManager.LoginRegion = DatabaseManager.GetRegion(selectedRegionId);
					screenManager.ShowLoadScreen();
				}

				//Set the new region against the current Jockey
				DatabaseManager.RequestSetRegionId(selectedRegionId, SetRegionIdResponse);
			}
		}

		/// <summary>
		/// The response contents are not inspected. The region is applied and the portrait scene
		/// reloaded whenever this callback runs.
		/// </summary>
		private void SetRegionIdResponse(WWWDataResponse response)
		{
			//apply the new region and reload the portrait scene
			DatabaseManager.LoginRegion = DatabaseManager.GetRegion(selectedRegionId);
			BritetoSceneManager.Instance.LoadScene(GameConstants.SCENE_NAME_UPDATEDPORTRAIT, 0.25f, null, BritetoLoadingScreen.Type.Normal);
		}
		#endregion
	}
}
