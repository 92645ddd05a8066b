// Stand-in for Unity.Collections' NativeArray (engine stand-in): a managed array behind the native-array surface.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid,
        TempJob,
        Persistent
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory,
        ClearMemory
    }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        T[] m_Array;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            // The allocator and options are ignored, so memory is always zeroed, and
            // Allocator.Invalid is accepted where Unity throws.
            m_Array = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            m_Array = (T[])array.Clone();
        }

        public int Length => m_Array?.Length ?? 0;

        public T this[int index]
        {
            get { return m_Array[index]; }
            set { m_Array[index] = value; }
        }

        public T[] ToArray()
        {
            return (T[])m_Array.Clone();
        }

        public void Dispose()
        {
            m_Array = null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)m_Array).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
