/*
 * Holds on-screen debug logging and inspector-configured debug actions. DebugInputAction pairs a
 * display name and an input action name with a UnityEvent and a one-shot trigger flag.
 * ManagerLogger keeps a rolling list of lines and draws it with IMGUI in the left half of the
 * screen. It then opens a right-hand column for further controls. When debug input is on,
 * HandleInput enables a shared input map and fires each action that is triggered or pressed.
 */
using Briteto.ContentLibrary.InputModule;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using static UnityEngine.GUILayout;

namespace Briteto.ContentLibrary
{
    /// <summary>
    /// Base class for Debug Input Action, create a subclass of this that can be populated from Inspector
    /// never use the constructors, just populate these within the Inspector.
    /// </summary>
    [System.Serializable]
    public class DebugInputAction
    {
        [SerializeField]
        public UnityEvent onActionEvent;
        [SerializeField, HideInInspector]
        public bool isTrigger;
        [SerializeField]
        public string name = "Action1";
        [SerializeField]
        public string rewiredActionName = "Action1";

        public DebugInputAction() { }

        public DebugInputAction(string newName)
        {
            this.name = newName;
        }

        public void ApplyAction()
        {
            Debug.Log("Performing action " + name);
            // This writes to the Unity console, whereas HandleInput writes to this logger's
            // on-screen log and invokes the event directly.
            this.onActionEvent.Invoke();
        }

        /// <summary>
        /// will return true only once after reseting trigger variable when true
        /// note this will ise the bool from DebugInputAction class you are calling this from
        /// so if myDebugAction has isTrigger = true then calling .Trigger() on myDebugAction will return true
        /// myDebugAction.Trigger() will return true once and then the bool is reset
        /// </summary>
        /// <returns></returns>
        public bool Trigger()
        {
            // Consumes the flag: when it is set, the first call returns true and clears it, and
            // later calls return false until it is set again.
            if (isTrigger)
            {
                isTrigger = false;
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    [System.Serializable]
    public class ManagerLogger
    {
        [Header("Logging")]
        [SerializeField]
        private bool isDebugLog;

        [SerializeField]
        private Color textColor = Color.black;

        private string debugLog = string.Empty;

        private List<string> debugLogLines = new List<string>();

        [Header("Testing")]
        [SerializeField]
        private bool isDebugInput;

        /// <summary>
        /// Static, so every ManagerLogger enables the same input map.
        /// </summary>
        private static string debugMapName = "ManagerTesting";


        /// <summary>
        /// Log trims before adding, so the list peaks at 41 lines. At 40 lines nothing is removed
        /// and the add makes 41; at 41, one line is removed and one added.
        /// </summary>
        private static int maxDebugLines = 40;
        private int guiWidth = 400;
        [SerializeField]
        private List<DebugInputAction> myDebugInputs;
        private GUIStyle myStyle;

        public bool BeginGUI()
        {
            if (isDebugLog)
            {
                // The log uses the left half of the screen. On a 1920-pixel-wide screen that is x
                // 0 to 960.
                BeginArea(new Rect(0, 0, Screen.width / 2f, Screen.height));
                BeginVertical();
                // The style is built on the first draw and reused afterwards.
                if(myStyle == null)
                {
                    myStyle = new GUIStyle("label");
                    myStyle.padding.left = 50;
                }
                GUI.color = textColor;
                Space(25);
                myStyle.fixedWidth = Screen.width / 2f;
                Label(debugLog, myStyle);
                EndVertical();
                EndArea();

                // The width switches back to guiWidth for the right column. With 1920 pixels and a
                // width of 400, that column starts at x 1520, 50 pixels down.
                myStyle.fixedWidth = this.guiWidth;
                BeginArea(new Rect(Screen.width - guiWidth, 50, guiWidth, Screen.height));
                BeginVertical();
            }
            // True only when the right-hand area and vertical group are left open, which EndGUI
            // must then close.
            return isDebugLog;
        }

        public void EndGUI()
        {
            // Only call this after BeginGUI returned true, because it closes the area and group
            // opened there.
            EndVertical();
            EndArea();
        }

        public void DrawGUI()
        {
            if (BeginGUI())
            {
                //do any GUI functions afterwards

                EndGUI();
            }
        }

        public GUIStyle GetStyle()
        {
            return myStyle;
        }

        public void Log(string line)
        {
            if (isDebugLog)
            {
                if (debugLogLines.Count > ManagerLogger.maxDebugLines)
                {
                    debugLogLines.RemoveAt(0);
                }
                debugLogLines.Add(line);
                // The whole string is rebuilt on each call, with every stored line followed by a
                // newline.
                debugLog = string.Empty;
                foreach (string savedLine in debugLogLines)
                {
                    debugLog += savedLine;
                    debugLog += '\n';
                }
            }
        }

        public void Clear()
        {
            // Clearing ignores isDebugLog. ClearWithLog's follow-up line is only recorded when
            // logging is on.
            this.debugLogLines.Clear();
            this.debugLog = "";
        }

        public void ClearWithLog()
        {
            this.Clear();
            this.Log("Cleared Log");
        }

       


        public void SetDebug(bool newState)
        {
            // Both flags always change together.
            isDebugInput = newState;
            isDebugLog = newState;
        }

        public void HandleInput()
        {
            if (isDebugInput)
            {
                // The map is re-enabled on every call while debug input is on, and this method
                // never disables it.
                BritetoInputManager.SetAllPlayersMapEnabled(debugMapName, true);

                for (int i = 0; i < myDebugInputs.Count; i++)
                {
                    // Trigger runs first and consumes the flag. When it returns true,
                    // ActionPressed is not queried.
                    if (myDebugInputs[i].Trigger() || BritetoInputManager.Instance.ActionPressed(myDebugInputs[i].rewiredActionName))
                    {
                        Log("Performing Action: " + myDebugInputs[i].name);
                        myDebugInputs[i].onActionEvent.Invoke();
                    }
                }
            }
        }
    }
}
