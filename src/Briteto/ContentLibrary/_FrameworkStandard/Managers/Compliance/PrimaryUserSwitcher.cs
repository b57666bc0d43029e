using Briteto.ContentLibrary.Compliance;
using Briteto.ContentLibrary.InputModule;
using Briteto.ContentLibrary.UIModule;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.ContentLibrary
{
    public class PrimaryUserSwitcher : Singleton<PrimaryUserSwitcher>
    {
        [SerializeField]
        private Button myButton;
        [SerializeField]
        private BritetoTextMeshProAddOn userNameText;
        [SerializeField] private GameObject userNameTextPanel;
        [SerializeField] private GameObject switchUserTextPanel;

        private CanvasGroup myCanvasGroup;

        private bool isSigningIn = false;
        private int playerActionedIndex;

        public UnityEngine.Events.UnityEvent previousOnClick;

        protected override void Awake()
        {
            base.Awake();

            myCanvasGroup = FindParent<CanvasGroup>(transform);
            if (myButton == null)
            {
                myButton = GetComponent<Button>();
            }

            // Initialise runs only with every reference set, sign-in required and a screen-level
            // CanvasGroup found.
            if (!IsNullObject() && myButton && myCanvasGroup)
            {
                StartCoroutine(Initialise());
            }
            else
            {
                //default settings for non compliance platform
                RefreshButton("");
            }
        }

        /// <summary>
        /// Only ancestors are searched, never this object itself. A component counts only on a
        /// parent that also has a BritetoScreen. Returns null when no ancestor matches.
        /// </summary>
        private T FindParent<T>(Transform myTransform) where T : Component
        {
            if (myTransform.parent != null)
            {
                T component = myTransform.parent.GetComponent<T>();
                BritetoScreen screen = myTransform.parent.GetComponent<BritetoScreen>();
                if (component && screen)
                {
                    return component;
                }
                else
                {
                    return FindParent<T>(myTransform.parent);
                }
            }
            return null;
        }

        public IEnumerator Initialise()
        {
            //give Unity's object lifecycle a chance to catch up
            yield return new WaitForSeconds(0.1f);

            //wait until the button is available
            while (this.myButton.onClick == null)
            {
                yield return null;
            }
            //store original function to call if it succeeds
            previousOnClick = myButton.onClick;

            //clear previous control UnityEvents
            myButton.onClick = new Button.ButtonClickedEvent();

            // The button's original listeners are kept in previousOnClick and only run from
            // LoggedInUserPressesStart, so a click never starts the game without the sign-in
            // check.
            myButton.onClick.AddEvent(OnButtonClicked);

            if (PlatformManager.Instance)
            {
                //handle events for user signing and logging, we are a non-TwoWayEventListener so better to do it here
                PlatformManager.Instance.OnPrimaryUserSignedOutEvent.AddListener(RefreshButton);
                PlatformManager.Instance.OnPrimaryUserSignedInEvent.AddListener(RefreshButton);
            }

            RefreshButton("");

            BritetoBehaviourManager.AddUpdate(this, 1000);
        }

        private bool IsNullObject()
        {
            if (myButton == null)
            {
                Debug.LogError(name + " has no myButton linked up inside [" + nameof(PrimaryUserSwitcher) + "].");
                return true;
            }
            if (userNameText == null)
            {
                Debug.LogError(name + " has no userNameText linked up inside [" + nameof(PrimaryUserSwitcher) + "].");
                return true;
            }
            if (userNameTextPanel == null)
            {
                Debug.LogError(name + " has no userNameTextPanel linked up inside [" + nameof(PrimaryUserSwitcher) + "].");
                return true;
            }
            if (switchUserTextPanel == null)
            {
                Debug.LogError(name + " has no switchUserTextPanel linked up inside [" + nameof(PrimaryUserSwitcher) + "].");
                return true;
            }

            // A platform without sign-in is also reported as "null", so Awake skips Initialise and
            // no listeners are registered.
            if (!PlatformManager.DoesRequireUserSignin())
            {
                //disable these if login is not required on this platform
                SetPanels(false);

                //exit out, we don't need to be in this script
                PlatformManager.Log("Current platform does not support user login");
                return true;
            }
            return false;
        }

        private void SetPanels(bool newPanelState)
        {
            userNameTextPanel.SetActive(newPanelState);
            switchUserTextPanel.SetActive(newPanelState);
        }

        protected override void OnDestroy()
        {
            BritetoBehaviourManager.RemoveUpdate(this);
            // Removes the same listeners Initialise added, so the platform events don't call into
            // a destroyed object.
            if (PlatformManager.Instance)
            {
                PlatformManager.Instance.OnPrimaryUserSignedOutEvent.RemoveListener(RefreshButton);
                PlatformManager.Instance.OnPrimaryUserSignedInEvent.RemoveListener(RefreshButton);
            }
            base.OnDestroy();
        }
        // Update is called once per frame.
        public override void UpdateScript()
        {
            // Input is polled only while this component is enabled and its object is active.
            if (enabled)
            {
                if (gameObject.activeInHierarchy)
                {
                    EnabledUpdate();
                }
            }
        }

        //call from a UnityEvent i.e. OnPrimaryUserSignedInEvent() if available on current platform
        private void RefreshButton(string userName = "")
        {
            bool isSignedIn = PlatformManager.IsUserSignedIn();

            // An empty name means the current name is taken from the platform, so callers without
            // a name pass "".
            if (userName == "")
            {
                userName = PlatformManager.GetUserName();
            }

            PlatformManager.Log("[RefreshButton]: " + userName + " has signed in. User Signed In: " + isSignedIn);

            if (isSignedIn)
            {
                SetUserText(userName);
            }
            else
            {
                //if on current platform this is not signed in.
                SetUserText("");
            }
        }

        public void EnabledUpdate()
        {
            //don't do anything in signing in process or if button is disabled
            if (isSigningIn || (!myButton) || (!myButton.interactable) || (!myCanvasGroup.interactable))
            {
                return;
            }

            //handle switching of user being in logged in state, requesting a login into another account with new controller.
            BritetoInputManager inputManager = BritetoInputManager.Instance;
            if (inputManager != null)
            {
                if (inputManager.ActionPressed("UISwapAccounts", out playerActionedIndex, true))
                {
                    PlatformManager.Log("[" + nameof(PrimaryUserSwitcher) + "] Requesting Account Switching: " + playerActionedIndex);
                    RequestSignIn();
                }

                // Only logs, but it also refreshes playerActionedIndex, which RequestSignIn reads
                // when the button is clicked.
                if (inputManager.ActionPressed(CLInputActions.UISubmit, out playerActionedIndex, true))
                {
                    PlatformManager.Log("[" + nameof(PrimaryUserSwitcher) + "] Controller Pressed: " + playerActionedIndex);
                }
            }
        }

        private void OnButtonClicked()
        {
            StartCoroutine(OnButtonClickedRoutine());
        }

        private IEnumerator OnButtonClickedRoutine()
        {
            // Defers the request to the end of the frame, after this frame's updates have run.
            yield return new WaitForEndOfFrame();
            RequestSignIn(true);
        }

        private void RequestSignIn(bool isStartGame = false)
        {
            //store playerindex so PlatformManager can support InputManager update if different controller signs in from platform popup menu
            PlatformManager.playerActionedIndex = playerActionedIndex;
            
            bool userCanSignIn = PlatformManager.CanUserSignIn();

            // A plain request always opens sign-in. A start press opens sign-in only when
            // CanUserSignIn is false, and then starts the game on success; otherwise it goes
            // straight to starting.
            if (!isStartGame || (isStartGame && !userCanSignIn))
            {
                PlatformManager.Log("[" + nameof(PrimaryUserSwitcher) + "] Requesting Login from: " + playerActionedIndex);

                isSigningIn = true;

                RefreshButton("");

                // Copies taken now so the callback uses the start flag and controller index from
                // the moment of the request, since EnabledUpdate overwrites playerActionedIndex on
                // every ActionPressed check.
                bool isStart = isStartGame;
                int playerPressedButtonIndex = playerActionedIndex;
                PlatformManager.RequestUserSignIn((wasSuccessful) =>
                {
                    isSigningIn = false;
                    RefreshButton("");
                    if (wasSuccessful)
                    {
                        PlatformManager.Log("[" + nameof(PrimaryUserSwitcher) + "] Success to signing in.");
                        if (isStart)
                        {
                            LoggedInUserPressesStart(playerPressedButtonIndex);
                        }
                    }
                    else
                    {
                        PlatformManager.CancelSignIn();
                        PlatformManager.Log("[" + nameof(PrimaryUserSwitcher) + "] Failure to signing in.");
                    }
                });

                // Watchdog that clears isSigningIn if the platform callback never arrives, so
                // input is not blocked for good.
                StartCoroutine(CancelSignIn());
            }
            else
            {
                if (isStartGame && userCanSignIn)
                {
                    LoggedInUserPressesStart(playerActionedIndex);
                }
            }
        }

        private void LoggedInUserPressesStart(int playerPressedButtonIndex)
        {
            // The original click handlers run before the sign-in UI is cancelled and before the
            // primary controller changes.
            previousOnClick.Invoke();
            PlatformManager.Log("Setting primary index to: " + playerPressedButtonIndex);
            PlatformManager.CancelSignIn();

            //wait before disabling the input to allow anything which still relies on input
            //to continue working e.g. platform api auto closing when the user presses start
            StartCoroutine(SetPrimaryIndexInTime(playerPressedButtonIndex));
        }

        private IEnumerator SetPrimaryIndexInTime(int playerPressedButtonIndex)
        {
            yield return new WaitForSeconds(0.1f);
            // -1 means no controller index was recorded, so the input maps are left as they are.
            if (playerPressedButtonIndex != -1)
            {
                BritetoInputManager.Instance.DisableAllControllerMapsForPlayers(-1);
                BritetoInputManager.Instance.SetPrimaryPlayerIndex(playerPressedButtonIndex, false, false, true);
                BritetoInputManager.ChangeMapPrimary(CLInputMaps.UI);
            }
        }

        /// <summary>
        /// 6 seconds allows the platform nuget time to finish its background operation incase it doesn't cancel correctly
        /// </summary>
        /// <returns></returns>
        private IEnumerator CancelSignIn()
        {
            float timeStarted = Time.time;
            float timeLimit = 6.0f;
            // Waiting stops after 6 seconds or as soon as the application is paused, and either
            // way the signing-in flag is then cleared.
            while ((Time.time - timeStarted <= timeLimit) && !PlatformManager.IsApplicationPaused())
            {
                yield return null;
                // The callback already cleared the flag and refreshed the button, so nothing is
                // left to do.
                if (!isSigningIn)
                {
                    yield break;
                }
            }
            isSigningIn = false;
            RefreshButton("");
        }

        /// <summary>
        /// Internal SetText of UserNameText, and activiting the UserNameTextPanel when text is set
        /// </summary>
        /// <param name="newText"></param>
        private void SetUserText(string newText)
        {
            PlatformManager.Log("[" + nameof(PrimaryUserSwitcher) + "] Setting User Text to [" + newText + "].");
            // The panel is shown only for a non-empty name.
            userNameTextPanel.gameObject.SetActive(newText != "");
            userNameText.SetText(newText, true);
        }
    }
}
