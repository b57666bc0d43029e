/*
 * Builds rich text from a last-starts string, one character per start, and wraps only the digits 1
 * to PlacedPositions in colour tags. The colours come from the finish-position scheme in
 * StaticReferences. A null or empty string shows emptyString instead.
 */
using System.Text;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Shows a horse's last starts (one character a start, oldest first, "0" for tenth or worse, "x" for a spell),
    /// the placed finishes in their finish position colours.
    /// </summary>
    public class StartsPlacementHistoryDisplay : BritetoBehaviour
    {
        private const int PlacedPositions = 3;

        [SerializeField] private BritetoTextMeshProAddOn placementsText = null;
        [SerializeField] private string emptyString = "-";

        public void SetPlacements(string lastStarts)
        {
            // Set before either SetText call, so it holds for both the empty path and the built
            // path.
            placementsText.ShouldLocalise = false;

            if (string.IsNullOrEmpty(lastStarts))
            {
                placementsText.SetText(emptyString, true);
                return;
            }

            StaticReferences references = Singleton<StaticReferences>.Instance;
            var builder = new StringBuilder();
            foreach (char start in lastStarts)
            {
                // A digit maps to its value, for example '2' to 2. '0', letters such as 'x' and
                // any other character fall outside 1 to 3, so they are appended uncoloured. For
                // example, "3x21" colours 3, 2 and 1 and leaves x plain.
                int position = start - '0';
                if (references != null && position >= 1 && position <= PlacedPositions)
                {
                    // White is passed as the fallback colour.
                    Color color = references.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.FinishPositions, position, Color.white);
                    builder.Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(color)).Append('>').Append(start).Append("</color>");
                }
                else
                {
                    builder.Append(start);
                }
            }

            placementsText.SetText(builder.ToString(), true);
        }
    }
}
