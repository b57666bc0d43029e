/*
 * Canvas component that registers itself with the canvas manager singleton in Awake and
 * unregisters in OnDestroy. It skips either step when no manager instance exists at that moment.
 * It exposes an id hash, its Canvas and an optional parent transform override.
 */
using Briteto;
using UnityEngine;

namespace Briteto.ContentLibrary.UIModule
{
	[RequireComponent(typeof(Canvas))]
	public class BritetoCanvas : BritetoBehaviour
	{
		[SerializeField]
		private BritetoStringHash canvasId;
		public int CanvasIdHash { get { return canvasId.Hash; } }

		[SerializeField]
		private Canvas canvas;
		public Canvas Canvas { get { return canvas; } }

		[SerializeField]
		private Transform parentTransformOverride;
		public Transform ParentTransformOverride { get { return parentTransformOverride; } }

		protected override void Awake()
		{
			var screenManager = BritetoCanvasManager.Instance;
			if (screenManager != null)
			{
				screenManager.RegisterCanvas(this);
			}
			base.Awake();
		}

		protected override void OnDestroy()
		{
			var screenManager = BritetoCanvasManager.Instance;
			if (screenManager != null)
			{
				screenManager.UnregisterCanvas(this);
			}
			base.OnDestroy();
		}

		void OnValidate()
		{
			// Fills the reference in the editor from the same GameObject, where RequireComponent
			// keeps a Canvas.
			if (canvas == null)
			{
				canvas = GetComponent<Canvas>();
			}
		}
	}
}
