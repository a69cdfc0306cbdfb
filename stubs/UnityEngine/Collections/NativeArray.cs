// Stand-in for Unity.Collections.NativeArray and Allocator (Unity is not on this machine): a plain managed array of the given length.
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp
    }

    public partial struct NativeArray<T> : IDisposable where T : struct
    {
        T[] items;

        public NativeArray(int length, Allocator allocator)
        {
            items = new T[length];
        }

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public void Dispose()
        {
            items = null;
        }
    }
}
