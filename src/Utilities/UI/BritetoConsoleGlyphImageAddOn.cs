/*
 * Keeps an Image's sprite in step with the active controller type by listening for platform
 * controller changes while enabled. An assigned GlyphData asset takes priority over the inline
 * ConsoleGlyph, both in the editor preview and at runtime. PlayerInputControllerType decides whose
 * changes are acted on.
 */
using Briteto;
using Briteto.ContentLibrary.InputModule;
using UnityEngine.UI;
using UnityEngine;

namespace Briteto.ContentLibrary.UIModule
{
	[RequireComponent(typeof(Image))]
	public class BritetoConsoleGlyphImageAddOn : BritetoBehaviour, IPlaformControllerChanged
	{
		public PlayerInputControllerType PlayerInputControllerType;
		public bool SetInitialSprite = true;
		public GlyphData GlyphDataAsset;
		public ConsoleControllerSprite ConsoleGlyph;

		private Image imageComponent;
		public Image ImageComponent
		{
			get
			{
				if (imageComponent == null)
					imageComponent = GetComponent<Image>() ?? gameObject.AddComponent<Image>();
				return imageComponent;
			}
		}

		protected Sprite imageSprite
		{
			set
			{
				ImageComponent.sprite = value;
			}
		}

		private void OnValidate()
		{
			if (SetInitialSprite)
			{
				var GlyphToUse = ConsoleGlyph;
				if (GlyphDataAsset)
				{
					GlyphToUse = GlyphDataAsset.glyph;
				}

				// Shows the default sprite whenever inspector values change.
				imageSprite = GlyphToUse.GetDefaultItem();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			BritetoInputManager.AddPlatformControllerChangedListener(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			BritetoInputManager.RemovePlatformControllerChangedListener(this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			BritetoInputManager.RemovePlatformControllerChangedListener(this);
		}

		public virtual void OnPlatformControllerChanged(PlatformInputControllerType controllerType, int playerIndex)
		{
			switch (PlayerInputControllerType)
			{
			case PlayerInputControllerType.PrimaryPlayerOnly:
				// With no primary player yet (-1), any player's change is accepted; otherwise only
				// the primary player's change is.
				if (BritetoInputManager.Instance == null ||
					(BritetoInputManager.Instance.PrimaryPlayerIndex != -1 &&
					BritetoInputManager.Instance.PrimaryPlayerIndex != playerIndex))
					return;
				break;

			case PlayerInputControllerType.PausingPlayerOnly:
				// Requires an exact match with the pausing player; a missing input manager means
				// the change is ignored.
				if (BritetoInputManager.Instance == null ||
					BritetoInputManager.Instance.PausingPlayerIndex != playerIndex)
					return;
				break;

			case PlayerInputControllerType.None:
				// None ignores every change; values not listed here pass the switch and update for
				// any player.
				return;
			}

			var GlyphToUse = ConsoleGlyph;
			if (GlyphDataAsset)
			{
				GlyphToUse = GlyphDataAsset.glyph;
			}

			imageSprite = GlyphToUse.GetItem(controllerType);
		}
	}
}
