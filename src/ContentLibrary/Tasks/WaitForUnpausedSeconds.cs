using Briteto;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    //
    // Summary:
    //     Use to delay for a fixed number of seconds that is not paused by
    //     setting Time.timeScale to zero.
    public class WaitForUnpausedSeconds : CustomYieldInstruction
    {
        private float waitTime;

        public WaitForUnpausedSeconds(float timeToWait)
        {
            float unpausedGameTime = BritetoBehaviourManager.Instance == null ? Time.realtimeSinceStartup : BritetoBehaviourManager.UnpausedGameTime;
            waitTime = unpausedGameTime + timeToWait;
        }

        public override bool keepWaiting
        {
            get
            {
                float unpausedGameTime = BritetoBehaviourManager.Instance == null ? Time.realtimeSinceStartup : BritetoBehaviourManager.UnpausedGameTime;
                return unpausedGameTime < waitTime;
            }
        }
    }
}
