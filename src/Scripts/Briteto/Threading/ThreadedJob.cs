/*
 * Runs a subclass's ThreadFunction on a new thread while Unity code polls from the main thread. A
 * lock guards the done flag shared by both sides. Exceptions from the work are stored, not
 * rethrown, and WaitFor, run as a coroutine by StartAndWait, yields each frame until done, then
 * logs any stored exception.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Threading;

namespace Briteto.ContentLibrary
{
    public abstract class ThreadedJob
    {
        private object handle = new object();
        private Thread thread = null;
        private bool isDone = false;

        public bool IsDone
        {
            get
            {
                bool tmp;
                lock (handle)
                {
                    tmp = isDone;
                }
                return tmp;
            }
            private set
            {
                lock (handle)
                {
                    isDone = value;
                }
            }
        }

        public Exception Exception
        {
            get; private set;
        } = null;

        public void Start()
        {
            thread = new Thread(Run);
            thread.Start();
        }

        public virtual void Abort()
        {
            // Requires Start to have been called, since only Start assigns the thread.
            thread.Abort();
            IsDone = true;
        }

        private void Run()
        {
            try 
            {
                ThreadFunction();
            }
            catch (Exception ex)
            {
                Exception = ex;
            }

            // Reached after the try/catch, so completion is signalled whether ThreadFunction
            // returned or threw; Exception tells which.
            IsDone = true;
        }

        public bool Update()
        {
            if (IsDone)
            {
                return true;
            }
            return false;
        }

        public Coroutine StartAndWait(MonoBehaviour monoBehaviour)
        {
            Start();
            return monoBehaviour.StartCoroutine(WaitFor());
        }

        public IEnumerator WaitFor()
        {
            while (!Update())
            {
                yield return null;
            }

            if (Exception != null)
            {
                Debug.LogError("Threadjob exception: " + Exception);
            }
        }
        protected abstract void ThreadFunction();
    }
}
