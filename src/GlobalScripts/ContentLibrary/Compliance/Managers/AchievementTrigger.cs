/*
 * Adds one step of progress to the achievement named in the inspector when TriggerAchievement is
 * called, or logs an error when no AchievementManager instance exists.
 */
using UnityEngine;


namespace Briteto.ContentLibrary.Compliance
{
    public class AchievementTrigger : MonoBehaviour
    {
        [SerializeField] private string achievementName;

        public void TriggerAchievement()
        {
            if(Singleton<AchievementManager>.Instance)
            {
                AchievementManager.IncrementProgress(achievementName);
            }
            else
            {
                Debug.LogError("No achievement manager in game.");
            }
        }
    }
}
