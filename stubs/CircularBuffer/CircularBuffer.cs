// Stand-in for the CircularBuffer package: a fixed-size ring buffer where a push to a full buffer drops the oldest item.
using System;

namespace CircularBuffer
{
    public class CircularBuffer<T>
    {
        private readonly T[] mItems;
        private int mStart;

        public CircularBuffer(int capacity)
        {
            if (capacity < 1)
            {
                throw new ArgumentException("Capacity must be at least 1", nameof(capacity));
            }
            mItems = new T[capacity];
        }
        public int Size { get; private set; }

        public void PushBack(T item)
        {
            if (Size == mItems.Length)
            {
                mItems[mStart] = item;
                mStart = (mStart + 1) % mItems.Length;
            }
            else
            {
                mItems[(mStart + Size) % mItems.Length] = item;
                Size++;
            }
        }

        /// <summary>
        /// The items from oldest to newest.
        /// </summary>
        public T[] ToArray()
        {
            T[] result = new T[Size];
            for (int i = 0; i < Size; i++)
            {
                result[i] = mItems[(mStart + i) % mItems.Length];
            }
            return result;
        }
    }
}
