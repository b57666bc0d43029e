// Stand-in for UIWidgets' ObservableList<T>: a list that raises OnChange/OnCollectionChange when it changes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UIWidgets
{
	public class ObservableList<T> : IList<T>, IObservable, ICollectionChanged
	{
		private readonly List<T> items;
		private int updateDepth;
		private bool changedInUpdate;

		public event OnChange OnChange;
		public event OnChange OnCollectionChange;

		public ObservableList() { items = new List<T>(); }
		public ObservableList(IEnumerable<T> collection) { items = new List<T>(collection); }

		public int Count => items.Count;
		public bool IsReadOnly => false;

		public T this[int index]
		{
			get => items[index];
			set { items[index] = value; Changed(); }
		}

		public void Add(T item) { items.Add(item); Changed(); }
		public void Insert(int index, T item) { items.Insert(index, item); Changed(); }
		public void RemoveAt(int index) { items.RemoveAt(index); Changed(); }
		public void Clear() { items.Clear(); Changed(); }

		public bool Remove(T item)
		{
			if (!items.Remove(item)) return false;
			Changed();
			return true;
		}

		public bool Contains(T item) => items.Contains(item);
		public int IndexOf(T item) => items.IndexOf(item);
		public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

		public T Find(Predicate<T> match) => items.Find(match);
		public bool Exists(Predicate<T> match) => items.Exists(match);
		public ObservableList<T> FindAll(Predicate<T> match, bool observeItems = true) => new ObservableList<T>(items.FindAll(match));

		// Changes made between BeginUpdate and EndUpdate raise the events once, at the last EndUpdate.
		public void BeginUpdate() { updateDepth++; }

		public void EndUpdate()
		{
			if (updateDepth > 0 && --updateDepth == 0 && changedInUpdate) Changed();
		}

		private void Changed()
		{
			if (updateDepth > 0) { changedInUpdate = true; return; }
			changedInUpdate = false;
			OnCollectionChange?.Invoke();
			OnChange?.Invoke();
		}
	}
}
