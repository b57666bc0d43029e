/*
 * Carries restrictions on age, sex, jockey and breed, and maps the minimum and maximum age bounds
 * to a localisation key chosen by which of the two are set.
 */
using System;

namespace Briteto.VELNETIX
{
    public struct Restrictions
    {
        [System.Obsolete("Use min/max age - AND get age string")]
        public string Age;
        public int? MinimumAge;
        public int? MaximumAge;
        public string Sex;
        public string Jockey;
        public HorseBreed Breed;

        public string GetAgeRestrictionLocalisedString()
        {
            int? minAge = this.MinimumAge;
            int? maxAge = this.MaximumAge;
            // This matches only when both bounds are set and equal, such as 3 and 3; with 2 and 4,
            // no later branch matches either, so the none key is returned.
            if ((minAge.GetValueOrDefault() == maxAge.GetValueOrDefault()) && (minAge.HasValue == maxAge.HasValue) && minAge.HasValue)
            {
                return "ui_agerestrinction_single";
            }
            else if (minAge.HasValue == true && maxAge.HasValue == false)
            {
                return "ui_agerestrinction_over";
            }
            else if (minAge.HasValue == false && maxAge.HasValue == true)
            {
                return "ui_agerestrinction_under";
            }
            else
            {
                return "ui_agerestrinction_none";
            }
        }
    }
}
