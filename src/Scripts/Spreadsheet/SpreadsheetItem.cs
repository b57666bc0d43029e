/*
 * Serializable wrapper holding one ISpreadsheetData entry, built empty or with data, next to a
 * five-level Priority enum ordered from HIGHEST to LOWEST.
 */
using System;
using UnityEngine;

namespace Briteto.Spreadsheet
{
    [Serializable]
    public class SpreadsheetItem
    {
        public enum Priority
        {
            HIGHEST,
            HIGH,
            STANDARD,
            LOW,
            LOWEST
        }

        public ISpreadsheetData Data;

        public SpreadsheetItem()
        {
        }

        public SpreadsheetItem(ISpreadsheetData data)
        {
            Data = data;
        }
    }
}
