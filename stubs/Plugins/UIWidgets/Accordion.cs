// Stand-in for UIWidgets' accordion: items with a toggle object and a content object; opening shows the content, closing hides it (no animation).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIWidgets
{
	[Serializable]
	public class AccordionItem
	{
		public GameObject ToggleObject;
		public GameObject ContentObject;
		public bool Open;

		[NonSerialized] public Coroutine CurrentCorutine;
		[NonSerialized] public RectTransform ContentObjectRect;
		[NonSerialized] public LayoutElement ContentLayoutElement;
		[NonSerialized] public float ContentObjectHeight;
		[NonSerialized] public float ContentObjectWidth;
	}

	[Serializable]
	public class AccordionEvent : UnityEvent<AccordionItem> { }

	// Sits on an item's toggle object; a click on it toggles the item.
	public class AccordionItemComponent : MonoBehaviour, IPointerClickHandler
	{
		public UnityEvent OnClick = new UnityEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			OnClick.Invoke();
		}
	}

	public static class Animations
	{
		// Ends at once: the stand-in does not animate.
		public static IEnumerator Open(RectTransform rectTransform, float duration, bool isHorizontal)
		{
			yield break;
		}
	}

	public class AccordionTemplate<TItem> : MonoBehaviour where TItem : AccordionItem
	{
		[SerializeField]
		protected List<TItem> items = new List<TItem>();

		public bool OnlyOneOpen = true;
		public bool Animate = true;
		public float AnimationDuration = 0.5f;
		public AccordionDirection Direction = AccordionDirection.Vertical;
		public AccordionEvent OnToggleItem = new AccordionEvent();

		protected List<UnityAction> callbacks = new List<UnityAction>();

		public List<TItem> Items
		{
			get => items;
			set
			{
				RemoveCallbacks();
				items = value;
				AddCallbacks();
			}
		}

		protected virtual void Start()
		{
			RemoveCallbacks();
			AddCallbacks();
		}

		private void AddCallbacks()
		{
			foreach (TItem item in items) AddCallback(item);
		}

		private void RemoveCallbacks()
		{
			for (int i = 0; i < callbacks.Count && i < items.Count; i++)
			{
				AccordionItemComponent component = items[i].ToggleObject != null ? items[i].ToggleObject.GetComponent<AccordionItemComponent>() : null;
				if (component != null) component.OnClick.RemoveListener(callbacks[i]);
			}
			callbacks.Clear();
		}

		protected virtual void AddCallback(TItem item)
		{
			if (item.Open) Open(item, false);
			else Close(item, false);

			UnityAction callback = () => ToggleItem(item);
			AccordionItemComponent component = item.ToggleObject.GetComponent<AccordionItemComponent>();
			if (component == null) component = item.ToggleObject.AddComponent<AccordionItemComponent>();
			component.OnClick.AddListener(callback);

			item.ContentObjectRect = item.ContentObject.transform as RectTransform;
			item.ContentLayoutElement = item.ContentObject.GetComponent<LayoutElement>();
			if (item.ContentLayoutElement == null) item.ContentLayoutElement = item.ContentObject.AddComponent<LayoutElement>();
			item.ContentObjectHeight = item.ContentObjectRect.rect.height;
			item.ContentObjectWidth = item.ContentObjectRect.rect.width;

			callbacks.Add(callback);
		}

		public virtual void ToggleItem(TItem item)
		{
			if (item.Open) Close(item);
			else Open(item);
		}

		public virtual void Open(TItem item)
		{
			if (item.Open) return;
			if (OnlyOneOpen)
			{
				foreach (TItem other in items)
				{
					if (other != item && other.Open) Close(other, false);
				}
			}
			Open(item, Animate);
		}

		public virtual void Close(TItem item)
		{
			if (!item.Open) return;
			Close(item, Animate);
		}

		protected virtual void Open(TItem item, bool animate)
		{
			StopItemCoroutine(item);
			item.ContentObject.SetActive(true);
			item.Open = true;
			if (!animate)
			{
				OnToggleItem.Invoke(item);
				return;
			}
			// The item's coroutine is cleared when it ends (it may end within StartCoroutine).
			bool running = true;
			Coroutine coroutine = null;
			coroutine = StartCoroutine(RunThen(OpenCorutine(item), () =>
			{
				running = false;
				if (item.CurrentCorutine == coroutine) item.CurrentCorutine = null;
			}));
			if (running) item.CurrentCorutine = coroutine;
		}

		private static IEnumerator RunThen(IEnumerator routine, Action done)
		{
			yield return routine;
			done();
		}

		/// <summary>
		/// The animate flag is ignored: closing here is always immediate, where UIWidgets can
		/// animate the collapse.
		/// </summary>
		protected virtual void Close(TItem item, bool animate)
		{
			StopItemCoroutine(item);
			item.ContentObject.SetActive(false);
			item.Open = false;
			UpdateLayout();
			OnToggleItem.Invoke(item);
		}

		protected virtual IEnumerator OpenCorutine(TItem item)
		{
			yield return StartCoroutine(Animations.Open(item.ContentObjectRect, AnimationDuration, IsHorizontal()));
			UpdateLayout();
			OnToggleItem.Invoke(item);
		}

		protected bool IsHorizontal() => Direction == AccordionDirection.Horizontal;

		// Nothing is laid out by the stand-in.
		protected void UpdateLayout() { }

		private void StopItemCoroutine(TItem item)
		{
			if (item.CurrentCorutine == null) return;
			StopCoroutine(item.CurrentCorutine);
			item.CurrentCorutine = null;
		}
	}
}
