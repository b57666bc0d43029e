/*
 * Declares small contracts for UI widgets: change events built on the OnChange delegate,
 * drag-and-drop targets, item heights, objects to resize, template flags and data binding.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UIWidgets
{
	public interface ICollectionChanged
	{
		event OnChange OnCollectionChange;
	}

	public interface ICollectionItemChanged
	{
		event OnChange OnCollectionItemChange;
	}

	/// <summary>
	/// Generic over the dragged data, with Unity pointer event data passed to the acceptance check,
	/// the drop and the cancel.
	/// </summary>
	public interface IDropSupport<T>
	{
		bool CanReceiveDrop(T data, PointerEventData eventData);

		void Drop(T data, PointerEventData eventData);

		void DropCanceled(T data, PointerEventData eventData);
	}

	public interface IItemHeight
	{
		float Height { get; set; }
	}

	/// <summary>
	/// Unlike IItemHeight, exposes Height read-only.
	/// </summary>
	public interface IListViewItemHeight
	{
		float Height { get; }
	}

	public interface IObservable
	{
		event OnChange OnChange;
	}

	public interface IResizableItem
	{
		GameObject[] ObjectsToResize { get; }
	}

	public interface ITemplatable
	{
		bool IsTemplate { get; set; }

		string TemplateName { get; set; }
	}

	public interface IViewData<T>
	{
		void SetData(T item);
	}
}
