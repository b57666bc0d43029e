/*
 * Holds a coroutine for a set number of frames, because Unity checks keepWaiting once per frame.
 */
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public class WaitForFrames : CustomYieldInstruction
    {
        private int currentFrame;
        private int framesToSkip;

        public WaitForFrames(int inFrames)
        {
            framesToSkip = inFrames;
        }

        public override bool keepWaiting
        {
            get
            {
                // With 2 the checks give true, true, false; zero or less ends on the first check.
                return currentFrame++ < framesToSkip;
            }
        }
    }
}
