/*
 * Maps each region to its settings asset by using the RegionId's integer value as an index into a
 * serialized array, so the array order must follow the RegionId values.
 */
using System;
using UnityEngine;

namespace Briteto.VELNETIX
{
    [Serializable]
    public class ApplicationSettingsContainer
    {
        [SerializeField]
        private ApplicationSettings[] regionSettings;

        public ApplicationSettings Current
        {
            get
            {
                FF7Debug.Assert(regionSettings != null, "No application settings defined");
                return regionSettings[(int)DatabaseManager.LoginRegionId];
            }
        }

        public ApplicationSettings GetApplicationSettings(RegionId regionId)
        {
            // Out-of-range ids return null instead of throwing; for example, with two entries an
            // id of 2 returns null.
            if ((int)regionId < 0 || (int)regionId >= this.regionSettings.Length)
            {
                return null;
            }
            return this.regionSettings[(int)regionId];
        }
    }
}
