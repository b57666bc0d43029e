using System;
using System.Collections.Generic;

namespace Briteto
{
    /// <summary>
    /// A pool of items handed out first in, first out. The callbacks run on each item as it is got and put back.
    /// Get returns the default value when the pool is empty.
    /// </summary>
    public class PoolQueue<T>
    {
        private readonly int capacity;
        private readonly Action<T> onGet;
        private readonly Action<T> onPut;
        private readonly bool fixedSize;

        public Queue<T> Items { get; private set; }

        public PoolQueue(int capacity, Action<T> onGet = null, Action<T> onPut = null, bool fixedSize = false)
        {
            this.capacity = capacity;
            this.onGet = onGet;
            this.onPut = onPut;
            this.fixedSize = fixedSize;
            Items = new Queue<T>(Math.Max(0, capacity));
        }

        public T Get()
        {
            if (Items.Count == 0)
            {
                return default(T);
            }

            T item = Items.Dequeue();
            if (onGet != null)
            {
                onGet(item);
            }
            return item;
        }

        /// <summary>
        /// Puts the item back in the pool; a fixed size pool that is full turns it away.
        /// </summary>
        public void Put(T item)
        {
            if (fixedSize && Items.Count >= capacity)
            {
                return;
            }

            if (onPut != null)
            {
                onPut(item);
            }
            Items.Enqueue(item);
        }
    }
}
