/*
 * Gameplay scene that registers itself as a static instance and switches between horse racing and
 * bet history through a small state machine. Load queues one load job per affiliate screen prefab,
 * and each job completes when that screen finishes loading asynchronously. SceneInitialise must
 * build the states before SceneBegin or the Show methods run, because those methods use
 * gameStateMachine directly. SceneBegin may open the What's New screen and then enters horse
 * racing. It can also open the subscription screen once. Each state's enter handler enables its
 * screen, sets the navigation stack thread and, in portrait, hides bet management; its exit
 * handler disables the screen.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Briteto.VELNETIX;
using Briteto.ContentLibrary.UIModule;

namespace Briteto
{
  public class SceneGameplay : BritetoScene
  {
    [HeaderAttribute("Events")]
    [SerializeField]
    private UnityEvent onSceneInitialise;
    [SerializeField]
    private UnityEvent onSceneBegin;

    private StateMachine gameStateMachine;
    private State stateIdle;
    private State stateHorseRacing;
    private State stateBetHistory;

    /// <summary>
    /// Assigned in Load, so it is only valid once this scene has started loading.
    /// </summary>
    public static SceneGameplay Instance { get; private set; }

    #region to remove

    /// <summary>
    /// Looks the screen up through the screen manager on every access rather than caching it.
    /// </summary>
    [Obsolete]
    public ScreenHorseRacing ScreenHorseRacing
    {
      get
      {
        return Singleton<BritetoScreenManager>.Instance.GetScreen<ScreenHorseRacing>(GameConstants.ScreenHorseRacingNameHash);
      }
    }

    #endregion


    #region MonoBehaviour Callbacks

    protected override void Load()
    {
      // Set before base.Load so that anything the base load triggers can already reach Instance.
      Instance = this;
      base.Load();

      BritetoScreenManager screenManager = Singleton<BritetoScreenManager>.Instance;
      AffiliateManager affiliateManager = Singleton<AffiliateManager>.Instance;
      if (affiliateManager != null && screenManager != null )
      {
        int affiliateCount = affiliateManager.GetAffiliateDescriptorCount(false);
        for (int i = 0; i < affiliateCount; i++)
        {
          AffiliateManager.AffiliateDescriptor affiliateDescriptor = affiliateManager.GetAffiliateDescriptor(i);
            if (affiliateDescriptor != null && affiliateDescriptor.ScreenPrefab != null)
            {
              // Declared inside the loop, so each lambda captures its own flag and each job
              // watches only its own screen.
              bool affiliateScreenLoaded = false;
              screenManager.LoadScreenAsync<BritetoScreen>(affiliateDescriptor.ScreenPrefab, (BritetoScreen screen) =>
                {
                  affiliateScreenLoaded = true;
                });

              // The job's condition stays false until the async load callback sets the flag.
              LoadJobs.Add(new Job(() => { return affiliateScreenLoaded; }));
            }
        }
      }
    }

    #endregion

    #region Overrides

    public override void SceneInitialise()
    {
      base.SceneInitialise();

      // Builds the states here; SceneBegin and ShowHorseRacing/ShowBetHistory dereference
      // gameStateMachine, so this must come first.
      InitialiseStates();

      onSceneInitialise.Invoke();
    }

    public override void SceneBegin()
    {
      // With no stored value, the current version is used as the default, so a first launch does
      // not count as an upgrade. Only a stored version older than the current one shows What's
      // New.
      VELNETIX.Version lastLoggedInVersion = new VELNETIX.Version(PlayerPrefs.GetString("LastLoggedInVersion", GameConstants.Version));
      if (GameConstants.Version > lastLoggedInVersion)
      {
        ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenWhatsNewNameHash);
      }
      gameStateMachine.ChangeState(stateHorseRacing, true);

      // The flag is cleared straight away, so the redirect to subscribing happens at most once.
      if (GameManager.Instance.goStraightToSubscribeScreen)
      {
        GameManager.Instance.goStraightToSubscribeScreen = false;
        if (GameManager.Instance.ApplicationSettings.HasPremiumSubscription)
        {
          var activeProfile = ProfileManager.Active;
          // The subscription screen opens only for an active, non-guest profile whose premium
          // subscription is not yet active.
          if (activeProfile != null && !activeProfile.UserAccountDetails.IsPremiumSubscriptionActive && !activeProfile.UserAccountDetails.Guest)
          {
            ScreenManagerTormeTia.EnableScreenWithData( GameConstants.ScreenSubscriptionManagementNameHash, true );
          }
        }
      }

      onSceneBegin.Invoke();
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
    }
    #endregion

    #region State Machine Logic

    private void InitialiseStates()
    {
      stateIdle = new State(StateIdle_OnEnter, null, StateIdle_OnExit, "Idle");
      stateHorseRacing = new State(StateHorseRacing_OnEnter, null, StateHorseRacing_OnExit, "HorseRacing");
      stateBetHistory = new State(StateBetHistory_OnEnter, null, StateBetHistory_OnExit, "BetHistory");

      // The machine starts in Idle, whose handlers do nothing.
      gameStateMachine = new StateMachine(stateIdle);
    }

    /// <summary>
    /// Only in portrait, closes the side tabs and bet management screens if they are open. Returns
    /// true if either was closed.
    /// </summary>
    private bool CloseSideTabsInPortrait()
    {
      bool hasClosedScreen = false;
      var screenManager = ScreenManagerTormeTia.Instance;
      if (screenManager != null && !screenManager.IsScreenLandscape())
      {
        var sideTabs = screenManager.GetScreen(GameConstants.ScreenSideTabsNameHash);
        if (sideTabs.Enabled)
        {
          hasClosedScreen = true;
          sideTabs.Disable(false);
        }
        var betManagement = screenManager.GetScreen(GameConstants.ScreenBetManagementNameHash);
        if (betManagement.Enabled)
        {
          hasClosedScreen = true;
          betManagement.Disable(false);
        }
      }
      return hasClosedScreen;
    }

    /// <summary>
    /// If horse racing is already showing, a home trigger first dismisses any open portrait side
    /// panels. Only when none was open does it deactivate the meeting, so a first tap closes panels
    /// and a second goes back. Passing false makes this a no-op in that state. Otherwise it closes
    /// the panels and switches state.
    /// </summary>
    public void ShowHorseRacing(bool allowHomeTrigger = true)
    {
      if (gameStateMachine.CurrentState == stateHorseRacing)
      {
        if( allowHomeTrigger && !CloseSideTabsInPortrait() )
          ScreenManagerTormeTia.Instance.GetScreen<ScreenHorseRacing>(GameConstants.ScreenHorseRacingNameHash).DeactivateMeeting();
      }
      else
      {
        CloseSideTabsInPortrait();
        gameStateMachine.ChangeState(stateHorseRacing, false);
      }
    }

    public void ShowBetHistory()
    {
      CloseSideTabsInPortrait();
      gameStateMachine.ChangeState(stateBetHistory, false);
    }

    #endregion

    #region State Machine States
    private void StateIdle_OnEnter(StateMachine stateMachine)
    {
      
    }

    private void StateIdle_OnExit(StateMachine stateMachine)
    {

    }

    /// <summary>
    /// Entering horse racing makes HorseRacing the active navigation thread and tells the overlay
    /// which view is showing.
    /// </summary>
    private void StateHorseRacing_OnEnter(StateMachine stateMachine)
    {
      ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenHorseRacingNameHash);
      var screenManager = ScreenManagerTormeTia.Instance;
      if (screenManager != null)
      {
        screenManager.CurrentStackThread = ScreenManagerTormeTia.NavigationStackThread.HorseRacing;
        if (!screenManager.IsScreenLandscape())
        {
          ScreenManagerTormeTia.DisableScreen(GameConstants.ScreenBetManagementNameHash);
        }
        var overlayScreen = screenManager.GetScreen<ScreenOverlay>(GameConstants.ScreenOverlayNameHash);
        if (overlayScreen != null)
        {
          overlayScreen.HorseRacingShowing();
        }
      }
    }

    /// <summary>
    /// Disabling on exit means a state change swaps the visible screen instead of stacking both.
    /// </summary>
    private void StateHorseRacing_OnExit(StateMachine stateMachine)
    {
      ScreenManagerTormeTia.DisableScreen(GameConstants.ScreenHorseRacingNameHash);
    }

    /// <summary>
    /// Mirrors the horse racing entry, for the bet history screen and navigation thread.
    /// </summary>
    private void StateBetHistory_OnEnter(StateMachine stateMachine)
    {
      ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenBetHistoryNameHash);
      var screenManager = ScreenManagerTormeTia.Instance;
      if (screenManager != null)
      {
        screenManager.CurrentStackThread = ScreenManagerTormeTia.NavigationStackThread.BetHistory;
        if (!screenManager.IsScreenLandscape())
        {
          ScreenManagerTormeTia.DisableScreen(GameConstants.ScreenBetManagementNameHash);
        }
        var overlayScreen = screenManager.GetScreen<ScreenOverlay>(GameConstants.ScreenOverlayNameHash);
        if (overlayScreen != null)
        {
          overlayScreen.BetHistoryShowing();
        }
      }
    }

    private void StateBetHistory_OnExit(StateMachine stateMachine)
    {
      ScreenManagerTormeTia.DisableScreen(GameConstants.ScreenBetHistoryNameHash);
    }

    #endregion
    private string currentGameStateName = string.Empty;
  }
}
