/*
 * Colors a horse-number badge: the horse's bracket number, or its horse number when none is set,
 * picks a bracket color for the background graphics, a color derived from it goes to the
 * foreground graphics, and the text shows the horse's display number.
 */
using System;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class HorseNumberPanel : BritetoBehaviour
    {
        [SerializeField]
        BritetoTextMeshProAddOn horseNumber;

        [SerializeField]
        Graphic[] colorElements;

        [SerializeField]
        Graphic[] forgroundColorElements;

        public void RefreshHorseNumberDisplay(RaceHorse horse)
        {
            // Stays -1 when no horse is given, yet the color lookup still runs and the graphics
            // are still recolored.
            int number = -1;

            if (horse != null)
            {
                number = horse.HorseNumber;
                
                // The bracket number overrides the horse number for the color only; the text still
                // uses the display number.
                if (horse.BracketNumber != null)
                {
                    number = horse.BracketNumber.Value;
                }

                if (horseNumber != null)
                {
                    horseNumber.SetText(horse.GetDisplayNumber(), false);
                }
            }

            Color bracketColor = StaticReferences.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.BracketColor, number);

            Color bracketOverlayColor = bracketColor.GetForgroundColorByBackgroundBrightness(0.6f);

            if (colorElements != null)
            {
                // Null arrays and null entries are skipped, so unassigned inspector slots do not
                // throw.
                Array.ForEach(colorElements, (e) => 
                {
                    if (e != null)
                    {
                        e.color = bracketColor;
                    }
                });
            }

            if (forgroundColorElements != null)
            {
                Array.ForEach(forgroundColorElements, (e) =>
                {
                    if (e != null)
                    {
                        e.color = bracketOverlayColor;
                    }
                });
            }
        }

    }
}
