/*
 * Runs a one-open-at-a-time accordion inside a scroll rect, where opening an item slides the other
 * headers off to the left and moves the chosen header to the top of the view. Closing reverses
 * this: the header returns to its saved position and sibling slot, the others slide back in, and
 * the content scrolls back to where the header was. Each animation step uses coroutines and
 * TransitionManager transitions, and a local counter tells it when all parallel slides have
 * finished. Item toggles call ToggleItem, which leads to OpenCollapse or CloseUncollapse. After a
 * change, the outer accordion's UpdateSize re-lays out nested EasyLayouts.
 */
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using Briteto.ContentLibrary;
using System.Linq;
using System.Collections.Generic;
using System;

namespace Briteto.VELNETIX
{
	[RequireComponent(typeof(EasyLayoutHelper))]
	public class UIAccordionRacing : AccordionTemplate<UIAccordionRacingItem>
	{
		/// <summary>
		/// Accordion that receives UpdateSize calls after items close or finish opening; Awake
		/// falls back to this instance, so only nested accordions need it set.
		/// </summary>
		[SerializeField]
		private UIAccordionRacing parentAccordian;
		[SerializeField]
		private ScrollRect parentScrollRect;

		private EasyLayoutHelper easyLayoutHelper;

		private EasyLayout.EasyLayout EasyLayout { get; set; }
		public float LayoutMarginY { get { return EasyLayout.MarginTop; } }
		public float LayoutSpacingY { get { return EasyLayout.Spacing.y; } }
		/// <summary>
		/// True from UpdateSize until Resize finishes its last frame.
		/// </summary>
		public bool IsResizing { get { return null != resizeCoroutine; } }
		public UIAccordionRacingItem OpenAccordionItem { get; private set; }

		private Coroutine resizeCoroutine;
		private Coroutine scrollCoroutine;

		[SerializeField]
		private float collapseItemDuration = 0.2f;

		public UIAccordionRacingEvent OnItemOpening = new UIAccordionRacingEvent();
		public UIAccordionRacingEvent OnItemClosing = new UIAccordionRacingEvent();
		public UnityEvent OnCollapsed = new UnityEvent();

		/// <summary>
		/// Set only during ReplaceItems so AddCallback skips the open and close animations for
		/// incoming items.
		/// </summary>
		private bool replacingItems = false;

		/// <summary>
		/// Viewport height and movement type cached in Awake; scrolling switches the rect to
		/// Unrestricted and later restores this saved type.
		/// </summary>
		private float scrollRectHeight;
		private ScrollRect.MovementType scrollMovementType;

		private void Awake()
		{
			OnlyOneOpen = true;
			easyLayoutHelper = GetComponent<EasyLayoutHelper>();
			EasyLayout = GetComponent<EasyLayout.EasyLayout>();

			if (null == parentAccordian)
			{
				parentAccordian = this;
			}

			scrollRectHeight = (parentScrollRect.transform as RectTransform).GetHeight();
			scrollMovementType = parentScrollRect.movementType;
		}

		protected override void Start()
		{
			base.Start();

			easyLayoutHelper.ResizeContent();
		}

		public void ReplaceItems(List<UIAccordionRacingItem> newItems)
		{
			replacingItems = true;
			Items = newItems;
			replacingItems = false;
		}

		/// <summary>
		/// Wires one item's toggle click to ToggleItem and records its content size. It reuses an
		/// existing AccordionItemComponent or LayoutElement rather than adding a duplicate.
		/// </summary>
		protected override void AddCallback(UIAccordionRacingItem item)
		{
			if (replacingItems)
			{
				item.ContentObject.SetActive(item.Open);
			}
			else if (item.Open)
			{
				Open(item, false);
			}
			else
			{
				Close(item, false);
			}

			UnityAction callback = () => ToggleItem(item);
			(item.ToggleObject.GetComponent<AccordionItemComponent>() ?? item.ToggleObject.AddComponent<AccordionItemComponent>()).OnClick.AddListener(callback);
			item.ContentObjectRect = item.ContentObject.transform as RectTransform;
			item.ContentLayoutElement = item.ContentObject.GetComponent<LayoutElement>() ?? item.ContentObject.AddComponent<LayoutElement>();
			item.ContentObjectHeight = item.ContentObjectRect.rect.height;
			item.ContentObjectWidth = item.ContentObjectRect.rect.width;

			// A zero rect size falls back to the layout element's preferred size.
			if (0.0f == item.ContentObjectHeight)
			{
				item.ContentObjectHeight = item.ContentLayoutElement.preferredHeight;
			}

			if (0.0f == item.ContentObjectWidth)
			{
				item.ContentObjectWidth = item.ContentLayoutElement.preferredWidth;
			}

			callbacks.Add(callback);
		}

		/// <summary>
		/// Only the close path updates the size at once; opening updates it at the end of
		/// OpenCollapse, after its slides finish.
		/// </summary>
		public override void ToggleItem(UIAccordionRacingItem item)
		{
			if (item.Open)
			{
				Close(item);
				parentAccordian.UpdateSize();
			}
			else
			{
				Open(item);
			}
		}

		public override void Open(UIAccordionRacingItem item)
		{
			if (item.Open)
			{
				return;
			}

			if (null != OpenAccordionItem)
			{
				if (false == item.Open)
				{
					return;
				}

				OpenAccordionItem = null;
				OnItemClosing.Invoke(item);
				Close(item, false);
			}

			OpenAccordionItem = item;
			OnItemOpening.Invoke(item);
			StartCoroutine(OpenCollapse(item));
		}

		public override void Close(UIAccordionRacingItem item)
		{
			if (false == item.Open)
			{
				return;
			}

			OpenAccordionItem = null;
			OnItemClosing.Invoke(item);
			Close(item, false);

			// Unity cannot start a coroutine on an inactive object, so the close runs without the
			// slide-back animation then.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(CloseUncollapse(item));
			}
		}

		protected override IEnumerator OpenCorutine(UIAccordionRacingItem item)
		{
			GameObject contentObject = item.ContentObject;
			// Moving to last first makes the toggle's index be read without the content counted
			// before it. Example: content at 0, toggle at 1; after SetAsLastSibling the toggle is
			// at 0, so the content lands at 1, directly below it.
			contentObject.transform.SetAsLastSibling();
			contentObject.transform.SetSiblingIndex(item.ToggleObject.transform.GetSiblingIndex() + 1);
			contentObject.SetActive(true);
			item.Open = true;
			OnToggleItem.Invoke(item);
			yield break;
		}

		private IEnumerator OpenCollapse(UIAccordionRacingItem itemOpen)
		{
			float duration = AnimationDuration;
			// Counts pending hide slides; the decrement clamps at zero, so extra callbacks cannot
			// drive it negative.
			var coroutineRef = 0;
			Action decrementRef = () =>
			{
				if (0 < coroutineRef) --coroutineRef;
			};

			if (null != itemOpen.CurrentCorutine)
			{
				StopCoroutine(itemOpen.CurrentCorutine);
				itemOpen.CurrentCorutine = null;
			}

			if (null != scrollCoroutine)
			{
				StopCoroutine(scrollCoroutine);
				scrollCoroutine = null;
			}

			RectTransform contentTransform = parentScrollRect.content;
			Vector2 scrollPosition = contentTransform.anchoredPosition;

			for (int i = 0, count = Items.Count; i < count; ++i)
			{
				UIAccordionRacingItem item = Items[i] as UIAccordionRacingItem;
				if (itemOpen != item)
				{
					// Incremented before HideItem because HideItem can call decrementRef
					// synchronously for off-screen items; a later increment would leave the count
					// stuck above zero.
					++coroutineRef;
					HideItem(item, collapseItemDuration, scrollPosition, decrementRef);
				}
			}

			do
			{
				yield return null;
			}
			while (0 < coroutineRef);

			RectTransform itemTransform = itemOpen.ToggleObject.transform as RectTransform;
			// Saved so CloseUncollapse can restore the header's slot and position.
			itemOpen.ToggleObjectSiblingIndex = itemTransform.GetSiblingIndex();
			itemOpen.ToggleObjectPreCollapsePosition = itemTransform.anchoredPosition;

			var parentPosition = contentTransform.GetRelativeAnchoredPosition(itemTransform.parent as RectTransform);
			var targetPosition = scrollPosition;
			// Example: scroll y 300, parent y 100 gives target y -200; with scroll y 50, below
			// 100, the target is 0.
			targetPosition.y = (scrollPosition.y < parentPosition.y ? 0.0f : parentPosition.y - scrollPosition.y);
			parentScrollRect.movementType = ScrollRect.MovementType.Unrestricted;

			// Last sibling draws the moving header above the others.
			itemTransform.SetAsLastSibling();

			itemOpen.CurrentCorutine = TransitionManager.StartTransition(this, value => 
			{
				itemTransform.anchoredPosition = (Vector2)value;
			},
			new object[] { itemTransform.anchoredPosition, targetPosition }, duration, TransitionManager.TransitionLinear, 1);

			yield return itemOpen.CurrentCorutine;

			// When the parent already sits at zero, both transforms snap there instead of running
			// the 0.1 s smoothing.
			if (Vector2.zero == parentPosition)
			{
				itemTransform.anchoredPosition = Vector2.zero;
				contentTransform.anchoredPosition = Vector2.zero;
			}
			else
			{
				const float resizeSmoothTime = 0.1f;

				itemOpen.CurrentCorutine = TransitionManager.StartTransition(this, value =>
				{
					itemTransform.anchoredPosition = (Vector2)value;
				},
				new object[] { itemTransform.anchoredPosition, Vector2.zero }, resizeSmoothTime, TransitionManager.TransitionSmooth);

				scrollCoroutine = TransitionManager.StartTransition(this, value =>
				{
					contentTransform.anchoredPosition = (Vector2)value;
				},
				new object[] { contentTransform.anchoredPosition, Vector2.zero }, resizeSmoothTime, TransitionManager.TransitionSmooth);

				yield return scrollCoroutine;
			}

			yield return Wait.EndOfFrame;

			parentScrollRect.movementType = scrollMovementType;
			parentAccordian.UpdateSize();
			// The overload with true runs only after the layout update has been requested, once
			// the slides are done.
			Open(itemOpen, true);
		}

		private IEnumerator CloseUncollapse(UIAccordionRacingItem itemClose)
		{
			float duration = AnimationDuration;
			var coroutineRef = 0;
			Action decrementRef = () =>
			{
				if (0 < coroutineRef) --coroutineRef;
			};

			if (null != itemClose.CurrentCorutine)
			{
				StopCoroutine(itemClose.CurrentCorutine);
				itemClose.CurrentCorutine = null;
			}

			RectTransform itemTransform = itemClose.ToggleObject.transform as RectTransform;
			itemClose.CurrentCorutine = TransitionManager.StartTransition(this, value =>
			{
				itemTransform.anchoredPosition = (Vector2)value;
			},
			new object[] { itemTransform.anchoredPosition, itemClose.ToggleObjectPreCollapsePosition }, duration, TransitionManager.TransitionSmooth, 1, 0.0f, decrementRef);

			// Each item adds one to the counter: the closed header's own slide and every other
			// item's ShowItem pass decrementRef as their completion action.
			int count = Items.Count;
			for (int i = 0; i < count; ++i)
			{
				UIAccordionRacingItem item = Items[i] as UIAccordionRacingItem;
				if (itemClose != item)
				{
					ShowItem(item, duration, decrementRef); ;
				}
				++coroutineRef;
			}

			itemTransform.SetSiblingIndex(itemClose.ToggleObjectSiblingIndex);
			parentAccordian.UpdateSize();
			yield return null;

			RectTransform contentTransform = parentScrollRect.content;
			Vector2 currentScrollPosition = contentTransform.anchoredPosition;
			// Adds this accordion's anchored offset to the header's saved position, giving the
			// scroll target in content space.
			Vector2 scrollPosition = itemClose.ToggleObjectPreCollapsePosition + (transform as RectTransform).anchoredPosition;

			if (null != scrollCoroutine)
			{
				StopCoroutine(scrollCoroutine);
				scrollCoroutine = null;
			}

			// One more count for the scroll transition, whose completion action restores the
			// movement type and decrements.
			++coroutineRef;
			parentScrollRect.movementType = ScrollRect.MovementType.Unrestricted;
			scrollCoroutine = TransitionManager.StartTransition(this, value =>
			{
				scrollPosition = (Vector2)value;
				// The value is negated and clamped to the scrollable range. Example: content 1000,
				// viewport 400 gives a limit of 600, so a value of y -700 scrolls to 600.
				scrollPosition.y = Mathf.Min(-scrollPosition.y, Mathf.Max(0.0f, contentTransform.GetHeight() - scrollRectHeight));
				contentTransform.anchoredPosition = scrollPosition;
			},
			new object[] { currentScrollPosition, scrollPosition }, AnimationDuration, TransitionManager.TransitionSquareRoot, 1, 0.0f, () =>
			{
				scrollCoroutine = null;
				parentScrollRect.movementType = scrollMovementType;
				decrementRef();
			});

			do
			{
				yield return null;
			}
			while (0 < coroutineRef);
		}

		/// <summary>
		/// Slides a header left by its own width, deactivates it and then runs callback.
		/// </summary>
		private void HideItem(UIAccordionRacingItem item, float duration, Vector2 scrollRectPosition, Action callback)
		{
			if (null != item.CurrentCorutine)
			{
				StopCoroutine(item.CurrentCorutine);
				item.CurrentCorutine = null;
			}

			RectTransform toggleTransform = item.ToggleObject.transform as RectTransform;
			item.ToggleObjectPreCollapsePosition = toggleTransform.anchoredPosition;

			// The header's bottom edge (-y plus height) lies above the scroll offset, so it is out
			// of view. Example: y -40, height 60 gives 100; with scroll 150 it is moved instantly
			// and callback runs at once.
			if (-toggleTransform.anchoredPosition.y + toggleTransform.rect.height < scrollRectPosition.y)
			{
				toggleTransform.anchoredPosition += Vector2.left * toggleTransform.GetWidth();
				item.ToggleObject.SetActive(false);

				if (null != callback)
				{
					callback();
				}
			}
			else
			{
				item.CurrentCorutine = TransitionManager.StartTransition(this, value =>
				{
					toggleTransform.anchoredPosition = (Vector2)value;
				},
				new object[] { toggleTransform.anchoredPosition, toggleTransform.anchoredPosition + Vector2.left * toggleTransform.GetWidth() }, duration, TransitionManager.TransitionSmooth, 1, 0.0f, () =>
				{
					item.ToggleObject.SetActive(false);

					if (null != callback)
					{
						callback();
					}
				});
			}
		}

		private void ShowItem(UIAccordionRacingItem item, float duration, Action callback)
		{
			// Activated first so the slide in from the left is visible; it always starts one width
			// left of the saved position.
			item.ToggleObject.SetActive(true);

			if (null != item.CurrentCorutine)
			{
				StopCoroutine(item.CurrentCorutine);
				item.CurrentCorutine = null;
			}

			RectTransform toggleTransform = item.ToggleObject.transform as RectTransform;
			item.CurrentCorutine = TransitionManager.StartTransition(this, value =>
			{
				toggleTransform.anchoredPosition = (Vector2)value;
			},
			new object[] { item.ToggleObjectPreCollapsePosition + Vector2.left * toggleTransform.GetWidth(), item.ToggleObjectPreCollapsePosition }, duration, TransitionManager.TransitionSmooth, 1, 0.0f, callback);
		}

		public void ScrollToOpenItem()
		{
			ScrollToItem(OpenAccordionItem);
		}

		/// <summary>
		/// Finds the item by reference equality of its toggle object and logs an error when none
		/// matches.
		/// </summary>
		public void ScrollToToggleObject(GameObject toggleObject)
		{
			UIAccordionRacingItem item = Items.Find(value => value.ToggleObject == toggleObject);

			if (null != item)
			{
				ScrollToItem(item);
			}
			else
			{
				Debug.LogError("Couldn't find accordion item with toggle object named '" + toggleObject.name + "'.", toggleObject);
			}
		}

		private void ScrollToItem(UIAccordionRacingItem item, UIAccordionRacingItem nextItem = null)
		{
			if (null != scrollCoroutine)
			{
				StopCoroutine(scrollCoroutine);
			}

			RectTransform contentTransform = parentScrollRect.content;
			Vector2 targetScrollPosition = contentTransform.GetRelativeAnchoredPosition(item.ToggleObject.transform as RectTransform);
			parentScrollRect.movementType = ScrollRect.MovementType.Unrestricted;

			scrollCoroutine = TransitionManager.StartTransition(this, value => 
			{
				Vector2 scrollPosition = (Vector2)value;
				// Unlike CloseUncollapse, y is not negated here; it is capped at content height
				// minus viewport height, and at no less than 0.
				scrollPosition.y = Mathf.Min(scrollPosition.y, Mathf.Max(0.0f, contentTransform.GetHeight() - scrollRectHeight));
				contentTransform.anchoredPosition = scrollPosition;
			},
			new object[] { contentTransform.anchoredPosition, targetScrollPosition }, AnimationDuration, TransitionManager.TransitionSquareRoot, 1, 0.1f, () =>
			{
				parentScrollRect.movementType = scrollMovementType;
				scrollCoroutine = null;
			});
		}

		[ContextMenu("Update Size")]
		public Coroutine UpdateSize()
		{
			if (null != resizeCoroutine)
			{
				StopCoroutine(resizeCoroutine);
			}

			resizeCoroutine = StartCoroutine(Resize());
			return resizeCoroutine;
		}

		private IEnumerator Resize(bool updateLayout = true)
		{
			// Waits until the open item's transition ends so the layout measures final positions.
			while (null != OpenAccordionItem && null != OpenAccordionItem.CurrentCorutine)
			{
				yield return null;
			}

			yield return Wait.EndOfFrame;

			// GetComponentsInChildren lists this object first, then descendants depth-first;
			// reversing it handles every descendant before its ancestors, so inner layouts are
			// sized before outer ones measure them.
			foreach (EasyLayoutHelper helper in GetComponentsInChildren<EasyLayoutHelper>().Reverse())
			{
				if (updateLayout)
				{
					helper.GetComponent<EasyLayout.EasyLayout>().UpdateLayout();
					yield return Wait.EndOfFrame;
				}

				helper.ResizeContent();
			}

			yield return Wait.EndOfFrame;

			resizeCoroutine = null;
		}
	}
}
