using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace Briteto.ContentLibrary.SaveGameModule
{
    /// <summary>
    /// Brief: Framework for game profile. 
    /// The developer-made profile should derive this, and add game save data. 
    ///The BritetoProfile will be serialized and saved using the General BritetoSaveManager, as well as the complete version of the game.
    /// </summary>
    [System.Serializable]
    public class BritetoProfile
    {
        //Not serialized to memory, only a temporary flag to indicate if this profile needs saving.
        protected internal bool IsDirty;

        [JsonProperty]
        private bool hasSaved;

        [JsonProperty]
        private int achievementsUnlocked;

        [JsonProperty]
        private int lastTimeSaved;

        public int LastTimeSaved
        {
            get { return lastTimeSaved; }
            set { lastTimeSaved = value; }
        }

        //------------------------------
        //NOTE: If your class members have specified accessors (get, set, or both), 
        //You need to add the JsonPropertyAttribute to the members that you want to have serialized
        [JsonProperty]
        private Dictionary<string, int> achievementProgress = new Dictionary<string, int>();
        //------------------------------

        public BritetoProfile()
        {
            IsDirty = false;
            hasSaved = false;
            lastTimeSaved = 0;
        }

        public virtual void OnActivateProfile()
        {

        }

        public virtual string GetSaveFileIdentifier()
        {
            return null;
        }

        public void OnLoaded()
        {
            IsDirty = false;
        }

        public virtual void OnSaved()
        {
            IsDirty = false;
            hasSaved = true;
        }

        public bool HasSaved()
        {
            return hasSaved;
        }

        public int GetAchievementsUnlocked()
        {
            return achievementsUnlocked;
        }

        /// <summary>
        /// Get achivement progress
        /// </summary>
        public int GetProgress(string achievementName)
        {
            if (achievementProgress.ContainsKey(achievementName))
            {
                return achievementProgress[achievementName];
            }

            return 0;
        }

        /// <summary>
        /// Adds achievement progress.
        /// </summary>
        /// <param name="achievementName">Name of achievement.</param>
        /// <param name="maxProgress">Maximum progress of achievement</param>
        /// <param name="progress">Added achievement progress amount.</param>
        /// <returns>True if achievement is acquired,otherwise false</returns>
        public bool IncrementAchievementProgress(string achievementName, int maxProgress, int progress = 1)
        {
            if (achievementProgress.ContainsKey(achievementName))
            {
                bool alreadyAchieved = false;
                if (achievementProgress[achievementName] >= maxProgress)
                {
                    alreadyAchieved = true;
                }

                achievementProgress[achievementName] += progress;
                if (achievementProgress[achievementName] >= maxProgress && alreadyAchieved == false)
                {
                    achievementsUnlocked += 1;
                }

                IsDirty = true;
            }
            else
            {
                achievementProgress.Add(achievementName, progress);
                if (progress >= maxProgress)
                {
                    achievementsUnlocked += 1;
                }

                IsDirty = true;
            }

            achievementProgress[achievementName] = Mathf.Clamp(achievementProgress[achievementName], 0, maxProgress);
            return (achievementProgress[achievementName] == maxProgress);
        }

        /// <summary>
        /// Sets achievement progress to maximum by calculating the progress with achievements acquired.
        /// </summary>
        /// <param name="achievementName">Name of achievement.</param>
        public void SetPlatinumProgress(string achievementName)
        {
            if (achievementProgress.ContainsKey(achievementName))
            {
                achievementProgress[achievementName] = GetAchievementsUnlocked();
            }
            else
            {
                achievementProgress.Add(achievementName, GetAchievementsUnlocked());
            }
        }

        public virtual void OnGUI()
        {
            GUILayout.Label("Active Profile Dirty? " + IsDirty.ToString());
            GUILayout.Label("achievementsUnlocked: " + achievementsUnlocked);
            GUILayout.Label("Inside Active Profile: " + achievementProgress.Count + " achievements progressing.");
            foreach (KeyValuePair<string, int> item in achievementProgress)
            {
                GUILayout.Label(item.Key + ":\t" + item.Value);
            }
        }
    }
}
