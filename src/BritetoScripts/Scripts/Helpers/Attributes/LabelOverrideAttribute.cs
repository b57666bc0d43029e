/*
 * Carries a replacement inspector label string for the member it decorates.
 */
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public class LabelOverrideAttribute : PropertyAttribute
    {
        public string label;

        public LabelOverrideAttribute(string label)
        {
            this.label = label;
        }

    }
}
