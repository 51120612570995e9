// Stand-in for the Neon engine's Neon.Core.Utils.ObjectPool<T>: one shared pool per type. Objects
// handed out again are Reset() first when they are IPoolable.
using System.Collections.Generic;
using Neon.Core.IO;

namespace Neon.Core.Utils
{
    public static class ObjectPool<T> where T : new()
    {
        private static readonly Stack<T> _items = new Stack<T>();

        public static T Get()
        {
            T item;
            lock (_items)
            {
                if (_items.Count == 0)
                    return new T();
                item = _items.Pop();
            }
            if (item is IPoolable p)
                p.Reset();
            return item;
        }

        public static void Return(T item)
        {
            if (item == null)
                return;
            lock (_items)
            {
                if (!_items.Contains(item))
                    _items.Push(item);
            }
        }

        public static int Count
        {
            get { lock (_items) return _items.Count; }
        }
    }
}
