using System;
using UnityEngine;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// Interface defining the default fns/properties a screen should implement
	/// </summary>
	[Obsolete]
	public interface IScreen
	{
		/// <summary>
		/// Retrieve the MonoBehaviour implementing the screen functionality
		/// </summary>
		MonoBehaviour MonoBehaviour { get; }

		/// <summary>
		/// Get the canvas type in which to parent this screen object when open
		/// </summary>
		ScreenManager.CanvasType CanvasParent { get; }

		/// <summary>
		/// Signal that the screen should open.
		/// </summary>
		/// <param name="openData">Optional data to pass to the screen when opening.</param>
		void Open(object openData = null);

		/// <summary>
		/// Signal that the screen should close.
		/// </summary>
		void Close();

		/// <summary>
		/// True while the screen is open, between Open and Close. Any code referencing this
		/// interface gets the compiler's Obsolete warning.
		/// </summary>
		bool IsOpen { get; }
	}
}
