/*
 * Waits in a coroutine until a time span has passed, measured in unscaled time or in a game clock
 * that can pause. When a poll finds the game paused, it records that time. The next poll adds the
 * gap to pausedTime, which pushes back the deadline.
 */
using System;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public class WaitForTime : CustomYieldInstruction
    {
        private readonly bool useUnscaledTime;
        private readonly float targetTime;
        private readonly Func<bool> isPausedQuery;

        private float pausedTime;
        private float pauseTimeCache;


        public WaitForTime ( float timeToWait, bool useScaledTime )
        {
            useUnscaledTime = !useScaledTime;
            // useUnscaledTime must be set before this call, because GetCurrentTime reads it to
            // pick the clock.
            targetTime = GetCurrentTime () + timeToWait;
        }

        public WaitForTime ( float timeToWait, Func<bool> isPausedQuery )
        {
            this.isPausedQuery = isPausedQuery;
            // A null query means unscaled time and no pause handling.
            useUnscaledTime = isPausedQuery == null;
            targetTime = GetCurrentTime () + timeToWait;
        }

        public override bool keepWaiting
        {
            get
            {
                float currentTime = GetCurrentTime ();
                // A nonzero cache marks the last poll as paused. The whole gap since then is
                // added, for example a paused poll at 10 and a next poll at 10.5 add 0.5.
                if ( pauseTimeCache > 0 )
                {
                    pausedTime += currentTime - pauseTimeCache;
                    pauseTimeCache = 0;
                }

                // Unscaled waits never pause.
                if ( !useUnscaledTime )
                {
                    bool isPaused = false;
                    if ( isPausedQuery != null )
                    {
                        isPaused = isPausedQuery.Invoke ();
                    }
                    else if ( BritetoBehaviourManager.Instance != null )
                    {
                        // With no query and no manager instance, isPaused stays false.
                        isPaused = BritetoBehaviourManager.IsPaused ();
                    }

                    if ( isPaused )
                    {
                        pauseTimeCache = currentTime;
                        return true;
                    }
                }

                // A target of 12 with 0.5 paused ends once the clock reaches 12.5.
                return currentTime < targetTime + pausedTime;
            }
        }

        private float GetCurrentTime ()
        {
            // Scaled waits use the manager's unpaused game time when a manager exists, and
            // Time.time otherwise.
            float time = useUnscaledTime
                ? Time.unscaledTime
                : BritetoBehaviourManager.Instance == null
                    ? Time.time
                    : BritetoBehaviourManager.UnpausedGameTime;
            return time;
        }
    }
}
