/*
 * Shows a runner's silk: the loaded silk sprite in one canvas group, or else a fallback horse head
 * in another group, tinted with coat colours and a bracket colour. SetSilk records the horse as
 * active. When that horse has no sprite yet but has an image URL, SetSilk asks DatabaseManager to
 * fetch it and passes SilksDownloaded as the callback, then draws the head fallback in the
 * meantime. SilksDownloaded calls SetSilk again only when the downloaded horse is still the active
 * one and now has a sprite, so a download that arrives after the silk was switched to another
 * horse is ignored. SetSilkFromSummary always shows the head fallback with Unknown coat colours.
 */
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;

using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class HorseSilk : BritetoBehaviour
	{
		#region Private Fields

		/// <summary>
		/// Only one of the two groups is shown at a time: the silk group when a sprite exists, the
		/// horse head group otherwise.
		/// </summary>
		[Header("Horse Silk")]
		[SerializeField] CanvasGroup silkCanvasGroup = null;		
		[SerializeField] Image silk = null;

        [Header("Horse Head")]
        [SerializeField] CanvasGroup horseHeadCanvasGroup = null;
        [SerializeField] Graphic body = null;
		[SerializeField] Graphic mane = null;
        [SerializeField] Graphic silkColor = null;

		/// <summary>
		/// Last horse passed to SetSilk; SilksDownloaded compares it by reference to decide whether
		/// a finished download still applies.
		/// </summary>
		RaceHorse activeHorse;

        #endregion Private Variables

        #region Methods

        public void SetSilk(RaceHorse horse)
        {
            // Assigned before the null check, so SetSilk(null) also clears it and any download
            // still pending is then ignored by SilksDownloaded.
            activeHorse = horse;
            if (horse != null)
            {
                bool spriteLoaded = horse.SilkSprite != null;
                // Visibility is switched only when both groups are assigned; if either one is
                // missing, neither group is changed.
                if (silkCanvasGroup != null && horseHeadCanvasGroup != null)
                {
                    silkCanvasGroup.SetCanvasVisible(spriteLoaded);
                    horseHeadCanvasGroup.SetCanvasVisible(!spriteLoaded);
                }

                if (spriteLoaded)
                {
                    if (silk != null)
                    {
                        silk.sprite = horse.SilkSprite;
                    }
                }
                else
                {
                    // A request is issued on every SetSilk call that finds no sprite, not only on
                    // the first one.
                    if (!string.IsNullOrEmpty(horse.SilkImageUrl))
                    {
                        Singleton<DatabaseManager>.Instance.RequestHorseSilk(horse, SilksDownloaded);
                    }

                    var references = Singleton<StaticReferences>.Instance;
                    if (references != null)
                    {
                        var colors = references.GetHorseHeadColors(horse.HorseColour);
                        if (body != null)
                        {
                            body.color = colors.Body;
                        }
                        if (mane != null)
                        {
                            mane.color = colors.Mane;
                        }

                        // The bracket number takes priority over the horse number: HorseNumber 7
                        // with BracketNumber 3 gives index 3, and with BracketNumber null it gives
                        // 7.
                        int bracketIndex = -1;
                        if (horse != null)
                        {
                            bracketIndex = horse.HorseNumber;
                            if (horse.BracketNumber != null)
                            {
                                bracketIndex = (int)horse.BracketNumber;
                            }
                        }

                        // The index selects a colour from the bracket ordinal scheme, and that
                        // colour tints the silkColor graphic.
                        Color primaryColor = Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.BracketColor, bracketIndex);
                        Color usedSilkColorText = UtilityColor.GetForgroundColorByBackgroundBrightness(primaryColor);

                        if (silkColor != null)
                        {
                            silkColor.color = primaryColor;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Summary data has no sprite or coat colour, so the head fallback is forced on and the
        /// summary's Number is used directly as the bracket index.
        /// </summary>
        public void SetSilkFromSummary(HorseSummary horse)
        {
            if (horse != null)
            {
                bool spriteLoaded = false;
                if (silkCanvasGroup != null && horseHeadCanvasGroup != null)
                {
                    silkCanvasGroup.SetCanvasVisible(spriteLoaded);
                    horseHeadCanvasGroup.SetCanvasVisible(!spriteLoaded);
                }

                var references = Singleton<StaticReferences>.Instance;
                if (references != null)
                {
                    var colors = references.GetHorseHeadColors(HorseColor.Unknown);
                    if (body != null)
                    {
                        body.color = colors.Body;
                    }
                    if (mane != null)
                    {
                        mane.color = colors.Mane;
                    }

                    int bracketIndex = -1;
                    if (horse != null)
                    {
                        bracketIndex = horse.Number;
                    }

                    Color primaryColor = Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.BracketColor, bracketIndex);
                    Color usedSilkColorText = UtilityColor.GetForgroundColorByBackgroundBrightness(primaryColor);

                    if (silkColor != null)
                    {
                        silkColor.color = primaryColor;
                    }
                }
            }
        }

        /// <summary>
        /// Download callback: re-entering SetSilk with the sprite now present switches the display
        /// from the head fallback to the silk group.
        /// </summary>
        void SilksDownloaded(RaceHorse horse)
		{
			if (horse == activeHorse)
			{
				if (activeHorse.SilkSprite != null)
				{
					this.SetSilk(activeHorse);
				}
			}
		}
		#endregion Methods
	}
}
