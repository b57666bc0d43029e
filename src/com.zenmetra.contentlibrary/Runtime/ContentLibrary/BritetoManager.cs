using System;
using System.Security.Permissions;
using Rewired.Integration.UnityUI;
using Briteto.ContentLibrary.Compliance;
using Briteto.VELNETIX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;




namespace Briteto.ContentLibrary
{
	/// <summary>Hold data concerning a BritetoManager to control its use and what it prefabs should be used.</summary>
	[Serializable]
	public struct BritetoManagerPrefab
	{
		/// <summary>The BritetoManager prefab asset.</summary>
		public GameObject prefab;

		/// <summary>How the manager should be used.</summary>
		public BritetoManagerUsage managerUsage;
	}



	/// <summary>
	/// Describes the situations where a manager should be instantiated.
	/// </summary>
	public enum BritetoManagerUsage
	{
		/// <summary>The manager is used all the time, whether in debug or not.</summary>
		Always,



		/// <summary>It is only used in editor debug mode.</summary>
		Editor,



		/// <summary>It is only used in debug mode.</summary>
		Debug,
	}
}
