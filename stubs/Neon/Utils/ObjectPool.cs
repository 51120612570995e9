// Stand-in for the Neon engine's Neon.Core.Utils.ObjectPool<T>: one shared pool per type. Objects
// given back are Reset() when they are IPoolable (an entity while it still has its engine).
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
            return item;
        }

        public static void Return(T item)
        {
            if (item == null)
                return;
            if (item is IPoolable p)
                p.Reset();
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
