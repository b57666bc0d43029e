/*
 * Holds one region's fixed configuration as a Unity asset made from the editor's Create menu: app
 * variation, default language, premium flag, default measurement units, two length values and a
 * bet-type toggle. Values are set in the inspector and are read at runtime only through
 * getter-only properties, so code holding the asset cannot change them.
 */
using Briteto.ContentLibrary.LocalisationModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
    [CreateAssetMenu(fileName = "ApplicationSettings", menuName = "Briteto/ApplicationSettings", order = 6)]
    public class ApplicationSettings : ScriptableObject
    {
        [Header("App Settings")]
        [SerializeField]
        private ApplicationVariation appVariation = ApplicationVariation.Count;

        [SerializeField]
        private LocalisationLanguage defaultLanguage = LocalisationLanguage.Unknown;

        [Header("Account & Premium")]
        [SerializeField]
        private bool hasPremiumSubscription = true;

        [Header("Default Measurement Units")]
        [SerializeField]
        private WeightUnits defaultWeight = WeightUnits.Unset;
        [SerializeField]
        private DistanceUnits defaultDistance = DistanceUnits.Unset;
        [SerializeField]
        private TemperatureUnits defaultTemperature = TemperatureUnits.Unset;
        [SerializeField]
        private SpeedUnits defaultWindSpeed = SpeedUnits.Unset;        
        [Header("Length Measurements - These are based on the default distance")]
        [SerializeField]
        private float lengthDistance;
        [SerializeField]
        private float barrierWidth;

        [Header("Avaliable Bet Types")]
        [SerializeField]
        private bool disableTop2Bet;

        #region public accessors

        public ApplicationVariation AppVariation { get { return appVariation; } }
        public LocalisationLanguage DefaultLanguage { get { return defaultLanguage; } }
        public bool HasPremiumSubscription { get { return hasPremiumSubscription; } }

        public WeightUnits DefaultWeightUnit { get { return defaultWeight; } }
        public DistanceUnits DefaultDistanceUnit { get { return defaultDistance; } }
        public TemperatureUnits DefaultTemperatureUnit { get { return defaultTemperature; } }
        public SpeedUnits DefaultWindSpeedUnit { get { return defaultWindSpeed; } }

        public float LengthDistance { get { return lengthDistance; } }
        public float BarrierWidth { get { return barrierWidth; } }

        public bool DisableTop2Bet { get { return disableTop2Bet; } }
        
        #endregion
    }
}
