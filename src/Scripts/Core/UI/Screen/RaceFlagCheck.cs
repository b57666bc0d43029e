using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Shows its GameObject only for races that have the required data flags (e.g. a speed figure column only
    /// for races with speed figures); it registers with the racing screen above it, which checks it each time a race is activated.
    /// </summary>
    public class RaceFlagCheck : MonoBehaviour
    {
        [SerializeField]
        private RaceData.RaceDataFlags requiredFlags = RaceData.RaceDataFlags.NoFlags;

        private ScreenRacing screenRacing;
        private ScreenHorseRacing screenHorseRacing;

        private void Awake()
        {
            screenRacing = GetComponentInParent<ScreenRacing>() ?? ScreenRacing.Instance;
            if (screenRacing != null)
            {
                screenRacing.AddRaceFlagCheckObject(this);
            }

            screenHorseRacing = GetComponentInParent<ScreenHorseRacing>(true);
            if (screenHorseRacing != null)
            {
                screenHorseRacing.AddRaceFlagCheckObject(this);
            }
        }

        private void OnDestroy()
        {
            if (screenRacing != null)
            {
                screenRacing.RemoveRaceFlagCheckObject(this);
            }

            if (screenHorseRacing != null)
            {
                screenHorseRacing.RemoveRaceFlagCheckObject(this);
            }
        }

        public void DoCheck(RaceData raceData)
        {
            gameObject.SetActive(raceData != null && (raceData.DataFlags & (int)requiredFlags) == (int)requiredFlags);
        }
    }
}
