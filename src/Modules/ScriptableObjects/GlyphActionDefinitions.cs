/*
 * Turns action names into TextMeshPro sprite rich-text tags, written into a caller's StringBuilder
 * through BritetoGlyphTagUtils, choosing glyphs by controller type. Initialise builds two lookups:
 * a per-asset map from console action name to GlyphData, and a static map from generic action name
 * to sprite name. Finalise drops both. ParseGlyphAction tries console glyphs first, then the
 * generic name map, then a scan of the generic array, and reports whether any of them matched.
 * Because the generic map is static, every instance of this asset shares it.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Briteto.ContentLibrary.UIModule
{
	using GlyphActionConsoleDefinition = GlyphActionDefinitions.GlyphActionConsoleDefinition;
	using GlyphActionGenericDefinition = GlyphActionDefinitions.GlyphActionGenericDefinition;

	[CreateAssetMenu(
		fileName = "New Controller Sprite Asset.asset",
		menuName = "Briteto/UI/Create Controller Sprite Asset")]
	public class GlyphActionDefinitions : ScriptableObject
	{
		[System.Serializable]
		protected class ConsoleControllerTMPSpriteAsset : ConsoleControllerGlyph<TMP_SpriteAsset>
		{
			/// <summary>
			/// Both Joy-Con types resolve to the Switch asset. Every other controller type is
			/// handled by the base lookup.
			/// </summary>
			public override TMP_SpriteAsset GetItem(Briteto.ContentLibrary.InputModule.PlatformInputControllerType controllerType)
			{
				switch (controllerType)
				{
				case Briteto.ContentLibrary.InputModule.PlatformInputControllerType.SwitchJoyConLeftController:
				case Briteto.ContentLibrary.InputModule.PlatformInputControllerType.SwitchJoyConRightController:
					return Switch;
				}
				return base.GetItem(controllerType);
			}
		}

		[System.Serializable]
		public struct GlyphActionConsoleDefinition
		{
			public string ActionName;
			public GlyphData GlyphData;
		}

		[System.Serializable]
		public struct GlyphActionGenericDefinition
		{
			public string ActionName;
			public Sprite SpriteAsset;
		}


		[SerializeField]
		[Header("Glyph Action Maps")]
		protected ConsoleControllerTMPSpriteAsset controllerSpriteAssets;

		[Space]
		[SerializeField]
		protected GlyphActionConsoleDefinition[] consoleGlyphActionDefinitions;
		/// <summary>
		/// Filled by Initialise, or lazily on first parse. Keys are ActionName, or the GlyphData
		/// asset name when ActionName is empty. A later entry with the same key replaces an earlier
		/// one.
		/// </summary>
		private Dictionary<string, GlyphData> actionDefinitionMap;

		[Space]
		[SerializeField]
		[FormerlySerializedAs("GenericGlyphActions")]
		protected GlyphActionGenericDefinition[] genericGlyphActionDefinitions;
		/// <summary>
		/// Dictionary.Add is used to fill this, so generic ActionNames must be unique and non-null.
		/// Finalise must also run before Initialise is called again, or the repeated keys are added
		/// a second time.
		/// </summary>
		private static Dictionary<string, string> genericSpriteName;


		/// <summary>
		/// Rebuilds the console map. It also adds every generic action that has a sprite to the
		/// shared static map.
		/// </summary>
		public void Initialise()
		{
			RefreshConsoleLookupDictionary();

			ConvertOverrideGlyphActionsToSpriteRichTextTags(genericGlyphActionDefinitions, ref genericSpriteName);
		}

		/// <summary>
		/// ParseGlyphAction rebuilds the console map on its own when needed. The generic map comes
		/// back only through Initialise; until then, generic actions resolve only through the array
		/// scan.
		/// </summary>
		public void Finalise()
		{
			actionDefinitionMap = null;
			genericSpriteName = null;
		}

		private void RefreshConsoleLookupDictionary()
		{
			if (actionDefinitionMap == null)
			{
				actionDefinitionMap = new Dictionary<string, GlyphData>();
			}
			else
			{
				// Clearing in place keeps the existing dictionary instance rather than allocating
				// a new one on each refresh.
				actionDefinitionMap.Clear();
			}

			var definitionCount = consoleGlyphActionDefinitions == null ? 0 : consoleGlyphActionDefinitions.Length;
			for (int i = 0; i < definitionCount; i++)
			{
				var definition = consoleGlyphActionDefinitions[i];
				if (definition.GlyphData != null)
				{
					// Example: an entry with an empty ActionName and a GlyphData asset named Jump
					// is stored under the key Jump.
					var keyName = !string.IsNullOrEmpty(definition.ActionName) ? definition.ActionName : definition.GlyphData.name;

					actionDefinitionMap[keyName] = definition.GlyphData;
				}
			}
		}

		/// <summary>
		/// Returns early, leaving output unchanged, when there are no definitions. Entries without
		/// a SpriteAsset are skipped.
		/// </summary>
		private static void ConvertOverrideGlyphActionsToSpriteRichTextTags(
			GlyphActionGenericDefinition[] activeOverrideActionData,
			ref Dictionary<string, string> output)
		{
			var overrideCount = activeOverrideActionData == null ? 0 : activeOverrideActionData.Length;
			if (overrideCount == 0)
			{
				return;
			}
			if (output == null)
			{
				output = new Dictionary<string, string>();
			}

			for (int i = 0; i < overrideCount; i++)
			{
				var actionOverride = activeOverrideActionData[i];
				if (actionOverride.SpriteAsset != null)
				{
					output.Add(actionOverride.ActionName, actionOverride.SpriteAsset.name);
				}
			}
		}

		/// <summary>
		/// Builds the map on first use, so parsing still works if Initialise was never called.
		/// </summary>
		private void GetGlyphActionDefinitionMap(out Dictionary<string, GlyphData> dictionary)
		{
			if (actionDefinitionMap == null)
			{
				RefreshConsoleLookupDictionary();
			}

			dictionary = actionDefinitionMap;
		}

		private void GetGenericSpriteRichTextTags(out Dictionary<string, string> dictionary)
		{
			dictionary = genericSpriteName;
		}

		public TMP_SpriteAsset GetSpriteAsset(Rewired.ControllerType controllerType)
		{
			return controllerSpriteAssets != null ? controllerSpriteAssets.GetItem(controllerType) : null;
		}

		public TMP_SpriteAsset GetSpriteAsset(Briteto.ContentLibrary.InputModule.PlatformInputControllerType inputControllerType)
		{
			return controllerSpriteAssets != null ? controllerSpriteAssets.GetItem(inputControllerType) : null;
		}

		/// <summary>
		/// Returns true when the action id matched any definition, even if only an unknown-glyph
		/// marker was written. In that case spriteAsset comes back null. Returns false, leaving the
		/// builder untouched, when nothing matched.
		/// </summary>
		public bool ParseGlyphAction(
			out TMP_SpriteAsset spriteAsset,
			StringBuilder stringBuilder,
			string glyphActionId,
			Briteto.ContentLibrary.InputModule.PlatformInputControllerType inputControllerType,
			TMP_SpriteAsset overrideSpriteAsset = null,
			Color? spriteColor = null,
			bool embedSpriteName = true)
		{
			{ // Console Glyph Actions
				Dictionary<string, GlyphData> map;
				GetGlyphActionDefinitionMap(out map);
				GlyphData glyphData;
				// A key found here whose glyph has no sprite for this controller does not end the
				// search. Control falls through to the generic lookups below.
				if (map != null && map.TryGetValue(glyphActionId, out glyphData))
				{
					var consoleGlyphSprite = glyphData.glyph.GetItem(inputControllerType);
					if (consoleGlyphSprite != null)
					{
						// From here the tag names the controller-specific sprite rather than the
						// action, so it must exist inside the controller's TMP_SpriteAsset.
						glyphActionId = consoleGlyphSprite.name;
						spriteAsset = SetGlyphRichTextTagParams(
							stringBuilder,
							// Need to delay resolving sprite asset
							() => overrideSpriteAsset == null ?
								controllerSpriteAssets.GetItem(inputControllerType) : overrideSpriteAsset,
							glyphActionId,
							spriteColor,
							embedSpriteName);
						return true;
					}
				}
				else
				{
					// This scan reads the current array, so it can find an entry the map does not
					// hold. It matches on ActionName only.
					var definitionCount = consoleGlyphActionDefinitions == null ? 0 : consoleGlyphActionDefinitions.Length;
					for (int i = 0; i < definitionCount; i++)
					{
						if (consoleGlyphActionDefinitions[i].ActionName == glyphActionId)
						{
							var definitionGlyphData = consoleGlyphActionDefinitions[i].GlyphData;
							var glyphSprites = definitionGlyphData != null ? definitionGlyphData.glyph : null;
							if (glyphSprites != null)
							{
								var consoleGlyphSprite = glyphSprites.GetItem(inputControllerType);
								if (consoleGlyphSprite != null)
								{
									glyphActionId = consoleGlyphSprite.name;
									spriteAsset = SetGlyphRichTextTagParams(
										stringBuilder,
										// Need to delay resolving sprite asset
										() => overrideSpriteAsset == null ?
											controllerSpriteAssets.GetItem(inputControllerType) : overrideSpriteAsset,
										glyphActionId,
										spriteColor,
										embedSpriteName);
									return true;
								}
							}
						}
					}
				}
			}

			// Action is not a Console Glyph Action, could be an override action
			{
				// This point is reached when no console glyph produced a sprite for this
				// controller.
				Dictionary<string, string> overrideDictionary;
				GetGenericSpriteRichTextTags(out overrideDictionary);

				string spriteTag = null;
				if (overrideDictionary != null && overrideDictionary.TryGetValue(glyphActionId, out spriteTag))
				{
					// If no sprite asset is provided, fall back to the None asset
					spriteAsset = overrideSpriteAsset == null ? controllerSpriteAssets.None : overrideSpriteAsset;

					// Try getting the sprite index from the sprite name
					if (spriteAsset == null || spriteAsset.GetSpriteIndexFromName(spriteTag) == -1)
					{
						// The unknown marker carries the action id, the sprite name and the asset
						// name, which may be empty. The method still returns true.
						BritetoGlyphTagUtils.AddUnknownGlyphAction(
							stringBuilder,
							glyphActionId,
							spriteTag,
							spriteAsset != null ? spriteAsset.name : string.Empty);

						spriteAsset = null;
					}
					else
					{
						var spriteEntryText = BritetoGlyphTagUtils.AddRichTextSpriteTagByName(spriteTag);

						// spriteAsset is tested through Unity's Object-to-bool conversion. The
						// asset name is embedded only when it is requested and the asset is
						// present.
						BritetoGlyphTagUtils.SetGlyphRichTextTagParams(
							stringBuilder,
							spriteEntryText,
							embedSpriteName && spriteAsset ? spriteAsset.name : string.Empty,
							spriteColor);
					}

					return true;
				}
			}

			{ // Generic Glyph Actions
				// Length is read directly here, so the generic array must be non-null whenever
				// this block is reached.
				var definitionCount = genericGlyphActionDefinitions.Length;
				for (int i = 0; i < definitionCount; i++)
				{
					var actionDefinition = genericGlyphActionDefinitions[i];
					if (actionDefinition.ActionName == glyphActionId)
					{
						// With no override given, the None asset is used. A definition with no
						// sprite passes a null name, which SetGlyphRichTextTagParams writes as an
						// unknown glyph.
						spriteAsset = SetGlyphRichTextTagParams(
							stringBuilder,
							// Need to delay resolving sprite asset
							() => overrideSpriteAsset == null ?
								controllerSpriteAssets.None : overrideSpriteAsset,
							actionDefinition.SpriteAsset != null ? actionDefinition.SpriteAsset.name : null,
							spriteColor,
							embedSpriteName);
						return true;
					}
				}
			}

			spriteAsset = null;
			return false;
		}

		/// <summary>
		/// Writes one sprite tag, or an unknown-glyph marker, and returns the asset the tag refers
		/// to, or null. The delegate runs only after the id check, so an empty id never resolves an
		/// asset.
		/// </summary>
		public static TMP_SpriteAsset SetGlyphRichTextTagParams(
			StringBuilder stringBuilder,
			System.Func<TMP_SpriteAsset> getSpriteAsset,
			string glyphActionId,
			Color? spriteColor,
			bool embedSpriteName = true)
		{
			if (string.IsNullOrEmpty(glyphActionId))
			{
				BritetoGlyphTagUtils.AddUnknownGlyphAction(stringBuilder);
				return null;
			}

			var spriteAsset = getSpriteAsset();
			var spriteAssetName = spriteAsset == null ? string.Empty : spriteAsset.name;

			if (spriteAsset != null)
			{
				if (spriteAsset.GetSpriteIndexFromName(glyphActionId) == -1)
				{
					BritetoGlyphTagUtils.AddUnknownGlyphAction(
						stringBuilder,
						glyphActionId,
						spriteAssetName);
					return null;
				}
			}
			else if (!embedSpriteName)
			{
				// With no asset and no embedded name, the tag could not be resolved, so an unknown
				// marker is written instead.
				BritetoGlyphTagUtils.AddUnknownGlyphAction(stringBuilder, glyphActionId);
				return null;
			}

			// Reached when the asset contains the sprite, or when there is no asset but the name
			// is embedded. In the second case an empty asset name is passed and null is returned.
			BritetoGlyphTagUtils.SetGlyphRichTextTagParams(
				stringBuilder,
				BritetoGlyphTagUtils.AddRichTextSpriteTagByName(glyphActionId),
				embedSpriteName ? spriteAssetName : string.Empty,
				spriteColor);
			return spriteAsset;
		}
	}
}
