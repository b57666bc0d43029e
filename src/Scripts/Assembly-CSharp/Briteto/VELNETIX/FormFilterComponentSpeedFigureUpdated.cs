/*
 * A speed-figure section with from and to integer spinners. It always reports that it applies to
 * the race, so the base class keeps it shown unless the race lacks the required data flag.
 */
namespace Briteto.VELNETIX
{
    using ContentLibrary.UIModule;
    using System;
    using UnityEngine;

    public class FormFilterComponentSpeedFigureUpdated : FormFilterComponentUpdated
    {
        [Header("Scene objects")]
        [SerializeField]
        private BritetoUISpinnerInt fromSpeedFigureSpinner;

        [SerializeField]
        private BritetoUISpinnerInt toSpeedFigureSpinner;

        private Int32 minimumSpeed;
        private Int32 maximumSpeed = 150;

        protected override void ApplyFilterPreset(RaceData currentRaceData, FilterFormData filter, out Boolean doesFilterComponentApplyToRace)
        {
            doesFilterComponentApplyToRace = true;
        }

        protected override void ApplyToFormFilterData(FilterFormData filterData)
        {
        }
    }
}
