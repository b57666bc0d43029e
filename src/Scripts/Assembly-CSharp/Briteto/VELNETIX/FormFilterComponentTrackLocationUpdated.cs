/*
 * Maps track-location toggles and a this-track-only switch to the shared filter's Locations and
 * ThisTrackOnly values. The section applies to every race. Preset loading sets each toggle from
 * the filter's location list and the switch from its flag. Any later toggle or switch change flows
 * through the base callback into ApplyToFormFilterData. SelectGroup and SelectOptionsToMatchRace
 * set many toggles inside one mass update, so the filter is written once at the end.
 */
namespace Briteto.VELNETIX
{
    using System;
    using System.Collections.Generic;
    using UIWidgets;
    using UnityEngine;
    using UnityEngine.UI;

    public class FormFilterComponentTrackLocationUpdated : FormFilterComponentUpdated
    {
        [Serializable]
        private class ToggleLocationPair
        {
            public ToggleGraphicColor Toggle;
            public TrackLocation LocationValue;
        }

        [SerializeField]
        private ToggleLocationPair[] toggleLocationPairs;

        /// <summary>
        /// Its state is read directly when the filter is written, not cached.
        /// </summary>
        [SerializeField]
        private Switch thisTrackOnly;

        [Serializable]
        private class LocationGoup
        {
            public String Name;
            public ToggleGraphicColor[] TogglesInGroup;
        }

        [SerializeField]
        private LocationGoup[] locationGroups;

        protected override void Awake()
        {
            base.Awake();

            if (toggleLocationPairs != null)
            {
                for (int i = 0; i < toggleLocationPairs.Length; i++)
                {
                    toggleLocationPairs[i].Toggle.OnValueChanged.AddListener(FilterUpdateCallback);
                }
            }

            // This line sits outside the null check above, so thisTrackOnly must be assigned in
            // the Inspector.
            thisTrackOnly.OnValueChanged.AddListener(FilterUpdateCallback);
        }

        public void SelectGroup(int groupIndex)
        {
            StartMassUpdate();
            LocationGoup foundLocationGroup = null;
            // An invalid index selects no group and leaves the toggles unchanged, yet
            // EndMassUpdate still rewrites the filter.
            if (groupIndex >= 0 && groupIndex < locationGroups.Length)
            {
                foundLocationGroup = locationGroups[groupIndex];
            }
            if (foundLocationGroup != null)
            {
                for (int i = 0; i < toggleLocationPairs.Length; i++)
                {
                    Boolean foundValue = Array.Exists(foundLocationGroup.TogglesInGroup, x => x == toggleLocationPairs[i].Toggle);
                    toggleLocationPairs[i].Toggle.IsOn = foundValue;
                }
            }
            EndMassUpdate();
        }

        public void SelectOptionsToMatchRace()
        {
            StartMassUpdate();
            for (int i = 0; i < toggleLocationPairs.Length; i++)
            {
                // Only the toggle for the selected race's track location is turned on;
                // SelectedRaceData must already be set by initialisation.
                toggleLocationPairs[i].Toggle.IsOn = toggleLocationPairs[i].LocationValue == SelectedRaceData.TrackData.Location;
            }
            EndMassUpdate();
        }

        protected override void ApplyFilterPreset(RaceData currentRaceData, FilterFormData filter, out Boolean doesFilterComponentApplyToRace)
        {
            doesFilterComponentApplyToRace = true;

            for (int i = 0; i < toggleLocationPairs.Length; i++)
            {
                // A null list means all locations and turns every toggle on. An empty array leaves
                // every toggle off.
                if (filter.Locations == null)
                {
                    toggleLocationPairs[i].Toggle.IsOn = true;
                }
                else
                {
                    toggleLocationPairs[i].Toggle.IsOn = Array.Exists(filter.Locations, x => x == toggleLocationPairs[i].LocationValue);
                }
            }
            thisTrackOnly.IsOn = filter.ThisTrackOnly;
        }

        protected override void ApplyToFormFilterData(FilterFormData filterData)
        {
            List<TrackLocation> foundLocations = new List<TrackLocation>();
            for (int i = 0; i < toggleLocationPairs.Length; i++)
            {
                if (toggleLocationPairs[i].Toggle.IsOn)
                {
                    foundLocations.Add(toggleLocationPairs[i].LocationValue);
                }
            }
            // Writes the selected locations and the switch state. Unlike the rating and position
            // sections, no total count is passed.
            filterData.SetTrackLocationData(foundLocations.ToArray(), thisTrackOnly.IsOn);
        }
    }
}
