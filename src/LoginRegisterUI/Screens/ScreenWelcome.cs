/*
 * A welcome panel with two exits. Skipping marks all eight listed tutorials done on the active
 * profile, resets its completed-tutorial count and hides the panel. Closing hides the panel and,
 * while the meeting tutorial is still pending, asks the racing screen to show its tutorial text.
 */
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class ScreenWelcome : BritetoBehaviour
    {

        public MonoBehaviour MonoBehaviour => this;

        public void SkipTutorial()
        {
            Profile active = ProfileManager.Active;
            // With no active profile, skipping does nothing and the panel stays visible.
            if (active != null)
            {
                active.SetHasDoneBetCalcTutorial(true);
                active.SetHasDoneFieldModeTutorial(true);
                active.SetHasDoneFormFilterTutorial(true);
                active.SetHasDoneGridModeTutorial(true);
                active.SetHasDoneHorseFormTutorial(true);
                active.SetHasDoneMeetingTutorial(true);
                active.SetHasDoneOddsComparisonTutorial(true);
                active.SetHasDoneRaceAnalysisTutorial(true);

                active.ResetNumberOfCompletedTutorials();

                gameObject.SetActive(false);
            }
        }

        public void OnCloseButtonClicked()
        {
            if (!(ProfileManager.Active).HasDoneMeetingTutorial)
            {
                Singleton<ScreenRacing>.Instance.ShowMeetingsTutorialText();
            }

            gameObject.SetActive(false);
        }
    }
}
