/*
 * A menu screen that, when its flag is set, pushes the primary player's UI input controller on
 * Enable and pops it on Disable or on destruction. It also highlights its default selectable once
 * the enable finishes. hasPushedUI pairs each push with exactly one pop, however often Enable and
 * Disable are called.
 */
using Briteto.ContentLibrary.InputModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
	/// <summary>
	/// A menu screen: highlights its default selectable once enabled and, while isPushPopUI, holds the UI input controller
	/// from Enable to Disable.
	/// </summary>
	public class BritetoScreenMenu : BritetoScreen
	{
		[Header("Menu")]
		[SerializeField]
		protected Selectable defaultSelectable;

		[SerializeField]
		[Tooltip("Push the UI input controller while this menu shows, pop it when it hides")]
		protected bool isPushPopUI = true;

		private bool hasPushedUI;

		public Selectable GetDefaultSelectable()
		{
			return defaultSelectable;
		}

		public override void Enable(bool instant = false)
		{
			// Without an input manager nothing is pushed, and the flag stays clear so no pop
			// follows.
			if (isPushPopUI && !hasPushedUI && BritetoInputManager.Instance != null)
			{
				BritetoInputManager.Instance.PushUiInputController(PlayerInputControllerType.PrimaryPlayerOnly, false);
				hasPushedUI = true;
			}

			base.Enable(instant);
		}

		public override void OnEnableComplete()
		{
			base.OnEnableComplete();

			if (defaultSelectable != null)
			{
				defaultSelectable.Highlight();
			}
		}

		public override void Disable(bool instant = false)
		{
			base.Disable(instant);
			PopUI();
		}

		protected override void OnDestroy()
		{
			// Pops here as well, so a menu destroyed while shown does not leave its controller
			// pushed.
			PopUI();
			base.OnDestroy();
		}

		private void PopUI()
		{
			if (hasPushedUI)
			{
				// Cleared first, so a later Disable or OnDestroy does not pop a second time.
				hasPushedUI = false;
				if (BritetoInputManager.Instance != null)
				{
					BritetoInputManager.Instance.PopUiInputController(PlayerInputControllerType.PrimaryPlayerOnly, false);
				}
			}
		}
	}
}
