/*
 * Flattens a dictionary whose keys and values share one type into an array with two columns and
 * one row per entry: key in column 0 and value in column 1, in the dictionary's enumeration order.
 */
using System;
using System.Collections.Generic;

namespace de.welvavia.config_framework.Extension
{
    public static class DictionaryExtensions
    {
        public static T[,] ConvertDictionaryToArray2D<T>(this IDictionary<T, T> dictionary)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            T[,] array = null;

            // An empty dictionary returns null, not a zero-row array, while a null dictionary
            // throws.
            if (dictionary.Count > 0)
            {
                array = new T[dictionary.Count, 2];

                int index = 0;
                foreach (var item in dictionary)
                {
                    array[index, 0] = item.Key;
                    array[index, 1] = item.Value;
                    ++index;
                }
            }

            return array;
        }
    }
}
