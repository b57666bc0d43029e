/*
 * A row showing one line of information text plus distance and weight unit arguments, hidden
 * whenever it is given a null value.
 */
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class InformationRow : BritetoBehaviour
    {
        [SerializeField] private GameObject informationGameObject = null;
        [SerializeField] private BritetoTextMeshProAddOn informationText = null;
        [SerializeField] private DistanceUnitTextArgument distanceUnitText = null;
        [SerializeField] private WeightUnitTextArgument weightUnitText = null;

        /// <summary>
        /// Non-null text reactivates the row if needed and applies the format arguments; null text
        /// hides it.
        /// </summary>
        public void SetInformation(string text, params string[] formatArgs)
        {
            if (text != null)
            {
                if (informationGameObject.activeSelf == false)
                {
                    informationGameObject.SetActive(true);
                }

                informationText.SetText(text, formatArgs);
            }
            else
            {
                HideInformation();
            }
        }

        /// <summary>
        /// A null distance hides the whole row. A non-null one only updates the unit and does not
        /// reactivate the row; only SetInformation does that.
        /// </summary>
        public void SetDistance(Distance distance)
        {
            if (distance != null)
            {
                distanceUnitText.SetUnit(distance);
            }
            else
            {
                HideInformation();
            }
        }

        /// <summary>
        /// Works like SetDistance, but for the weight unit.
        /// </summary>
        public void SetWight(Weight weight)
        {
            if (weight != null)
            {
                weightUnitText.SetUnit(weight);
            }
            else
            {
                HideInformation();
            }
        }

        public void HideInformation()
        {
            if (informationGameObject.activeSelf)
            {
                informationGameObject.SetActive(false);
            }
        }
    }
}
