/*
 * Declares a MonoBehaviour holding twenty-six static text fields and a nested Staff enum of NONE
 * plus twenty-five entries; nothing in the class links the fields to the enum entries.
 */
using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto.ContentLibrary
{

    public class TStaff : MonoBehaviour
    {
        /// <summary>
        /// These fields are static and not read-only, so any code can reassign them at runtime and
        /// the change is seen everywhere.
        /// </summary>
        public static string AH = "Nora Quill";
        /// <summary>
        /// This value is wrapped in a lime color rich-text tag, so it shows coloured where Unity
        /// rich text is enabled and as literal tags elsewhere.
        /// </summary>
        public static string AL = "<color=lime>Owen Birch</color>";
        public static string BR = "Lena Fairway";
        public static string CC = "Milo Grant";
        public static string CT = "Ivy Mercer";
        public static string DB = "Felix Hale";
        public static string JH = "Rosa Linden";
        public static string KB = "Hugo Marsh";
        public static string KM = "Clara Voss";
        public static string MT = "Elsa Brook";
        public static string RA = "Oscar Penn";
        public static string SW = "Ruth Alder";
        public static string TV = "Noel Vance";
        public static string TP = "Greta Holm";
        public static string AM = "Leon Frost";
        public static string HL = "Mira Stone";
        public static string JL = "Iris Dale";
        public static string PC = "Victor Lane";
        public static string RL = "Dora Finch";
        public static string SR = "Ezra Moss";
        public static string TH = "Hazel Reed";
        public static string WB = "Ralph Cole";
        public static string WH = "Edith Shaw";
        public static string SC = "Jonas Park";
        public static string CR = "Vera Nash";
        public static string AMANDA = "Lucy Webb";
        public enum Staff
        {
            /// <summary>
            /// NONE is value zero, the enum default, so an unset Staff reads as NONE; values follow
            /// declaration order, so inserting an entry renumbers every entry after it.
            /// </summary>
            NONE,
            AHAWKINS,
            ALEE,
            BROSCOE,
            CCHONG,
            CTAYLOR,
            DBAILEY,
            JHOLCOMBE,
            KBROWN,
            KMOXON,
            MTEIRNEY,
            RAU,
            SWHITE,
            TVO,
            TPATTULLOCK,
            AMCINTOSH,
            HLIM,
            JLAI,
            PCLARKE,
            RLOO,
            SROGERS,
            THHOLLIT,
            WBBYRDEN,
            WHHIGGINS,
            SCHARLTON,
            CREAL
        }
    }
}
