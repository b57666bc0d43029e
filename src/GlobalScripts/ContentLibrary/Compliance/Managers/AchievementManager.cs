/*
 * Maps achievement assets by their name field and routes progress through them: IncrementProgress
 * adds to the active save profile's stored progress, then either unlocks the achievement or
 * reports a rounded completion percentage. Awake must run first, since it fills the lookup
 * dictionary and creates the WindowsAchievements backend that UpdateScript, SetStat and the
 * platinum check call into. Most entry points are static, go through the singleton instance and do
 * nothing when none exists. Debug helpers push every registered achievement to its maximum, one
 * per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.SaveGameModule;
using UnityEngine;

namespace Briteto.ContentLibrary.Compliance
{
    public class AchievementManager : Singleton<AchievementManager>
    {
        #region VARIABLES

        /// <summary>
        /// Kept in inspector order; index access and AchievementCount use this list, and null or
        /// same-name entries stay in it even though the dictionary skips them.
        /// </summary>
        [Header("Data")] [Tooltip("Link up the achievement data here, each achievement to a name")] [SerializeField]
        protected List<AchievementsData> achievementsList = new List<AchievementsData>();

        /// <summary>
        /// Built once in Awake from achievementsList, keyed by each asset's name field; every
        /// lookup by name goes through this.
        /// </summary>
        protected Dictionary<string, AchievementsData> achievements = new Dictionary<string, AchievementsData>();
        
        /// <summary>
        /// Per-stat flag passed to the backend's SetStat as isMax; a stat whose index has no entry
        /// here uses heroStatIsMaxDefaultValue.
        /// </summary>
        [SerializeField] private List<bool> isHeroStatMax = new List<bool>();
        [SerializeField] private bool heroStatIsMaxDefaultValue = true;

        /// <summary>
        /// Not added to achievementsList or the dictionary; GetMaxProgress checks it separately,
        /// and UnlockPlatinumAchievement only compares counts when it is assigned.
        /// </summary>
        [SerializeField]
        private AchievementsData platinumAchievement;

        /// <summary>
        /// Handle for TestAllAchievementsCoroutine; while it is set, TestAllAchievements starts no
        /// second run.
        /// </summary>
        private Coroutine testUnlockCoroutine;
        private AchievementInterface myAchievements;
        private bool unlockedAllAchieves;

        #endregion


        #region UNITY FUNCTIONS

        [Header("Options")] [SerializeField] public ManagerLogger myLogger;

        [Tooltip("Invokes when an achievement is unlocked")]
        public StringEvent OnAchievementUnlocked;

        #endregion

        /// <summary>
        /// Counts list entries, so null or duplicate-name entries are included and the result can
        /// differ from the dictionary's count.
        /// </summary>
        public int AchievementCount
        {
            get { return achievementsList.Count; }
        }

        protected override void Awake()
        {
            base.Awake();
            enabled = true;

            // Null entries are skipped and the first entry wins for a duplicate name, e.g. two
            // assets named "Win" leave only the lower-index one reachable by name.
            for (int a = 0; a < achievementsList.Count; a++)
            {
                if (achievementsList[a] && achievements.ContainsKey(achievementsList[a].name) == false)
                {
                    achievements.Add(achievementsList[a].name, achievementsList[a]);
                }
            }

            // If the backend's Initialise throws a NullReferenceException, it is logged and Awake
            // still goes on to register for updates.
            try
            {
                myAchievements = new WindowsAchievements();

                if (myAchievements != null)
                {
                    myAchievements.Initialise();
                }
            }
            catch (NullReferenceException e)
            {
                Log("Error: " + e);
            }

            // Without this registration UpdateScript is never called, so the backend's
            // UpdateScript would never tick.
            BritetoBehaviourManager.AddUpdate(this, 1000);
        }

        public override void UpdateScript()
        {
            base.UpdateScript();
            myAchievements.UpdateScript();
        }

        public AchievementsData GetAchievementDataByIndex(int achievementIndex)
        {
            AchievementsData foundAchieve = null;
            // An index outside the list returns null rather than throwing.
            if(achievementIndex.IsInRange(0, achievementsList.Count))
            {
                foundAchieve = achievementsList[achievementIndex];
            }
            return foundAchieve;
        }

        public static void SetStat(int statIndex, int statValue)
        {
            AchievementManager inst = Singleton<AchievementManager>.Instance;
            if (inst)
            {
                Log("Setting Hero Stat: " + statIndex + ":" + statValue);
                // Example: with isHeroStatMax holding two flags, index 1 uses its own flag, while
                // index 5 or -1 gets heroStatIsMaxDefaultValue.
                if (statIndex >= 0 && statIndex < inst.isHeroStatMax.Count)
                {
                    inst.myAchievements.SetStat(statIndex, statValue, inst.isHeroStatMax[statIndex]);
                }
                else
                {
                    inst.myAchievements.SetStat(statIndex, statValue, inst.heroStatIsMaxDefaultValue);
                }
            }
        }
        
        public static bool DoesExist(string achievementName)
        {
            return false;
        }

        public static void IncrementProgress(string achievementName, int achievementProgress = 1)
        {
            AchievementManager AchManager = Singleton<AchievementManager>.Instance;
            if (AchManager)
            {
                if (AchManager.achievements.ContainsKey(achievementName))
                {
                    // Progress lives in the active profile, so with no profile loaded the call
                    // does nothing and no progress is reported.
                    BritetoProfile Profile = BritetoSaveGameManager.Active;
                    if (Profile != null)
                    {
                        // On true the achievement is unlocked; the Windows backend asks for a
                        // manual platinum check, so one is started after each such unlock.
                        if (Profile.IncrementAchievementProgress(achievementName, AchManager.GetMaxProgress(achievementName), achievementProgress))
                        {
                            AchManager.UnlockAchievement(achievementName);
                            if (AchManager.myAchievements.ShouldTriggerPlatinumAchievementManually)
                            {
                                AchManager.StartCoroutine(AchManager.UnlockPlatinumAchievement());
                            }
                        }
                        else
                        {
                            // Multiplying by 100f first makes this float division: progress 1 of
                            // max 3 gives 33.33, rounded to 33, where integer division would give
                            // 0.
                            float percentProgression = 100f * AchManager.GetProgress(achievementName) /
                                                       AchManager.GetMaxProgress(achievementName);
                            AchManager.UpdateAchievementProgress(achievementName, Mathf.RoundToInt(percentProgression));
                        }
                    }
                }
                else
                {
                    Debug.LogError("Achievement Data not found, need to add a scriptable object achievement to the manager: " + achievementName);
                }
            }
        }

        public static void TestProgress()
        {
            AchievementManager AchManager = Singleton<AchievementManager>.Instance;
            if (AchManager)
            {
                IncrementProgress(AchManager.achievementsList[UnityEngine.Random.Range(0, AchManager.achievementsList.Count - 1)].name);
            }
        }

        /// <summary>
        /// Looks in the dictionary first, then at the platinum asset, and returns -1 when neither
        /// matches.
        /// </summary>
        private int GetMaxProgress(string achievementName)
        {
            if (achievements.ContainsKey(achievementName))
            {
                return achievements[achievementName].maxProgression;
            }
            else if(platinumAchievement != null && platinumAchievement.name == achievementName)
            {
                return platinumAchievement.maxProgression;
            }

            return -1;
        }

        /// <summary>
        /// Returns -1 for a name not in the dictionary, the platinum one included, or when no
        /// profile is active.
        /// </summary>
        private int GetProgress(string achievementName)
        {
            if (achievements.ContainsKey(achievementName))
            {
                BritetoProfile CurrentProfile = BritetoSaveGameManager.Active;
                if (CurrentProfile != null)
                {
                    return CurrentProfile.GetProgress(achievementName);
                }
            }

            return -1;
        }

        private void UnlockAchievement(string achievementName)
        {
            AchievementsData achievementData = null;
            achievements.TryGetValue(achievementName, out achievementData);
            if (achievementData)
            {
                Log("UnlockAchievement Achievement: " + achievementName);
                Log("Achievements Not supported on current platform");
            }
        }

        private void UpdateAchievementProgress(string achievementName, int percentageComplete)
        {
            if (achievements.ContainsKey(achievementName))
            {
                Log("Achievements Not supported on current platform");
            }
        }

        #region DEBUG

        private void Load()
        {
        }

        private void Save()
        {
        }

        public void OnGUI()
        {
            // EndGUI is only called after a BeginGUI that returned true.
            if (myLogger != null && myLogger.BeginGUI())
            {
                myLogger.EndGUI();
            }
        }

        #endregion

        /// <summary>
        /// Stays silent when there is no instance or no logger assigned, so static callers can log
        /// before setup.
        /// </summary>
        public static void Log(string line)
        {
            if (Singleton<AchievementManager>.Instance != null &&
                Singleton<AchievementManager>.Instance.myLogger != null)
            {
                Singleton<AchievementManager>.Instance.myLogger.Log(line);
            }
        }

        #region Test Functions

        public virtual void TestAllAchievements()
        {
            if (testUnlockCoroutine == null)
            {
                testUnlockCoroutine = StartCoroutine(TestAllAchievementsCoroutine());
            }
        }

        /// <summary>
        /// Passes maxProgression as the increment so each achievement reaches its maximum in one
        /// call; WaitForSeconds(0) spaces the calls one frame apart.
        /// </summary>
        public IEnumerator TestAllAchievementsCoroutine()
        {
            foreach (KeyValuePair<string, AchievementsData> achievement in achievements)
            {
                if (achievement.Key != null && achievement.Value != null)
                {
                    Debug.Log("Unlocking: " + achievement.Key);
                    IncrementProgress(achievement.Key, achievement.Value.maxProgression);
                    yield return new WaitForSeconds(0);
                }
            }
        }

        private IEnumerator UnlockPlatinumAchievement()
        {
            if (platinumAchievement != null)
            {
                int numberOfCompletedAchievements = 0;

                // Yielding on the nested coroutine waits until the backend has invoked the
                // callback, so the local holds the reported count before the comparison.
                yield return StartCoroutine(myAchievements.GetNumberOfCompletedAchievements(totalNumberOfAchievementsCompleted =>
                    numberOfCompletedAchievements = totalNumberOfAchievementsCompleted));

                // With WindowsAchievements the reported count is 0, so this branch is reached only
                // when achievementsList is empty.
                if (numberOfCompletedAchievements >= achievementsList.Count)
                {
                    Log("Achievements Not supported on current platform");
                }
            }

            yield return null;
        }

        #endregion
    }
}
