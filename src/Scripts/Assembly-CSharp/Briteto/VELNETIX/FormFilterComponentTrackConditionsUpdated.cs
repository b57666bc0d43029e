/*
 * Maps track-condition toggles to the shared filter's TrackRatings, but only for races whose
 * condition scale equals this component's ApplicableRatingScale. For any other race,
 * ApplyFilterPreset reports that the section does not apply, and the base class hides it. Toggle
 * changes go through the base callback into ApplyToFormFilterData, which writes every selected
 * condition. SelectGroup and SelectOptionsToMatchRace both change many toggles inside a mass
 * update, so the filter is rewritten once when they finish.
 */
namespace Briteto.VELNETIX
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class FormFilterComponentTrackConditionsUpdated : FormFilterComponentUpdated
    {
        /// <summary>
        /// Compared with the race's TrackConditionFlag to decide whether this section is shown at
        /// all.
        /// </summary>
        [SerializeField]
        private TrackConditionScale ApplicableRatingScale;

        [Serializable]
        private class ToggleRatingPair
        {
            public ToggleGraphicColor Toggle;
            public TrackCondition RatingValue;
        }

        [SerializeField]
        private ToggleRatingPair[] toggleRatingPairs;

        [Serializable]
        private class RatingGoup
        {
            public String Name;
            public ToggleGraphicColor[] TogglesInGroup;
        }

        [SerializeField]
        private RatingGoup[] ratingGroups;

        protected override void Awake()
        {
            base.Awake();

            if (toggleRatingPairs != null)
            {
                for (int i = 0; i < toggleRatingPairs.Length; i++)
                {
                    toggleRatingPairs[i].Toggle.OnValueChanged.AddListener(FilterUpdateCallback);
                }
            }
        }

        public void SelectGroup(int groupIndex)
        {
            StartMassUpdate();
            RatingGoup foundRatingGroup = null;
            // An invalid index selects no group and leaves the toggles unchanged, yet
            // EndMassUpdate still rewrites the filter.
            if (groupIndex >= 0 && groupIndex < ratingGroups.Length)
            {
                foundRatingGroup = ratingGroups[groupIndex];
            }
            if (foundRatingGroup != null)
            {
                for (int i = 0; i < toggleRatingPairs.Length; i++)
                {
                    Boolean foundValue = Array.Exists(foundRatingGroup.TogglesInGroup, x => x == toggleRatingPairs[i].Toggle);
                    toggleRatingPairs[i].Toggle.IsOn = foundValue;
                }
            }
            EndMassUpdate();
        }

        public void SelectOptionsToMatchRace()
        {
            StartMassUpdate();
            for (int i = 0; i < toggleRatingPairs.Length; i++)
            {
                // Turns on only the toggles whose RatingValue equals the selected race's course
                // condition. It relies on InitialiseWithFilterData having already set
                // SelectedRaceData.
                toggleRatingPairs[i].Toggle.IsOn = toggleRatingPairs[i].RatingValue == SelectedRaceData.Course.Condition;
            }
            EndMassUpdate();
        }

        protected override void ApplyFilterPreset(RaceData currentRaceData, FilterFormData filter, out Boolean doesFilterComponentApplyToRace)
        {
            doesFilterComponentApplyToRace = currentRaceData.TrackConditionFlag == ApplicableRatingScale;

            // When the scale does not match, the toggles keep their previous states and the base
            // class hides the section.
            if (doesFilterComponentApplyToRace)
            {
                for (int i = 0; i < toggleRatingPairs.Length; i++)
                {
                    // Only null counts as "no restriction" here, which turns every toggle on. An
                    // empty array turns every toggle off.
                    if (filter.TrackRatings == null)
                    {
                        toggleRatingPairs[i].Toggle.IsOn = true;
                    }
                    else
                    {
                        toggleRatingPairs[i].Toggle.IsOn = Array.Exists(filter.TrackRatings, x => x == toggleRatingPairs[i].RatingValue);
                    }
                }
            }
        }

        protected override void ApplyToFormFilterData(FilterFormData filterData)
        {
            List<TrackCondition> foundRatings = new List<TrackCondition>();
            for (int i = 0; i < toggleRatingPairs.Length; i++)
            {
                if (toggleRatingPairs[i].Toggle.IsOn)
                {
                    foundRatings.Add(toggleRatingPairs[i].RatingValue);
                }
            }
            // Passes the selected conditions in pair order, together with the total number of
            // toggle pairs.
            filterData.SetTrackConditionsData(foundRatings.ToArray(), toggleRatingPairs.Length);
        }
    }
}
