/*
 * Defines quest assets that can be created from the asset menu, plus the per-quest progress record
 * that is saved. QuestData holds design data and links to prerequisite and follow-up quest assets,
 * and it picks which title and description to show by asking QuestManager.Instance for the quest's
 * current status. QuestProgress is the runtime state written into save files, with its event
 * listeners kept out of the JSON.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Briteto.ContentLibrary.QuestModule
{
    [CreateAssetMenu(fileName = "New QuestData.asset", menuName = "Briteto/Create QuestData")]
    //NodeData to handle serialization of nodes for quests.
    public class QuestData : ScriptableObject
    {
        public const float NODE_RECT_SIZE = 150f;
        /// <summary>
        /// New assets start with a node at the origin that is NODE_RECT_SIZE on each side, which is
        /// 150 by 150.
        /// </summary>
        static readonly Rect DEFAULT_NODE_RECT = new Rect(0, 0, NODE_RECT_SIZE, NODE_RECT_SIZE);

        [SerializeField, HideInInspector]
        Rect nodeRect = DEFAULT_NODE_RECT;

        [Tooltip("The quest cannot be activated until all prerequisites are marked as complete.")]
        public List<QuestData> prerequisites = new List<QuestData>();

        [Tooltip("These quests are instantly begun after you complete this quest")]
        public List<QuestData> activateOnCompletion = new List<QuestData>();

        [Tooltip("Description to show player.")]
        [SerializeField]
        string description = string.Empty;

        [Tooltip("Title to show player while quest is in 'complete' state IE you have to hand it in..")]
        [SerializeField]
        string returnTitle = string.Empty;

        [Tooltip("Title to show player while quest is in 'complete' state IE you have to hand it in..")]
        [SerializeField]
        string returnDescription = string.Empty;

        [Tooltip("Number of objectives until completion")]
        public int objectiveCount = 1;

        [Tooltip("support for multiple objective types.")]
        [HideInInspector]
        public int[] extraObjectives;

        [Tooltip("What state is this quest in on a fresh save file?")]
        public QuestStatus defaultStatus;

        [Tooltip("Collection style quests keep a counter rather than a list of finished objectives. Used for E.G. mob drop collection quests.")]
        public bool collectionStyle;

        [Tooltip("Tells UI not to show the objective counter for this quest.")]
        public bool hideObjectiveCount;

        /// <summary>
        /// Returns returnDescription only when a QuestManager instance exists, it reports this
        /// quest as Completed, and returnDescription is not empty. In every other case it returns
        /// the normal description.
        /// </summary>
        public string GetDescription()
        {
            if(QuestManager.Instance && QuestManager.Instance.GetQuestStatus(this) == QuestStatus.Completed && !string.IsNullOrEmpty(returnDescription))
            {
                return returnDescription;
            }
            return description;
        }

        public string GetTitle()
        {
            if (QuestManager.Instance && QuestManager.Instance.GetQuestStatus(this) == QuestStatus.Completed && !string.IsNullOrEmpty(returnTitle))
            {
                return returnTitle;
            }
            // Falls back to the asset's object name, so a quest with no return title shows that
            // name in every status.
            return name;
        }
    }

    /// <summary>
    /// Used to save data.
    /// </summary>
    [Serializable]
    public class QuestProgress
    {
        public QuestStatus status;
        public int objectiveCounter;
        public List<string> completedPrerequisites = new List<string>();
        public Dictionary<int, bool> objectivesCompleted = new Dictionary<int, bool>();

        /// <summary>
        /// Listeners are runtime subscribers, so they are not written to save data.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<IQuestEventHandler> listeners;

        /// <summary>
        /// Json.NET uses this constructor when loading, so listeners is an empty list rather than
        /// null after deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public QuestProgress()
        {
            listeners = new List<IQuestEventHandler>();
        }
    }
}
