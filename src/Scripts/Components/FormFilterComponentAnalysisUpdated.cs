/*
 * Overrides two filter steps so the component counts as applying to every race and writes nothing
 * into the filter form data.
 */
namespace Briteto.VELNETIX
{
    using Briteto.ContentLibrary;
    using UnityEngine;
    using UnityEngine.UI;

    public class FormFilterComponentAnalysisUpdated : FormFilterComponentUpdated
    {
        [SerializeField]
        AnimatedUISwitch useBarrierAdjustments;

        protected override void ApplyFilterPreset(RaceData currentRaceData, FilterFormData filter, out bool doesFilterComponentApplyToRace)
        {
            // Always set, whatever the race data or filter preset holds.
            doesFilterComponentApplyToRace = true;
        }

        protected override void ApplyToFormFilterData(FilterFormData filterData)
        {
        }
    }
}
