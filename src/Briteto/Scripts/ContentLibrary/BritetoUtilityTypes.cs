/*
 * Pairs a string with a hash computed from it, and Unity serializes both. Setting the value
 * through the String property or the constructor recomputes the hash, so the two stay in step.
 */
using System;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    [Serializable]
    public class BritetoStringHash
    {
        [SerializeField] private string stringValue = default;
        [SerializeField] private int stringHash = default;

        public string String
        {
            get { return stringValue; }
            set
            {
                stringValue = value;
                stringHash = StringExtensions.ToHash(stringValue, true);
            }
        }

        /// <summary>
        /// Returns the stored hash without recomputing it, so it reflects the last value set
        /// through String or the value that was deserialized.
        /// </summary>
        public int Hash { get { return stringHash; } }

        public BritetoStringHash(string value)
        {
            String = value;
        }

        public override string ToString()
        {
            return stringValue + " : " + stringHash;
        }
    }

}
