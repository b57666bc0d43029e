/*
 * Runs per-frame and fixed-step callbacks for registered BritetoBehaviours in ascending order
 * number, and drives a global pause built from a stack of reasons. The registration lists are
 * static and kept sorted. The kept singleton instance walks a snapshot of them on each Update or
 * FixedUpdate, skipping entries removed during the walk, destroyed behaviours and paused ones.
 * Pushing or popping a reason notifies every behaviour registered on Awake. While any reason is
 * held, physics is off: the registered rigidbodies are made kinematic, and their remembered
 * kinematic flags are restored when the last reason goes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Update orders for BritetoBehaviourManager.AddUpdate/AddFixedUpdate.
    /// </summary>
    public enum BritetoUpdateType
    {
        Normal = 1000
    }

    /// <summary>
    /// Named update orders that run after the normal ones.
    /// </summary>
    public enum BritetoBehaviourUpdateTypes
    {
        PostUpdate = 2000,
        DelayedUpdate = 3000
    }

    /// <summary>
    /// Calls UpdateScript/FixedUpdateScript on the registered BritetoBehaviours each frame, lowest order first,
    /// skipping paused ones, and keeps the stack of pause reasons.
    /// </summary>
    public class BritetoBehaviourManager : Singleton<BritetoBehaviourManager>
    {
        /// <summary>
        /// One registration. The same object is shared with the snapshot that Run walks, so setting
        /// removed is seen there.
        /// </summary>
        private class UpdateEntry
        {
            public BritetoBehaviour behaviour;
            public int order;
            /// <summary>
            /// Set when the entry leaves its list, so a walk already under way skips it.
            /// </summary>
            public bool removed;
        }

        private static readonly List<UpdateEntry> updateEntries = new List<UpdateEntry>();
        private static readonly List<UpdateEntry> fixedUpdateEntries = new List<UpdateEntry>();
        private static readonly List<BritetoBehaviour> behaviours = new List<BritetoBehaviour>();
        /// <summary>
        /// The value is the isKinematic flag a body had before physics was turned off, and it is
        /// restored when physics comes back on.
        /// </summary>
        private static readonly Dictionary<Rigidbody, bool> rigidbodies = new Dictionary<Rigidbody, bool>();
        /// <summary>
        /// Reasons are kept in push order. A reason may appear more than once, and each pop removes
        /// one occurrence.
        /// </summary>
        private static readonly List<int> pauseStack = new List<int>();
        private static bool physicsEnabled = true;

        /// <summary>
        /// The sum of frame deltas over the frames in which no pause reason was held.
        /// </summary>
        public static float UnpausedGameTime { get; private set; }

        #region Registration

        public static void AddUpdate(BritetoBehaviour behaviour, int order = (int)BritetoUpdateType.Normal)
        {
            Add(updateEntries, behaviour, order);
        }

        public static void AddUpdate(BritetoBehaviour behaviour, BritetoBehaviourUpdateTypes updateType)
        {
            Add(updateEntries, behaviour, (int)updateType);
        }

        public static void RemoveUpdate(BritetoBehaviour behaviour)
        {
            Remove(updateEntries, behaviour);
        }

        public static void AddFixedUpdate(BritetoBehaviour behaviour, int order = (int)BritetoUpdateType.Normal)
        {
            Add(fixedUpdateEntries, behaviour, order);
        }

        public static void RemoveFixedUpdate(BritetoBehaviour behaviour)
        {
            Remove(fixedUpdateEntries, behaviour);
        }

        public static void AddRigidbody(Rigidbody rigidbody)
        {
            if (rigidbody != null && !rigidbodies.ContainsKey(rigidbody))
            {
                // A body registered while physics is off stores its own flag and is forced
                // kinematic at once, matching the others.
                rigidbodies.Add(rigidbody, rigidbody.isKinematic);
                if (!physicsEnabled)
                {
                    rigidbody.isKinematic = true;
                }
            }
        }

        public static void RemoveRigidbody(Rigidbody rigidbody)
        {
            if (rigidbody != null && rigidbodies.TryGetValue(rigidbody, out bool wasKinematic))
            {
                rigidbodies.Remove(rigidbody);
                if (!physicsEnabled)
                {
                    // Only while physics is off does the body hold the forced value, so only then
                    // is its own flag put back.
                    rigidbody.isKinematic = wasKinematic;
                }
            }
        }

        /// <summary>
        /// Called by every BritetoBehaviour on Awake so that pausing reaches it; returns the pause count it starts with.
        /// </summary>
        internal static int AddBehaviour(BritetoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            return pauseStack.Count;
        }

        internal static void RemoveBehaviour(BritetoBehaviour behaviour)
        {
            behaviours.Remove(behaviour);
            // Dropping the update registrations as well means a destroyed behaviour is not called
            // again.
            Remove(updateEntries, behaviour);
            Remove(fixedUpdateEntries, behaviour);
        }

        private static void Add(List<UpdateEntry> entries, BritetoBehaviour behaviour, int order)
        {
            UpdateEntry existing = entries.Find(x => ReferenceEquals(x.behaviour, behaviour));
            if (existing != null)
            {
                // Re-adding with the same order keeps the existing position, while a new order
                // re-inserts the entry.
                if (existing.order == order)
                {
                    return;
                }

                Remove(entries, behaviour);
            }

            // Inserting after the last entry whose order is not greater keeps the list ascending,
            // with ties in registration order. With orders 1000, 1000, 2000, a new 1000 goes in at
            // index 2. If no order is smaller or equal, FindLastIndex gives -1 and the entry goes
            // first.
            int index = entries.FindLastIndex(x => x.order <= order) + 1;
            entries.Insert(index, new UpdateEntry { behaviour = behaviour, order = order });
        }

        private static void Remove(List<UpdateEntry> entries, BritetoBehaviour behaviour)
        {
            int index = entries.FindIndex(x => ReferenceEquals(x.behaviour, behaviour));
            if (index >= 0)
            {
                entries[index].removed = true;
                entries.RemoveAt(index);
            }
        }

        #endregion Registration

        #region Update

        private void Update()
        {
            // Only the kept singleton runs the lists, so a second manager does not run every
            // callback twice.
            if (this != Instance)
            {
                return;
            }

            if (pauseStack.Count == 0)
            {
                UnpausedGameTime += Time.deltaTime;
            }

            Run(updateEntries, false);
        }

        private void FixedUpdate()
        {
            if (this == Instance)
            {
                Run(fixedUpdateEntries, true);
            }
        }

        private static void Run(List<UpdateEntry> entries, bool isFixedUpdate)
        {
            // Walking a copy lets callbacks register or remove behaviours. Entries added during
            // the walk run from the next frame.
            UpdateEntry[] current = entries.ToArray();
            for (int i = 0; i < current.Length; i++)
            {
                UpdateEntry entry = current[i];
                if (entry.removed)
                {
                    continue;
                }

                // Unity's null check catches a destroyed behaviour, and the lookup by reference
                // still finds its entry.
                if (entry.behaviour == null)
                {
                    Remove(entries, entry.behaviour);
                    continue;
                }

                // The behaviour's own pause state decides whether it runs, not the global stack
                // alone.
                if (entry.behaviour.IsPaused())
                {
                    continue;
                }

                if (isFixedUpdate)
                {
                    entry.behaviour.FixedUpdateScript();
                }
                else
                {
                    entry.behaviour.UpdateScript();
                }
            }
        }

        #endregion Update

        #region Pause

        /// <summary>
        /// Hides the inherited instance check, so this static form answers for the whole game.
        /// </summary>
        public static new bool IsPaused()
        {
            return pauseStack.Count > 0;
        }

        public static bool IsPausedForType(int pauseReason)
        {
            return pauseStack.Contains(pauseReason);
        }

        public static bool GetPhysicsEnabled()
        {
            return physicsEnabled;
        }

        /// <summary>
        /// Pushes (or pops) a pause reason and passes it to every BritetoBehaviour.
        /// </summary>
        public static new void SetPaused(bool isPause, int pauseReason)
        {
            if (isPause)
            {
                pauseStack.Add(pauseReason);
            }
            else if (!pauseStack.Remove(pauseReason))
            {
                return;
            }

            // Physics stays off while at least one reason remains, for example when two reasons
            // were pushed and only one popped.
            SetPhysicsEnabled(pauseStack.Count == 0);

            // A copy, so behaviours may be added or removed while being notified. Destroyed ones
            // are skipped.
            BritetoBehaviour[] current = behaviours.ToArray();
            for (int i = 0; i < current.Length; i++)
            {
                if (current[i] != null)
                {
                    current[i].SetPaused(isPause, pauseReason);
                }
            }
        }

        public static void ResetPauseStack()
        {
            while (pauseStack.Count > 0)
            {
                // Pops from the top, one reason at a time, so each behaviour sees a matching pop
                // for every push.
                SetPaused(false, pauseStack[pauseStack.Count - 1]);
            }
        }

        private static void SetPhysicsEnabled(bool enabled)
        {
            if (physicsEnabled == enabled)
            {
                return;
            }

            physicsEnabled = enabled;
            // The keys are copied because writing a value during the loop would invalidate an
            // enumerator over the dictionary itself.
            foreach (Rigidbody rigidbody in new List<Rigidbody>(rigidbodies.Keys))
            {
                if (rigidbody == null)
                {
                    continue;
                }

                if (enabled)
                {
                    rigidbody.isKinematic = rigidbodies[rigidbody];
                }
                else
                {
                    // The flag is read again on each disable, so a change made while physics was
                    // on is the value that gets restored.
                    rigidbodies[rigidbody] = rigidbody.isKinematic;
                    rigidbody.isKinematic = true;
                }
            }
        }

        #endregion Pause
    }
}
