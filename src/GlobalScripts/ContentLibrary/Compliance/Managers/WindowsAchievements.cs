/*
 * Windows backend for AchievementManager, where each call only logs or does nothing. The unlock
 * overloads log, then call the handler synchronously with this object.
 * ShouldTriggerPlatinumAchievementManually is true, so the manager starts a platinum check after
 * every unlock. GetNumberOfCompletedAchievements waits one frame and then reports zero completed
 * achievements, which keeps that platinum comparison from passing unless the manager's list is
 * empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Briteto.ContentLibrary.Compliance
{
    public class WindowsAchievements : AchievementInterface
    {
        public int Progress
        {
            get;
            set;
        }

        public bool ShouldTriggerPlatinumAchievementManually
        {
            get
            {
                return true;
            }
        }

        public void Initialise()
        {
            Debug.Log("Beginning windows achievements");
        }

        public void GetAchievement(string achievementName, AchievementEventHandler achievementRetrievedHandler)
        {
            Debug.Log($"Getting windows achievement [{achievementName}]");
        }

        public void UnlockAchievement(string achievementName, AchievementUnlockHandler achievementRetrievedHandler)
        {
            Debug.Log($"Unlocking windows achievement [{achievementName}]");

            achievementRetrievedHandler.Invoke(this);
        }

        public void UnlockAchievement(int achievementIndex, AchievementUnlockHandler achievementRetrievedHandler)
        {
            Debug.Log($"Unlocking windows achievement [{achievementIndex}]");

            achievementRetrievedHandler.Invoke(this);
        }

        public void UpdateAchievementProgress(string achievementName, int achievementCompletionPercentage)
        {

        }

        public void UpdateAchievementProgress(int achievementIndex, int achievementCompletionPercentage)
        {

        }

        public void UpdateScript()
        {

        }

        public void SetStat(int statIndex, int statValue, bool isMax)
        {
            
        }

    
        public IEnumerator GetNumberOfCompletedAchievements(Action<int> callback)
        {
            int numberOfCompletedAchievements = 0;

            yield return null;
            // A null callback is skipped by ?.; since the result only arrives after a frame,
            // callers must yield on this coroutine before reading it, as UnlockPlatinumAchievement
            // does.
            callback?.Invoke(numberOfCompletedAchievements);
        }
    }
}
