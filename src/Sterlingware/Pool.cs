using System;
using System.Collections.Generic;

namespace Sterlingware.Silverlight
{
    // Items made once and reused
    public class Pool<T> where T : new()
    {
        private Stack<T> _items = new Stack<T>();

        public Pool(int size)
        {
            for (int i = 0; i < size; i++)
                _items.Push(new T());
        }

        // An item from the pool, or a new one when it is empty
        public T Fetch()
        {
            return _items.Count > 0 ? _items.Pop() : new T();
        }

        public void Insert(T item)
        {
            _items.Push(item);
        }

        public void Clear()
        {
            _items.Clear();
        }
    }
}
