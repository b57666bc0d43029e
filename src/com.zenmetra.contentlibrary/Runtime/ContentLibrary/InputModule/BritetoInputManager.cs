using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace Briteto.ContentLibrary.InputModule
{
	/// <summary>
	/// Reads the players' actions through Rewired. Keeps the primary player and its map, the stack of UI input controllers
	/// (which players drive the UI), the human possessed character controllers, and tells listeners when the type of a
	/// player's controller changes. A player index of -1 means no player (for the primary player: none chosen yet, all count).
	/// </summary>
	public class BritetoInputManager : Singleton<BritetoInputManager>
	{
		public IntEvent OnControllerConnectedEvent = new IntEvent();
		public IntEvent OnControllerDisconnectedEvent = new IntEvent();
		public IntEvent OnPrimaryControllerConnectedEvent = new IntEvent();
		public IntEvent OnPrimaryControllerDisconnectedEvent = new IntEvent();

		private static List<IPlaformControllerChanged> platformControllerChangedListeners = new List<IPlaformControllerChanged>();

		private List<PlayerInputControllerType> uiInputControllers = new List<PlayerInputControllerType>();
		private BritetoInputControllerCharacter[] possessedControllers;
		private PlatformInputControllerType[] playerControllerTypes;
		private Dictionary<Controller, int> controllerPlayerIndices = new Dictionary<Controller, int>();
		private string primaryMap = string.Empty;

		public int PlayerCount
		{
			get { return ReInput.players.playerCount; }
		}

		public int PrimaryPlayerIndex { get; private set; } = -1;
		public int PausingPlayerIndex { get; private set; } = -1;

		/// <summary>The last pushed UI input controller that is not Ignore; all players when none is pushed.</summary>
		public PlayerInputControllerType CurrentUiInputController
		{
			get
			{
				for (int i = uiInputControllers.Count - 1; i >= 0; i--)
				{
					if (uiInputControllers[i] != PlayerInputControllerType.Ignore)
						return uiInputControllers[i];
				}
				return PlayerInputControllerType.AllPlayers;
			}
		}

		#region Lifecycle
		protected override void Awake()
		{
			base.Awake();
			if (Instance != this)
				return;

			possessedControllers = new BritetoInputControllerCharacter[PlayerCount];
			playerControllerTypes = new PlatformInputControllerType[PlayerCount];
			for (int i = 0; i < PlayerCount; i++)
				playerControllerTypes[i] = GetPlatformControllerType(i);

			ReInput.ControllerConnectedEvent += OnControllerConnected;
			ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
			BritetoBehaviourManager.AddUpdate(this, 100);
		}

		protected override void OnDestroy()
		{
			if (Instance == this)
			{
				ReInput.ControllerConnectedEvent -= OnControllerConnected;
				ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
				BritetoBehaviourManager.RemoveUpdate(this);
			}
			base.OnDestroy();
		}

		public override void UpdateScript()
		{
			for (int i = 0; i < possessedControllers.Length; i++)
			{
				BritetoInputControllerCharacter controller = possessedControllers[i];
				if (controller != null)
				{
					Player player = ReInput.players.GetPlayer(i);
					controller.AxisLeft = new Vector2(player.GetAxis(CLInputActions.MoveHorizontal), player.GetAxis(CLInputActions.MoveVertical));
					controller.ButtonJump = player.GetButton(CLInputActions.Jump);
					controller.ButtonPickup = player.GetButton(CLInputActions.Pickup);
				}
			}

			for (int i = 0; i < playerControllerTypes.Length; i++)
			{
				PlatformInputControllerType controllerType = GetPlatformControllerType(i);
				if (controllerType != playerControllerTypes[i])
				{
					playerControllerTypes[i] = controllerType;
					NotifyPlatformControllerChanged(controllerType, i);
				}
			}
		}

		public override bool IsPaused()
		{
			return false;
		}
		#endregion

		#region Actions
		public bool ActionPressed(string actionName)
		{
			int playerIndex;
			return ActionPressed(actionName, out playerIndex, false);
		}

		/// <summary>Whether a player pressed the action this frame: one the current UI input controller lets through, or any player when checkAllPlayers.</summary>
		public bool ActionPressed(string actionName, out int playerIndex, bool checkAllPlayers)
		{
			PlayerInputControllerType controllerType = checkAllPlayers ? PlayerInputControllerType.AllPlayers : CurrentUiInputController;
			for (int i = 0; i < PlayerCount; i++)
			{
				if (IsPlayerControlling(i, controllerType) && ReInput.players.GetPlayer(i).GetButtonDown(actionName))
				{
					playerIndex = i;
					return true;
				}
			}

			playerIndex = -1;
			return false;
		}

		public static bool ActionPressedS(string actionName)
		{
			return Instance != null && Instance.ActionPressed(actionName);
		}

		/// <summary>Whether any player holds the action down.</summary>
		public bool ActionHeld(string actionName, out int playerIndex)
		{
			for (int i = 0; i < PlayerCount; i++)
			{
				if (ReInput.players.GetPlayer(i).GetButton(actionName))
				{
					playerIndex = i;
					return true;
				}
			}

			playerIndex = -1;
			return false;
		}

		public float GetAxis(int playerIndex, string actionName)
		{
			Player player = playerIndex >= 0 && playerIndex < PlayerCount ? ReInput.players.GetPlayer(playerIndex) : null;
			return player != null ? player.GetAxis(actionName) : 0f;
		}

		/// <summary>The player's actions drive the controller each frame; a null controller frees the player.</summary>
		public void HumanPossess(int playerIndex, BritetoInputControllerCharacter inputController)
		{
			if (playerIndex >= 0 && playerIndex < possessedControllers.Length)
				possessedControllers[playerIndex] = inputController;
		}
		#endregion

		#region Players and maps
		/// <param name="enablePrimaryMap">Enables the primary map (UI when none was set) on the new primary player.</param>
		/// <param name="setPausingPlayer">The new primary player becomes the pausing player too.</param>
		/// <param name="force">Applies even when the player is already the primary player.</param>
		public void SetPrimaryPlayerIndex(int playerIndex, bool enablePrimaryMap, bool setPausingPlayer, bool force)
		{
			if (playerIndex < -1 || playerIndex >= PlayerCount || (playerIndex == PrimaryPlayerIndex && !force))
				return;

			PrimaryPlayerIndex = playerIndex;
			if (setPausingPlayer)
				PausingPlayerIndex = playerIndex;
			if (enablePrimaryMap)
				ChangeMapPrimary(string.IsNullOrEmpty(primaryMap) ? CLInputMaps.UI : primaryMap);
			if (playerIndex != -1)
				NotifyPlatformControllerChanged(GetPlatformControllerType(playerIndex), playerIndex);
		}

		public static int GetPrimaryIndex()
		{
			return Instance != null ? Instance.PrimaryPlayerIndex : -1;
		}

		public static string GetPrimaryMap()
		{
			return Instance != null ? Instance.primaryMap : string.Empty;
		}

		/// <summary>Makes the map the only one enabled on the primary player (on every player while there is no primary player).</summary>
		public static void ChangeMapPrimary(string mapName)
		{
			BritetoInputManager inputManager = Instance;
			if (inputManager == null)
				return;

			for (int i = 0; i < inputManager.PlayerCount; i++)
			{
				if (inputManager.PrimaryPlayerIndex == -1 || inputManager.PrimaryPlayerIndex == i)
				{
					var maps = ReInput.players.GetPlayer(i).controllers.maps;
					maps.SetAllMapsEnabled(false);
					maps.SetMapsEnabled(true, mapName);
				}
			}
			inputManager.primaryMap = mapName;
		}

		public static void SetAllPlayersMapEnabled(string mapName, bool enabled)
		{
			for (int i = 0; i < ReInput.players.playerCount; i++)
				ReInput.players.GetPlayer(i).controllers.maps.SetMapsEnabled(enabled, mapName);
		}

		public static void EnableAllPlayersUI()
		{
			SetAllPlayersMapEnabled(CLInputMaps.UI, true);
		}

		/// <summary>Disables every map of every player but the one given (-1: of every player).</summary>
		public void DisableAllControllerMapsForPlayers(int exceptPlayerIndex)
		{
			for (int i = 0; i < PlayerCount; i++)
			{
				if (i != exceptPlayerIndex)
					ReInput.players.GetPlayer(i).controllers.maps.SetAllMapsEnabled(false);
			}
		}
		#endregion

		#region UI input controllers
		/// <param name="applyToUIMaps">Also enables the UI map of the players the controller lets through, and disables it for the others.</param>
		public void PushUiInputController(PlayerInputControllerType controllerType, bool applyToUIMaps)
		{
			uiInputControllers.Add(controllerType);
			if (applyToUIMaps)
				ApplyUiInputControllerToMaps();
		}

		public void PopUiInputController(PlayerInputControllerType controllerType, bool applyToUIMaps)
		{
			int index = uiInputControllers.LastIndexOf(controllerType);
			if (index >= 0)
				uiInputControllers.RemoveAt(index);
			if (applyToUIMaps)
				ApplyUiInputControllerToMaps();
		}

		private void ApplyUiInputControllerToMaps()
		{
			PlayerInputControllerType controllerType = CurrentUiInputController;
			for (int i = 0; i < PlayerCount; i++)
				ReInput.players.GetPlayer(i).controllers.maps.SetMapsEnabled(IsPlayerControlling(i, controllerType), CLInputMaps.UI);
		}

		private bool IsPlayerControlling(int playerIndex, PlayerInputControllerType controllerType)
		{
			switch (controllerType)
			{
				case PlayerInputControllerType.PrimaryPlayerOnly:
					return PrimaryPlayerIndex == -1 || PrimaryPlayerIndex == playerIndex;
				case PlayerInputControllerType.PausingPlayerOnly:
					return PausingPlayerIndex == playerIndex;
				case PlayerInputControllerType.None:
					return false;
				default:
					return true;
			}
		}
		#endregion

		#region Controllers
		/// <summary>The kind of controller the player used last (the primary player, or the first, for -1): on this
		/// platform a joystick is a generic controller, as the glyph sets read it.</summary>
		public static PlatformInputControllerType GetPlatformControllerType(int playerIndex)
		{
			if (playerIndex == -1)
				playerIndex = Math.Max(GetPrimaryIndex(), 0);

			Player player = ReInput.players.GetPlayer(playerIndex);
			Controller controller = player != null ? player.controllers.GetLastActiveController() : null;
			if (controller == null)
				return PlatformInputControllerType.Default;

			switch (controller.type)
			{
				case ControllerType.Keyboard:
				case ControllerType.Mouse:
					return PlatformInputControllerType.KeyboardMouse;
				case ControllerType.Joystick:
					return PlatformInputControllerType.GenericController;
			}
			return PlatformInputControllerType.Default;
		}

		/// <summary>The listener hears each change of a player's controller type.</summary>
		public static void AddPlatformControllerChangedListener(IPlaformControllerChanged listener)
		{
			if (!platformControllerChangedListeners.Contains(listener))
				platformControllerChangedListeners.Add(listener);
		}

		public static void RemovePlatformControllerChangedListener(IPlaformControllerChanged listener)
		{
			platformControllerChangedListeners.Remove(listener);
		}

		private static void NotifyPlatformControllerChanged(PlatformInputControllerType controllerType, int playerIndex)
		{
			platformControllerChangedListeners.RemoveAll(listener => listener is UnityEngine.Object unityObject ? unityObject == null : listener == null);
			foreach (IPlaformControllerChanged listener in platformControllerChangedListeners.ToArray())
				listener.OnPlatformControllerChanged(controllerType, playerIndex);
		}

		private void OnControllerConnected(ControllerStatusChangedEventArgs args)
		{
			int playerIndex = -1;
			for (int i = 0; i < PlayerCount && playerIndex == -1; i++)
			{
				if (ReInput.players.GetPlayer(i).controllers.Joysticks.Contains(args.controller as Joystick))
					playerIndex = i;
			}
			controllerPlayerIndices[args.controller] = playerIndex;

			OnControllerConnectedEvent.Invoke(playerIndex);
			if (playerIndex != -1 && playerIndex == PrimaryPlayerIndex)
				OnPrimaryControllerConnectedEvent.Invoke(playerIndex);
		}

		private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
		{
			int playerIndex;
			if (!controllerPlayerIndices.TryGetValue(args.controller, out playerIndex))
				playerIndex = -1;
			controllerPlayerIndices.Remove(args.controller);

			OnControllerDisconnectedEvent.Invoke(playerIndex);
			if (playerIndex != -1 && playerIndex == PrimaryPlayerIndex)
				OnPrimaryControllerDisconnectedEvent.Invoke(playerIndex);
		}
		#endregion
	}
}
