/*
 * Keeps per-quest progress in a dictionary keyed by QuestData asset name and moves each quest
 * through its statuses, notifying registered listeners on each change. Initialise must run first:
 * it takes saved progress or an empty map, loads every QuestData asset from Resources under
 * Game/Quests, and adds a default entry for any quest not yet present. Objective reports then
 * advance a counter or a per-id record until the objective count is reached. Handing a quest in
 * makes Disabled quests whose prerequisites have all been handed in Available, then starts its
 * Available follow-up quests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto.ContentLibrary.QuestModule
{
    public class QuestManager : Singleton<QuestManager>
    {
        /// <summary>
        /// Keyed by QuestData asset name, so two assets with the same name share one entry. It is
        /// null until Initialise runs.
        /// </summary>
        public Dictionary<string, QuestProgress> Progression { get; private set; }
        public QuestData[] Quests { get; private set; }

        #region UNITY
        protected override void Awake()
        {
            base.Awake();

            if (Instance == this)
            {
                // This is now persistent over all scenes
                DontDestroy();
            }
        }
        #endregion

        public void Initialise(Dictionary<string, QuestProgress> currentProgression)
        {
            LoadQuests(currentProgression);
        }

        void LoadQuests(Dictionary<string, QuestProgress> currentProgression)
        {
            // A passed-in dictionary is used by reference rather than copied, so later changes are
            // visible to whoever supplied it. Null starts an empty map.
            Progression = currentProgression ?? new Dictionary<string, QuestProgress>();

            // Load QuestPrefabs!
            Quests = Resources.LoadAll<QuestData>("Game/Quests");

            foreach (var questdata in Quests)
            {
                // Existing entries win, so defaultStatus only seeds quests that are new to this
                // progression.
                if (Progression.ContainsKey(questdata.name) == false)
                {
                    //Initalise data
                    Progression.Add(questdata.name, new QuestProgress());
                    Progression[questdata.name].status = questdata.defaultStatus;
                }
            }
        }

        /// <summary>
        /// For collection-style quests, id is ignored and each call counts once. For example, with
        /// objectiveCount 3, the third call while Active brings objectiveCounter to 3 and completes
        /// the quest. Other quests record each distinct id instead.
        /// </summary>
        public void ObjectiveComplete(QuestData quest, int id = 0)
        {
            if (Progression.ContainsKey(quest.name))
            {
                QuestProgress q = Progression[quest.name];

                switch (q.status)
                {
                    case QuestStatus.Active:

                        if (quest.collectionStyle)
                        {
                            q.objectiveCounter++;

                            if (q.objectiveCounter >= quest.objectiveCount)
                            {
                                SetQuestComplete(quest);
                            }
                        }
                        else
                        {
                            // A repeated id is logged and not counted again, but the listeners
                            // below are still notified.
                            if (q.objectivesCompleted.ContainsKey(id))
                            {
                                Debug.Log(quest.name + " Quest progression attempted by objective already marked as completed?");
                            }
                            else
                            {
                                q.objectivesCompleted.Add(id, true);

                                if (q.objectivesCompleted.Count >= quest.objectiveCount)
                                {
                                    SetQuestComplete(quest);
                                }
                            }
                        }

                        // This loop runs after any completion call, so on the final objective
                        // listeners receive OnQuestCompleted before OnQuestObjectiveCompleted. The
                        // MonoBehaviour cast skips listeners that are not MonoBehaviours or whose
                        // object has been destroyed.
                        foreach (IQuestEventHandler listener in q.listeners)
                        {
                            if (listener as MonoBehaviour)
                            {
                                listener.OnQuestObjectiveCompleted();
                            }
                        }
                        return;
                    case QuestStatus.Completed:
                        Debug.Log(quest.name + " Quest progression attempted but quest already completed.");
                        return;
                    case QuestStatus.HandedIn:
                        return;
                    case QuestStatus.Disabled:
                        Debug.Log(quest.name + " Quest progression attempted but quest is not active.");
                        return;
                    case QuestStatus.Failed:
                        Debug.Log(quest.name + " Quest progression attempted but quest has been failed.");
                        return;
                    case QuestStatus.Available:
                        Debug.Log(quest.name + " Quest progression attempted but quest has not begun.");
                        return;
                    default:
                        return;
                }
            }

            // This is reached only for a quest with no entry, because every status branch returns.
            Debug.LogError("Objective complete for unknown quest: " + quest.name + ". Is the questdata in the resources folder?");
        }

        /// <summary>
        /// Resets both counters but leaves status and completedPrerequisites unchanged. The quest
        /// must already have an entry, or the indexer throws.
        /// </summary>
        public void ClearQuestProgress(QuestData quest)
        {
            Progression[quest.name].objectiveCounter = 0;
            Progression[quest.name].objectivesCompleted.Clear();
        }

        /// <summary>
        /// hashCode is the same key that ObjectiveComplete stores as id.
        /// </summary>
        internal bool IsObjectiveComplete(QuestData quest, int hashCode)
        {
            if (Progression.ContainsKey(quest.name) &&
                Progression[quest.name].objectivesCompleted.ContainsKey(hashCode))
                return true;
            return false;
        }

        public void AddQuestListener(QuestData quest, IQuestEventHandler listener)
        {
            if (Progression != null && quest != null && listener != null && Progression.ContainsKey(quest.name))
            {
                Progression[quest.name].listeners.Add(listener);

                // Right after registration, the listener gets the callback matching the quest's
                // current status, so it starts in step with the quest.
                switch (Progression[quest.name].status)
                {
                    case QuestStatus.Active:

                        // While the quest is Active, a listener whose GUID is already recorded as
                        // a completed objective gets OnQuestObjectiveAlreadyCompleted instead of
                        // OnQuestBegun. This links GetGUID to the id passed to ObjectiveComplete.
                        if (Progression[quest.name].objectivesCompleted.ContainsKey(listener.GetGUID()))
                        {
                            listener.OnQuestObjectiveAlreadyCompleted();
                        }
                        else
                        {
                            listener.OnQuestBegun();
                        }
                        return;

                    case QuestStatus.Completed:
                        listener.OnQuestCompleted();
                        return;
                    case QuestStatus.HandedIn:
                        listener.OnQuestHandedIn();
                        return;
                    case QuestStatus.Disabled:
                        listener.OnQuestDisabled();
                        return;
                    case QuestStatus.Failed:
                        listener.OnQuestFailed();
                        return;
                    case QuestStatus.Available:
                        listener.OnQuestAvailable();
                        return;
                    default:
                        return;
                }
            }

            // This is reached when an argument is null, Initialise has not run, or the quest has
            // no entry. Only a non-null quest can be named in the warning.
            if (quest != null)
                Debug.LogWarning("Quest listener attempted to be added to unknown quest: " + quest.name +
                                 ". Is the questdata in the resources folder?");
        }

        public void RemoveQuestListener(QuestData quest, IQuestEventHandler listener)
        {
            if (Progression != null && quest != null && listener != null)
            {
                if (Progression.ContainsKey(quest.name))
                {
                    Progression[quest.name].listeners.Remove(listener);
                }
            }
        }

        /// <summary>
        /// Null input or a missing Initialise reports Disabled silently. An unknown quest also
        /// reports Disabled, with a warning.
        /// </summary>
        public QuestStatus GetQuestStatus(QuestData quest)
        {
            if (Progression == null || quest == null)
            {
                return QuestStatus.Disabled;
            }

            if (Progression.ContainsKey(quest.name))
            {
                return Progression[quest.name].status;
            }

            Debug.LogWarning("Attempted to get status of unknown quest: " + quest.name);
            return QuestStatus.Disabled;
        }

        /// <summary>
        /// Returns -1 for null input or before Initialise, and 0 with a warning for an unknown
        /// quest. Otherwise it returns the counter or the number of distinct completed ids,
        /// depending on collectionStyle.
        /// </summary>
        public int GetQuestCompletion(QuestData quest)
        {
            if (Progression == null || quest == null)
            {
                return -1;
            }

            if (Progression.ContainsKey(quest.name))
            {
                if (quest.collectionStyle)
                {
                    return Progression[quest.name].objectiveCounter;
                }
                else
                {
                    return Progression[quest.name].objectivesCompleted.Count;
                }
            }

            Debug.LogWarning("Attempted to get completion of unknown quest: " + quest.name);
            return 0;
        }

        /// <summary>
        /// Order matters here: status and listeners first, then the prerequisite scan, then
        /// follow-ups. A follow-up is only started if it is already Available, which the scan may
        /// have just made it.
        /// </summary>
        public virtual void SetQuestHandedIn(QuestData quest)
        {
            QuestProgress q = Progression[quest.name];
            q.status = QuestStatus.HandedIn;

            foreach (IQuestEventHandler listener in q.listeners)
            {
                if (listener != null && listener as MonoBehaviour)
                {
                    listener.OnQuestHandedIn();
                }
            }

            //Test Quest Activation...
            foreach (QuestData checkQuest in Quests)
            {
                // Only Disabled quests with at least one prerequisite are checked, so a quest with
                // none is never unlocked here. For example, take prerequisites A and B where A was
                // handed in earlier. Handing in B records B and finds A already recorded, so
                // allActivated stays true and the quest becomes Available.
                if (checkQuest.prerequisites.Count > 0 &&
                    Progression[checkQuest.name].status == QuestStatus.Disabled)
                {
                    bool allActivated = true;

                    foreach (QuestData requrement in checkQuest.prerequisites)
                    {
                        if (requrement.name == quest.name)
                        {
                            if (!Progression[checkQuest.name].completedPrerequisites.Contains(quest.name))
                            {
                                Progression[checkQuest.name].completedPrerequisites.Add(quest.name);
                            }
                        }
                        else
                        {
                            if (!Progression[checkQuest.name].completedPrerequisites.Contains(requrement.name))
                            {
                                allActivated = false;
                            }
                        }
                    }

                    if (allActivated)
                    {
                        SetQuestAvailable(checkQuest);
                    }
                }
            }

            // Follow-ups that are not yet Available, such as ones still Disabled for missing
            // prerequisites, are left as they are.
            foreach (QuestData reqQuests in quest.activateOnCompletion)
            {
                if (Progression[reqQuests.name].status == QuestStatus.Available)
                {
                    SetQuestActive(reqQuests);
                }
            }
        }

        /// <summary>
        /// Sets Completed without checking the current status. ObjectiveComplete calls this when
        /// the count is reached.
        /// </summary>
        public void SetQuestComplete(QuestData quest)
        {
            QuestProgress q = Progression[quest.name];
            q.status = QuestStatus.Completed;

            foreach (IQuestEventHandler listener in q.listeners)
            {
                if (listener as MonoBehaviour)
                {
                    listener.OnQuestCompleted();
                }
            }

            TDebug.Log(quest.name + " Completed");
        }

        /// <summary>
        /// This and the three setters below follow the same pattern: the status is overwritten
        /// without checks, and only live MonoBehaviour listeners are notified.
        /// </summary>
        public void SetQuestFailed(QuestData quest)
        {
            QuestProgress q = Progression[quest.name];
            q.status = QuestStatus.Failed;

            foreach (IQuestEventHandler listener in q.listeners)
            {
                if (listener as MonoBehaviour)
                {
                    listener.OnQuestFailed();
                }
            }
        }

        public void SetQuestDisabled(QuestData quest)
        {
            QuestProgress q = Progression[quest.name];
            q.status = QuestStatus.Disabled;

            foreach (IQuestEventHandler listener in q.listeners)
            {
                if (listener as MonoBehaviour)
                {
                    listener.OnQuestDisabled();
                }
            }
        }

        public void SetQuestAvailable(QuestData quest)
        {
            QuestProgress q = Progression[quest.name];
            q.status = QuestStatus.Available;

            foreach (IQuestEventHandler listener in q.listeners)
            {
                if (listener as MonoBehaviour)
                {
                    listener.OnQuestAvailable();
                }
            }
        }

        /// <summary>
        /// Active status pairs with OnQuestBegun, the same callback AddQuestListener sends for
        /// Active.
        /// </summary>
        public void SetQuestActive(QuestData quest)
        {
            QuestProgress q = Progression[quest.name];
            q.status = QuestStatus.Active;

            foreach (IQuestEventHandler listener in q.listeners)
            {
                if (listener as MonoBehaviour)
                {
                    listener.OnQuestBegun();
                }
            }
        }

        /// <summary>
        /// Linear search by asset name that returns null when nothing matches. Quests is null
        /// before Initialise.
        /// </summary>
        public QuestData GetQuest(string questName)
        {
            for (int i = 0; i < Quests.Length; i++)
            {
                if (Quests[i].name == questName)
                {
                    return Quests[i];
                }
            }

            return null;
        }
    }
}
