namespace VelraVel.Common.Runtime.ExtensionMethods
{
    public static class ArrayExtension
    {
        /// <summary>
        ///     Return the first index of the object in the given array or -1 if the object cannot be found.
        /// </summary>
        public static int IndexOf<T>(this T[] array, T @object)
        {
            for (var i = 0; i < array.Length; i++)
            {
                // The static Equals handles nulls, so null can be searched for. Value types are
                // boxed for each comparison.
                if (Equals(array[i], @object))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        ///     Return true if the object can be found in the given array.
        ///     The index parameter is -1 if the object cannot be found.
        /// </summary>
        public static bool IndexOf<T>(this T[] array, T @object, out int index)
        {
            index = IndexOf(array, @object);

            // Relies on the -1 result of the single-array overload.
            return index != -1;
        }

        /// <summary>
        ///     Return the first index of row and col of the object in the 2-D array.
        ///     If the object cannot be found, return an array containing -1 and -1.
        /// </summary>
        public static int[] IndexOf<T>(this T[][] array, T @object)
        {
            // Rows are searched in order and the first hit wins. Searching 2 in {{1,2},{3,2}}
            // gives {0,1}. A null row throws.
            for (var iArr = 0; iArr < array.Length; iArr++)
            {
                var innerIndex = IndexOf(array[iArr], @object);
                if (innerIndex != -1)
                {
                    return new[] {iArr, innerIndex};
                }
            }

            // Not found in any row, including an array with no rows.
            return new[] {-1, -1};
        }
    }
}
