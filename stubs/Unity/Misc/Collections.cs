// Stand-in for Unity.Collections: NativeArray<T> over a managed array.
using System;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] items;

        internal NativeArray(T[] items)
        {
            this.items = items;
        }

        public int Length
        {
            get { return items.Length; }
        }

        /// <summary>
        /// Read-only in this stub; Unity's NativeArray indexer can also set elements.
        /// </summary>
        public T this[int index]
        {
            get { return items[index]; }
        }

        public void Dispose()
        {
            items = Array.Empty<T>();
        }
    }
}
