namespace Briteto.VELNETIX
{
    using UnityEngine;

    /// <summary>
    /// Sort mode drop down of a list; its sort order is passed to the list's sort callback (see PanelActiveBets).
    /// </summary>
    public class SortOrderDropDown : MonoBehaviour
    {
        public enum SortOrder
        {
            Asc,
            Desc
        }
    }
}
