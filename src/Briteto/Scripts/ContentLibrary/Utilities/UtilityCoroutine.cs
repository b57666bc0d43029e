/*
 * Coroutine bodies that run a callback after another coroutine finishes, after a delay, or at the
 * end of the frame. Each one returns an IEnumerator that the caller must start, for example with
 * StartCoroutine; until then nothing waits and nothing runs. A null action or callback makes most
 * of these bodies end without waiting.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public static class UtilityCoroutine
    {
        public static IEnumerator AttachCallback(Coroutine coroutine, Action onFinishedCallback)
        {
            // With no callback, the body ends at once and does not wait for the coroutine.
            if (onFinishedCallback == null)
            {
                yield break;
            }

            if (coroutine != null)
            {
                // A null coroutine skips the wait, so the callback runs on the first step.
                yield return coroutine;
            }

            onFinishedCallback();
        }

        public static IEnumerator AttachCallback(MonoBehaviour routineController, IEnumerator routine, Action onFinishedCallback)
        {
            // Unity's overloaded null check also treats a destroyed controller as null. The
            // routine is started only on an active object, because Unity cannot start a coroutine
            // on an inactive one.
            if (null != routineController &&
                 routineController.gameObject.activeInHierarchy == true &&
                 routine != null)
            {
                yield return routineController.StartCoroutine(routine);
            }

            // The callback runs even when the routine was never started.
            if (onFinishedCallback != null)
            {
                onFinishedCallback();
            }
        }

        public static IEnumerator DelayAction(float delay, Action action)
        {
            if (action == null)
            {
                yield break;
            }

            // WaitForSeconds counts scaled game time, so a time scale of zero holds the action
            // back.
            yield return new WaitForSeconds(delay);
            action();
        }

        public static IEnumerator DelayAction(float delay, Action action, bool canPause)
        {
            if (action == null)
            {
                yield break;
            }

            yield return new WaitForTime(delay, canPause);
            action();
        }

        public static IEnumerator DelayAction(float delay, Action action, Func<bool> isPauseQuery)
        {
            if (action == null)
            {
                yield break;
            }

            yield return new WaitForTime(delay, isPauseQuery);
            action();
        }

        public static IEnumerator DelayActionToEndOfFrame(Action action)
        {
            if (action == null)
            {
                yield break;
            }

            // Resumes after the frame has been rendered, not on the next frame's update.
            yield return new WaitForEndOfFrame();
            action();
        }
    }
}
