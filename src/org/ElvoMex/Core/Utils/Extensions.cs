/*
 * Small helpers: a colour or vector with one component replaced, an array's index of an item,
 * ForEach over any sequence, and a ulong as float.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace org.ElvoMex.Core.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// Color is a struct, so this changes and returns a copy; the caller's colour keeps its
        /// alpha unless the result is assigned.
        /// </summary>
        public static Color SetA(this Color color, float a)
        {
            color.a = a;
            return color;
        }

        public static Vector3 SetY(this Vector3 v, float y)
        {
            v.y = y;
            return v;
        }

        /// <summary>
        /// The first index of item, or -1 when the array lacks it.
        /// </summary>
        public static int IndexOf<T>(this T[] array, T item) => Array.IndexOf(array, item);

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// The value as a float, same scale (a coefficient in hundredths stays in hundredths).
        /// </summary>
        public static float To(this ulong value) => value;
    }
}
