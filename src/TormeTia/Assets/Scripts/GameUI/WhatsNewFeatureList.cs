/*
 * A ScriptableObject asset that holds, for each version, a list of feature entries, each with
 * localisation codes, an image and a platform mask. GetNewFeatures hands out the stored array
 * itself in its stored order. SortFeatures reorders it in place by ascending version through
 * VersionFeatures.CompareTo. The what's-new screen pages these entries, keeping only features
 * whose PlatformSupportedFeature is true.
 */
using System;
using UnityEngine;

namespace Briteto.VELNETIX
{
    [CreateAssetMenu(fileName = "WhatsNewFeatureList", menuName = "Briteto/TormeTia/Whats New Feature List", order = 1)]
    public class WhatsNewFeatureList : ScriptableObject
    {
        [SerializeField, Briteto.ContentLibrary.LabelOverrideFunction("ToString")] private VersionFeatures[] features;

        public void SortFeatures()
        {
            // Array.Sort orders by each element's CompareTo, so entries end up in ascending
            // version order.
            Array.Sort(features);
        }

        public VersionFeatures[] GetNewFeatures()
        {
            return features;
        }

        [System.Serializable]
        public class VersionFeatures : IComparable
        {
            [SerializeField] private Version applicableVersion;
            [SerializeField] private NewVersionFeatures[] newFeatures;

            public Version Version => applicableVersion;
            public NewVersionFeatures[] NewFeatures => newFeatures;

            public override string ToString()
            {
                // E.g. version 1.2.0 with 3 entries gives "1.2.0 - 3 New Features"; with neither
                // set, "No Version Set - 0 New Features".
                string versionString = "No Version Set";
                int count = 0;
                if(applicableVersion != null)
                {
                    versionString = applicableVersion.ToString();
                }
                if(newFeatures != null)
                {
                    count = newFeatures.Length;
                }

                return string.Format("{0} - {1} New Features", versionString, count);
            }

            public int CompareTo(object obj)
            {
                // A null argument sorts before this entry; any object that is not a
                // VersionFeatures throws.
                if (obj == null)
                    return 1;

                VersionFeatures otherVersionFeature = obj as VersionFeatures;
                if (otherVersionFeature != null)
                    return this.Version.CompareTo(otherVersionFeature.Version);
                else
                    throw new ArgumentException("Object is not a VersionFeatures");
            }
        }

        [System.Serializable]
        public class NewVersionFeatures
        {
            [SerializeField] private string headerLocalisedCode;
            [SerializeField] private string contentLocalisedCode;
            [SerializeField] private Sprite image;
            [SerializeField, EnumMask] private SupportedPlatform platformExlusiveFeature;

            public string TitleLocalisedCode => headerLocalisedCode;
            public string ContentLocalisedCode => contentLocalisedCode;
            public Sprite Image => image;

            public bool PlatformSupportedFeature()
            {
                // A mask of 0 means no platform restriction. Any other value defers to the mask's
                // check for the current platform.
                return platformExlusiveFeature == 0 || platformExlusiveFeature.IsCurrentPlatformSupported();
            }

            public override string ToString()
            {
                // Falls back to "new feature" when the header code is null or empty.
                if (!string.IsNullOrEmpty(headerLocalisedCode))
                {
                    return headerLocalisedCode;
                }

                return "new feature";
            }
        }
    }
}
