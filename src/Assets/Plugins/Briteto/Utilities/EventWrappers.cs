using System;
using UnityEngine;
using UnityEngine.Events;

namespace Briteto
{
    #region Generic UnityEvent Unmapped Classes
    /// <summary>
    /// Additional UnityEvent Component class.
    /// </summary>
    [Serializable]
    public class IntEvent : UnityEvent<int> {}

    [Serializable]
    public class FloatEvent : UnityEvent<float> {}

    [Serializable]
    public class StringEvent : UnityEvent<string> {}

    [Serializable]
    public class ObjectEvent : UnityEvent<object> {}

    /// <summary>
    /// Custom Component Events
    /// </summary>

    [Serializable]
    public class ComponentEvent : UnityEvent<Component> {}
    
    [Serializable]
    public class TransformEvent : UnityEvent<Transform> {}
    #endregion
    /// <summary>
    /// Unity Event addtional functions
    /// </summary>
    public static class UnityEventExtentions
    {
        #region UnityEvent Extension Methods
        /// <summary>
        /// Any called Events Check
        /// </summary>
        /// <param name="myEvent">Unity Event.</param>
        public static bool HasEvents (this UnityEvent myEvent)
        {
            return (myEvent.GetPersistentEventCount () > 0);
        }

        /// <summary>
        ///Add events to passed UnityEvent.
        /// </summary>
        /// <param name="myEvent">The Unity Event for manipulation.</param>
        /// <param name="newAction">The method to be called from the passed event.</param>
        public static void RemoveAddEvent(this UnityEvent myEvent, UnityAction newAction)
        {
            RemoveEvent(myEvent, newAction);
            AddEvent(myEvent, newAction);
        }

        /// <summary>
        /// Add events to passed UnityEvent.
        /// </summary>
        /// <param name="myEvent">The Unity Event for manipulation.</param>
        /// <param name="newAction">The method to be called from the passed event.</param>
        public static void AddEvent (this UnityEvent myEvent, UnityAction newAction)
        {
            myEvent.AddListener (newAction);
        }

        /// <summary>
        /// Remove event from passed UnityEvent.
        /// </summary>
        /// <param name="myEvent">The Unity Event for manipulation.</param>
        /// <param name="newAction">The method to be removed from the passed event.</param>
        public static void RemoveEvent (this UnityEvent myEvent, UnityAction newAction)
        {
            myEvent.RemoveListener (newAction);
        }

        /// <summary>
        /// Remove all events.
        /// </summary>
        /// <param name="myEvent">The Unity Event for manipulation.</param>
        public static void RemoveEvents (this UnityEvent myEvent)
        {
            myEvent.RemoveAllListeners ();
        }

        /// <summary>
        /// Add and Remove events to eliminate duplicate calls of method.
        /// </summary>
        /// <param name="myEvent">My event.</param>
        /// <param name="newAction">New action.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static void RemoveAddEvent<T>(this UnityEvent<T> myEvent, UnityAction<T> newAction)
        {
            RemoveEvent (myEvent, newAction);
            AddEvent (myEvent, newAction);
        }
                
        /// <summary>
        ///Add events to passed UnityEvent.
        /// </summary>
        /// <param name="myEvent">The Unity Event for manipulation.</param>
        /// <param name="newAction">The method to be called from the passed event.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static void AddEvent<T> (this UnityEvent<T> myEvent, UnityAction<T> newAction)
        {
            myEvent.AddListener (newAction);
        }

        /// <summary>
        /// Remove event from passed UnityEvent.
        /// </summary>
        /// <param name="myEvent">The Unity Event for manipulation.</param>
        /// <param name="newAction">The method to be removed from the passed event.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static void RemoveEvent<T> (this UnityEvent<T> myEvent, UnityAction<T> newAction)
        {
            myEvent.RemoveListener (newAction);
        }

        /// <summary>
        /// Remove all events.
        /// </summary>
        /// <param name="myEvent">The Unity Event for manipulation.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static void RemoveEvents<T> (this UnityEvent<T> myEvent)
        {
            myEvent.RemoveAllListeners ();
        }
        #endregion
    }
}
