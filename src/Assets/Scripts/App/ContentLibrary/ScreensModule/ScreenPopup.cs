/*
 * Keeps the UI input map primary and focus on this popup's default button while it is enabled,
 * then gives both back when it is disabled. Enable saves the current primary map and switches to
 * UI, takes over selection and registers a per-frame update; Disable restores the saved map after
 * a short delay, returns focus and removes the update. Each UpdateScript call re-asserts focus and
 * the UI map and restarts a text refresh whenever the loading screen's visibility changes. Focus
 * taken from other screens is kept in ScreenPopupManager's two shared lists, used together as a
 * stack by all popups.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Briteto;
using Briteto.ContentLibrary.InputModule;
using Briteto.VELNETIX;

namespace Briteto.ContentLibrary.ScreensModule
{
    /// <summary>
    /// Brief: Sits on a screen, handle selection and input map retention.
    /// </summary>
    public class ScreenPopup : ScreenProgressor
    {
        [SerializeField]
        [Tooltip("Use to maintain control, controller disconnection")]
        private bool isMaintainUIMap;

        [SerializeField]
        [Tooltip("Use to maintain control, controller disconnection")]
        private bool isMaintainAllPlayers;

        /// <summary>
        /// Last seen loading-screen visibility; a difference from the fresh sample in
        /// currentIsLoadingScreen triggers the text refresh.
        /// </summary>
        private bool isLoadingScreen;
        private bool currentIsLoadingScreen;

        private bool wasPhysicsDisabled;

        [Header("Popup")]
        [SerializeField]
        private bool isControlUIMap = true;

        [SerializeField]
        private bool isMaintainSelection = true;

        private List<Selectable> previousSelectables = new List<Selectable>();
        private List<BritetoScreen> previouslySelectedSelectablesScreens2 = new List<BritetoScreen>();
        private Selectable currentSelected;
        private bool isSelectionDisabled;
        /// <summary>
        /// True from the switch to UI until restore; it stops PushInputMap from overwriting the
        /// saved map and PopInputMapRoutine from restoring twice.
        /// </summary>
        private bool isInputMapPushed;
        /// <summary>
        /// The primary map that was active before switching to UI; empty means nothing is saved to
        /// restore.
        /// </summary>
        private string enabledPlayerMap = "";

        public override void Enable(bool instant = false)
        {
            if (CanEnable() == true)
            {
                base.Enable(instant);
                // Clearing the flag and saved map first lets a re-enabled popup capture whatever
                // map is primary now.
                isInputMapPushed = false;

                enabledPlayerMap = "";
                PushInputMap();

                PushSelectablesSelection();

                // Seeding both flags with the current visibility keeps the first update from
                // refreshing text just because the loading screen was already showing.
                if (Singleton<BritetoScreenManager>.Instance != null && Singleton<BritetoScreenManager>.Instance.GetLoadingScreen() != null)
                {
                    currentIsLoadingScreen = Singleton<BritetoScreenManager>.Instance.GetLoadingScreen().IsShowing;
                }
                else
                {
                    currentIsLoadingScreen = false;
                }
                isLoadingScreen = currentIsLoadingScreen;

                BritetoBehaviourManager.AddUpdate(this, 1000);
            }
        }

        public override void Disable(bool instant = false)
        {
            if (CanDisable() == true)
            {
                base.Disable(instant);

                // The map comes back after a coroutine delay, while focus is handed back at once.
                PopInputMap();
                PopSelectablesSelection();

                BritetoBehaviourManager.RemoveUpdate(this);
            }
        }

        public override void UpdateScript()
        {
            MaintainSelectableSelection();
            MaintainInputMap();

            FixTextMeshPro();
        }

        //This callback came from when the scene change.It was not ideal to have it here, in a low-level and reusable code, but seams the most appropriate place.There
        //may be some more elegant way of dealing with that. 
        private void FixTextMeshPro()
        {
            if (Singleton<BritetoScreenManager>.Instance && Singleton<BritetoScreenManager>.Instance.GetLoadingScreen() != null)
            {
                currentIsLoadingScreen = Singleton<BritetoScreenManager>.Instance.GetLoadingScreen().IsShowing;

                if (isLoadingScreen != currentIsLoadingScreen)
                {
                    isLoadingScreen = currentIsLoadingScreen;

                    StartCoroutine(RefreshTextMeshProRoutine());
                }
            }
        }

        private IEnumerator RefreshTextMeshProRoutine()
        {
            TextMeshProUGUI[] myTexts = gameObject.GetComponentsInChildren<TextMeshProUGUI>();

            Debug.Log("Forcing refresh text on " + myTexts.Length + " children.");

            for (int i = 0; i < myTexts.Length; i++)
            {
                Color myColor = myTexts[i].color;
                myTexts[i].color = Color.black;
                yield return null;
                myTexts[i].color = myColor;
            }
        }

        private void SetTime(bool newPauseState)
        {
            if (Singleton<TimeManager>.Instance)
            {
                if (newPauseState)
                {
                    Singleton<TimeManager>.Instance.PauseTime();
                }
                else
                {
                    Singleton<TimeManager>.Instance.UnPauseTime();
                }
            }
        }

        //Maintain selectable control.
        //-----------------------
        private void MaintainSelectableSelection()
        {
            // Each frame, if the default button has lost highlight it is reclaimed, and if the
            // primary map has drifted off UI the flag is cleared so PushInputMap is not blocked by
            // the earlier push.
            if (isMaintainSelection == true && isSelectionDisabled == false)
            {
                if (defaultButton.IsHighlighted() == false)
                {
                    SelectDefaultButton();

                    if (isControlUIMap == true && BritetoInputManager.GetPrimaryMap() != CLInputMaps.UI)
                    {
                        isInputMapPushed = false;
                        PushInputMap();
                    }
                }
            }
        }

        /// <summary>
        /// If focus sits on a selectable owned by another screen, that selectable and its screen
        /// are pushed onto the shared lists; an owning ScreenPopup also gets its selection disabled
        /// so its own per-frame reclaim no longer pulls focus back.
        /// </summary>
        private void SelectDefaultButton()
        {
            currentSelected = SelectableUtility.GetSelected();

            if (currentSelected != defaultButton && currentSelected != null)
            {
                BritetoScreen _britetoScreen = FindParent<BritetoScreen>(currentSelected.transform);

                if (_britetoScreen && _britetoScreen.transform != this.transform)
                {
                    ScreenPopup _newScreenPopup = _britetoScreen as ScreenPopup;

                    if (_newScreenPopup)
                    {
                        _newScreenPopup.SetSelectionDisabled(true);
                    }

                    ScreenPopupManager.previouslySelectedSelectables.Add(currentSelected);

                    ScreenPopupManager.previouslySelectedSelectablesScreens.Add(_britetoScreen);
                }
            }

            defaultButton.Highlight();

            // These fields receive references to the shared lists, not copies.
            previouslySelectedSelectablesScreens2 = ScreenPopupManager.previouslySelectedSelectablesScreens;
            previousSelectables = ScreenPopupManager.previouslySelectedSelectables;
        }

        public void SetSelectionDisabled(bool newIsSelectionDisabled)
        {
            isSelectionDisabled = newIsSelectionDisabled;
        }

        private void PushSelectablesSelection()
        {
            SelectDefaultButton();
        }

        private void PopSelectablesSelection()
        {
            if (isMaintainSelection == true && ScreenPopupManager.previouslySelectedSelectables != null)
            {
                // The last entry is the top of the stack; when it is this popup's default button,
                // nothing is popped or restored.
                int _activeIndex = ScreenPopupManager.previouslySelectedSelectables.Count - 1;

                if (ScreenPopupManager.previouslySelectedSelectables.Count > 0
                    && ScreenPopupManager.previouslySelectedSelectables[_activeIndex] != defaultButton)
                {
                    Selectable _previousButton = ScreenPopupManager.previouslySelectedSelectables[_activeIndex];

                    if (_previousButton)
                    {
                        _previousButton.Select();
                    }

                    // Both shared lists are pushed and popped together, so the same index names a
                    // selectable and its screen.
                    ScreenPopup _screenPopup = ScreenPopupManager.previouslySelectedSelectablesScreens[_activeIndex] as ScreenPopup;
                    if (_screenPopup)
                    {
                        _screenPopup.SetSelectionDisabled(false);
                    }

                    ScreenPopupManager.previouslySelectedSelectables.RemoveAt(_activeIndex);
                    ScreenPopupManager.previouslySelectedSelectablesScreens.RemoveAt(_activeIndex);
                }

            }
        }

        /// <summary>
        /// The search starts at the parent, not the given transform, and returns the first ancestor
        /// carrying both T and a BritetoScreen, or null at the root.
        /// </summary>
        private T FindParent<T>(Transform myTransform) where T : Component
        {
            if (myTransform.parent != null)
            {
                T _comp = myTransform.parent.GetComponent<T>();
                BritetoScreen _screen = myTransform.parent.GetComponent<BritetoScreen>();

                if (_comp && _screen)
                {
                    return _comp;
                }
                else
                {
                    return FindParent<T>(myTransform.parent);
                }
            }

            return null;
        }
        //-----------------------

        //Maintain control during peripheral disconnection.
        //-----------------------
        private void MaintainInputMap()
        {
            // A map that is neither UI nor the saved map means something else, such as a
            // controller disconnection, changed the primary map, so it is saved and UI is pushed
            // again.
            if (isMaintainUIMap == true)
            {
                string _screenInputMap = BritetoInputManager.GetPrimaryMap();

                if (_screenInputMap != enabledPlayerMap
                    && _screenInputMap != CLInputMaps.UI)
                {
                    isInputMapPushed = false;
                    PushInputMap();
                }
            }

            // While the reported primary index is not -1, UI is enabled for all players every
            // frame.
            if (isMaintainAllPlayers == true && BritetoInputManager.GetPrimaryIndex() != -1)
            {
                BritetoInputManager.EnableAllPlayersUI();
            }
        }

        private void PushInputMap()
        {
            string _screenInputMap = BritetoInputManager.GetPrimaryMap();

            // Pushing needs UI control on, no push pending, and a primary map differing from the
            // saved one; e.g. primary X with nothing saved stores X and switches to UI, while a
            // second call with the flag set does nothing.
            if (isControlUIMap == true
                && isInputMapPushed == false
                && _screenInputMap != enabledPlayerMap)
            {
                isInputMapPushed = true;

                Debug.Log("Pushing new map: " + _screenInputMap + " from " + enabledPlayerMap);

                // An empty map name is not saved, so PopInputMapRoutine will then skip the
                // restore.
                if (_screenInputMap != "")
                {
                    enabledPlayerMap = _screenInputMap;
                }

                BritetoInputManager.ChangeMapPrimary(CLInputMaps.UI);
            }
        }

        private void PopInputMap()
        {
            StartCoroutine(PopInputMapRoutine());
        }

        private IEnumerator PopInputMapRoutine()
        {
            // The checks run after the 0.05-second wait, so they see the flag and saved map as
            // they stand at that moment.
            yield return new WaitForSeconds(.05f);

            if (isControlUIMap == true && isInputMapPushed == true)
            {
                isInputMapPushed = false;

                Debug.Log("Popping map: " + enabledPlayerMap + " from " + BritetoInputManager.GetPrimaryMap());

                if (enabledPlayerMap != "")
                {
                    BritetoInputManager.ChangeMapPrimary(enabledPlayerMap);
                }

                // Clearing the saved map lets the next PushInputMap record a fresh one.
                enabledPlayerMap = "";
            }
        }
    }
}
