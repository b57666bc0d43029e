/*
 * Keeps a set of finish-position toggles in step with the shared FilterFormData held by the base
 * class. Preset loading sets each toggle from the filter's FinishPositions array. Any later toggle
 * change flows through FilterUpdateCallback into ApplyToFormFilterData, which writes back the
 * position of every toggle that is on. SelectGroup switches toggles to a predefined group inside a
 * mass update, so the filter is rewritten once at the end rather than after each toggle.
 */
namespace Briteto.VELNETIX
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class FormFilterComponentFinishPositionsUpdated : FormFilterComponentUpdated
    {
        /// <summary>
        /// Links one toggle to the integer finish position it stands for; positionValue is written
        /// to the filter whenever that toggle is on.
        /// </summary>
        [Serializable]
        private class ToggleFinishPosPair
        {
            public ToggleGraphicColor Toggle;
            public int  positionValue;
        }

        [SerializeField]
        private ToggleFinishPosPair[] toggleFinishPosPairs;

        [Serializable]
        private class FinishPositionGoup
        {
            public String Name;
            public ToggleGraphicColor[] TogglesInGroup;
        }

        [SerializeField]
        private FinishPositionGoup[] finishPositionGroups;

        protected override void Awake()
        {
            base.Awake();

            if (toggleFinishPosPairs != null)
            {
                for (int i = 0; i < toggleFinishPosPairs.Length; i++)
                {
                    // Toggle changes go through the base callback, which ignores them while a
                    // preset is loading or a mass update is running.
                    toggleFinishPosPairs[i].Toggle.OnValueChanged.AddListener(FilterUpdateCallback);
                }
            }
        }

        public void SelectGroup(int groupIndex)
        {
            StartMassUpdate();
            FinishPositionGoup foundFinishPositionGroup = null;
            // An out-of-range index leaves the group null, so no toggle changes, but EndMassUpdate
            // still rewrites the filter from the current toggles.
            if (groupIndex >= 0 && groupIndex < finishPositionGroups.Length)
            {
                foundFinishPositionGroup = finishPositionGroups[groupIndex];
            }
            if (foundFinishPositionGroup != null)
            {
                
                for (int i = 0; i < toggleFinishPosPairs.Length; i++)
                {
                    // A toggle ends up on only if the group lists that same toggle object; e.g. a
                    // group holding the toggles for positions 1 to 3 turns those on and every
                    // other toggle off.
                    Boolean foundValue = Array.Exists(foundFinishPositionGroup.TogglesInGroup, x => x == toggleFinishPosPairs[i].Toggle);
                    toggleFinishPosPairs[i].Toggle.IsOn = foundValue;
                }
            }
            EndMassUpdate();
        }

        protected override void ApplyFilterPreset(RaceData currentRaceData, FilterFormData filter, out Boolean doesFilterComponentApplyToRace)
        {
            doesFilterComponentApplyToRace = true;

            for (int i = 0; i < toggleFinishPosPairs.Length; i++)
            {
                // A null or empty FinishPositions array means no restriction, so every toggle is
                // switched on. Otherwise a toggle is on only when its positionValue is in the
                // array; e.g. {1, 2} turns on the pairs for 1 and 2.
                if (filter.FinishPositions == null || filter.FinishPositions.Length == 0)
                {
                    toggleFinishPosPairs[i].Toggle.IsOn = true;
                }
                else
                {
                    toggleFinishPosPairs[i].Toggle.IsOn = Array.Exists(filter.FinishPositions, x => x == toggleFinishPosPairs[i].positionValue);
                }
            }
        }

        protected override void ApplyToFormFilterData(FilterFormData filterData)
        {
            List<int> foundFinishPositions = new List<int>();
            for(int i = 0; i < toggleFinishPosPairs.Length; i++)
            {
                if (toggleFinishPosPairs[i].Toggle.IsOn)
                {
                    foundFinishPositions.Add(toggleFinishPosPairs[i].positionValue);
                }
            }
            // Passes the selected positions in pair order, together with the total number of
            // pairs.
            filterData.SetFinishPositionData(foundFinishPositions.ToArray(), toggleFinishPosPairs.Length);
        }
    }
}
