using System.Collections.Generic;
using UnityEngine;

namespace Briteto.ContentLibrary.ScreensModule
{
    /// <summary>
    /// The screens a ScreenGroup loads, in order, each with when it is used.
    /// </summary>
    public class ScreenGroupData : ScriptableObject
    {
        public enum BritetoScreenUsage
        {
            Always,
            Editor,
            Debug
        }

        [System.Serializable]
        public class ScreenData
        {
            public GameObject ScreenPrefab;
            public BritetoScreenUsage ScreenUsage;
        }

        public List<ScreenData> Screens = new List<ScreenData> ();
    }
}
