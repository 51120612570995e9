// Stand-in for the Neon engine's Neon.Core.Utils.ExposableList<T>: a list that also hands out its
// inner List and a read-only view of it.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Neon.Core.Utils
{
    public class ExposableList<T> : IEnumerable<T>
    {
        public List<T> _list;
        private ReadOnlyCollection<T> _readOnly;

        public ExposableList()
        {
            _list = new List<T>();
            _readOnly = _list.AsReadOnly();
        }

        public List<T> InternalList => _list;

        public ReadOnlyCollection<T> ReadOnlyList => _readOnly;

        public int Count => _list.Count;

        public T this[int index]
        {
            get => _list[index];
            set => _list[index] = value;
        }

        public void Add(T item) => _list.Add(item);
        public void AddRange(IEnumerable<T> items) => _list.AddRange(items);
        public bool Remove(T item) => _list.Remove(item);
        public bool Contains(T item) => _list.Contains(item);
        public void Clear() => _list.Clear();

        public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _list.GetEnumerator();
    }
}
