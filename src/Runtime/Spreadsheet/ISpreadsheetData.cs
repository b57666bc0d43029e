/*
 * Contract for data shown in a spreadsheet: a selection flag plus a read-only flag saying whether
 * it may change, a sort priority, and hooks that receive a SpreadsheetComponent or its elements.
 */
namespace Briteto.Spreadsheet
{
	public interface ISpreadsheetData
	{
		bool Selected { get; set; }

		bool CanChangeSelected { get; }

		SpreadsheetItem.Priority SortPriority { get; }

		void OnRefreshComponentData(SpreadsheetComponent component);

		void OnComponentPreUpdate(SpreadsheetComponent component);

		void OnComponentPostUpdate(SpreadsheetComponent component, SpreadsheetComponentElement[] elements);

		void OnComponentElementUpdate(string itemFullName, SpreadsheetComponentElement element);
	}
}
