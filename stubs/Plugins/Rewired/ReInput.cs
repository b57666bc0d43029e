// Stand-in for Rewired (input devices): no real device; players keep the button and axis values set on them, controllers can be connected and disconnected.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public enum ControllerType
	{
		Keyboard,
		Mouse,
		Joystick,
		Custom,
	}

	public class Controller
	{
		public int id { get; }
		public ControllerType type { get; }
		public string name { get; }
		public string hardwareName { get; }
		public Guid hardwareTypeGuid { get; }
		public bool isConnected { get; internal set; } = true;

		internal Controller(int id, ControllerType type, string hardwareName, Guid hardwareTypeGuid)
		{
			this.id = id;
			this.type = type;
			name = hardwareName;
			this.hardwareName = hardwareName;
			this.hardwareTypeGuid = hardwareTypeGuid;
		}
	}

	public class Joystick : Controller
	{
		internal Joystick(int id, string hardwareName, Guid hardwareTypeGuid) : base(id, ControllerType.Joystick, hardwareName, hardwareTypeGuid) { }
	}

	public class ControllerStatusChangedEventArgs : EventArgs
	{
		public string name { get; }
		public int controllerId { get; }
		public ControllerType controllerType { get; }
		public Controller controller { get; }

		internal ControllerStatusChangedEventArgs(Controller controller)
		{
			this.controller = controller;
			name = controller.name;
			controllerId = controller.id;
			controllerType = controller.type;
		}
	}

	public class InputAction
	{
		public int id { get; }
		public string name { get; }

		internal InputAction(int id, string name)
		{
			this.id = id;
			this.name = name;
		}
	}

	public static class ReInput
	{
		/// <summary>
		/// Always true here; in Rewired it stays false until an Input Manager has initialised.
		/// </summary>
		public static bool isReady => true;
		public static PlayerHelper players { get; } = new PlayerHelper();
		public static ControllerHelper controllers { get; } = new ControllerHelper();
		public static MappingHelper mapping { get; } = new MappingHelper();

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		public class PlayerHelper
		{
			private readonly List<Player> players = new List<Player> { new Player(0, "Player0") };
			private readonly Player systemPlayer = new Player(9999999, "SYSTEM");

			public int playerCount => players.Count;
			public IList<Player> Players => players.AsReadOnly();
			public Player GetPlayer(int playerId) => playerId == systemPlayer.id ? systemPlayer : players.Find(p => p.id == playerId);
			public Player GetPlayer(string name) => name == systemPlayer.name ? systemPlayer : players.Find(p => p.name == name);
			public Player GetSystemPlayer() => systemPlayer;
		}

		public class ControllerHelper
		{
			private readonly List<Controller> all = new List<Controller>
			{
				new Controller(0, ControllerType.Keyboard, "Keyboard", Guid.Empty),
				new Controller(0, ControllerType.Mouse, "Mouse", Guid.Empty),
			};
			private int nextJoystickId;

			public int joystickCount => Joysticks.Count;
			public IList<Joystick> Joysticks => all.FindAll(c => c is Joystick).ConvertAll(c => (Joystick)c);
			public Controller GetController(ControllerType type, int id) => all.Find(c => c.type == type && c.id == id);

			// A device is plugged in: it goes to the first player, and ControllerConnectedEvent is raised.
			public Joystick ConnectJoystick(string hardwareName, Guid hardwareTypeGuid)
			{
				Joystick joystick = new Joystick(nextJoystickId++, hardwareName, hardwareTypeGuid);
				all.Add(joystick);
				players.GetPlayer(0).controllers.AddController(joystick, true);
				ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
				return joystick;
			}

			public void DisconnectJoystick(Joystick joystick)
			{
				if (!all.Remove(joystick)) return;
				joystick.isConnected = false;
				foreach (Player player in players.Players) player.controllers.RemoveController(joystick);
				ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
			}
		}

		// Actions are named by callers; each name gets an id the first time it is used.
		public class MappingHelper
		{
			private readonly List<InputAction> actions = new List<InputAction>();

			public IList<InputAction> Actions => actions.AsReadOnly();
			public InputAction GetAction(int actionId) => actions.Find(a => a.id == actionId);

			public InputAction GetAction(string actionName)
			{
				InputAction action = actions.Find(a => a.name == actionName);
				// Rewired gives null for an unknown name; here the name becomes a new action
				// instead.
				if (action == null) actions.Add(action = new InputAction(actions.Count, actionName));
				return action;
			}
		}
	}

	public class Player
	{
		private class ButtonState
		{
			public bool pressed;
			public int changedFrame = -1;
		}

		private readonly Dictionary<int, ButtonState> buttons = new Dictionary<int, ButtonState>();
		private readonly Dictionary<int, float> axes = new Dictionary<int, float>();

		public int id { get; }
		public string name { get; }
		public bool isPlaying { get; set; } = true;
		public ControllerHelper controllers { get; }

		internal Player(int id, string name)
		{
			this.id = id;
			this.name = name;
			controllers = new ControllerHelper();
		}

		// Input a test gives the player; a change is seen as down/up during the next frame, as device input is.
		public void SetButton(string actionName, bool down)
		{
			int actionId = ReInput.mapping.GetAction(actionName).id;
			if (!buttons.TryGetValue(actionId, out ButtonState state)) buttons[actionId] = state = new ButtonState();
			if (state.pressed == down) return;
			state.pressed = down;
			state.changedFrame = Time.frameCount;
		}

		public void SetAxis(string actionName, float value)
		{
			axes[ReInput.mapping.GetAction(actionName).id] = value;
		}

		public bool GetButton(int actionId) => Reads() && buttons.TryGetValue(actionId, out ButtonState s) && s.pressed;
		public bool GetButtonDown(int actionId) => Reads() && buttons.TryGetValue(actionId, out ButtonState s) && s.pressed && s.changedFrame + 1 == Time.frameCount;
		public bool GetButtonUp(int actionId) => Reads() && buttons.TryGetValue(actionId, out ButtonState s) && !s.pressed && s.changedFrame + 1 == Time.frameCount;
		public float GetAxis(int actionId) => Reads() && axes.TryGetValue(actionId, out float value) ? value : 0f;
		public float GetAxisRaw(int actionId) => GetAxis(actionId);

		public bool GetButton(string actionName) => GetButton(ReInput.mapping.GetAction(actionName).id);
		public bool GetButtonDown(string actionName) => GetButtonDown(ReInput.mapping.GetAction(actionName).id);
		public bool GetButtonUp(string actionName) => GetButtonUp(ReInput.mapping.GetAction(actionName).id);
		public float GetAxis(string actionName) => GetAxis(ReInput.mapping.GetAction(actionName).id);
		public float GetAxisRaw(string actionName) => GetAxisRaw(ReInput.mapping.GetAction(actionName).id);

		// A player whose maps are all disabled reads no input.
		private bool Reads() => isPlaying && controllers.maps.AnyEnabled;

		public class ControllerHelper
		{
			private readonly List<Controller> controllers = new List<Controller>();

			public MapHelper maps { get; } = new MapHelper();
			public int joystickCount => Joysticks.Count;
			public IList<Joystick> Joysticks => controllers.FindAll(c => c is Joystick).ConvertAll(c => (Joystick)c);
			/// <summary>
			/// Always true here; Rewired reports whether this player has the keyboard assigned, and
			/// likewise the mouse.
			/// </summary>
			public bool hasKeyboard => true;
			public bool hasMouse => true;
			/// <summary>
			/// Rewired gives the controller that last gave this player input; here it is the last
			/// one added, or the keyboard when there is none.
			/// </summary>
			public Controller GetLastActiveController() => controllers.Count > 0 ? controllers[controllers.Count - 1] : ReInput.controllers.GetController(ControllerType.Keyboard, 0);

			public void AddController(Controller controller, bool removeFromOtherPlayers)
			{
				if (removeFromOtherPlayers)
				{
					foreach (Player player in ReInput.players.Players) player.controllers.RemoveController(controller);
				}
				if (!controllers.Contains(controller)) controllers.Add(controller);
			}

			public void RemoveController(Controller controller) => controllers.Remove(controller);
		}

		// Map categories keep their enabled state; a category not named since SetAllMapsEnabled follows it.
		public class MapHelper
		{
			private readonly Dictionary<string, bool> categories = new Dictionary<string, bool>();
			private bool allEnabled = true;

			internal bool AnyEnabled => allEnabled || categories.ContainsValue(true);

			public void SetAllMapsEnabled(bool state)
			{
				allEnabled = state;
				categories.Clear();
			}

			public void SetMapsEnabled(bool state, string categoryName) => categories[categoryName] = state;
		}
	}
}
