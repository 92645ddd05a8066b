/*
 * Small array helpers: joining strings by newline, picking a random element, and shuffling an
 * array in place.
 */
using System;

namespace Mibeza.Utility
{
    public static class ArrayUtil
    {
        public static string ArrayToString(string[] stringArray)
        {
            var retValue = "";
            // Example: {"a", "b"} builds "a\nb\n", then the trailing newline is cut to give
            // "a\nb". An empty array gives "".
            foreach (var s in stringArray)
            {
                retValue += s + "\n";
            }
            // Remove final '\n'
            if (retValue.Length > 0)
                retValue = retValue.Substring(0, retValue.Length - 1);
            return retValue;
        }

        /**
         * Returns a random element from that array
         */
        public static T GetRandomElement<T>(T[] array)
        {
            var rnd = new Random();
            // An empty array throws, since Next(0) returns 0 and index 0 is out of range.
            var index = rnd.Next(array.Length);
            return array[index];
        }
    }

    public static class ArrayExtensions
    {
        static Random random = new Random();

        public static T[] Randomized<T>(this T[] array)
        {
            var length = array.Length;

            for (int i = 0; i < length; ++i)
            {
                // Fisher–Yates shuffle: position i swaps with a random index from i to the end.
                // The input array itself is reordered and returned.
                var r = i + random.Next(length - i);

                T tmp = array[r];
                array[r] = array[i];
                array[i] = tmp;
            }

            return array;
        }
    }
}
