/*
 * Deep-copies an object graph by reflection. DeepCloneReflection starts a map from originals to
 * copies, keyed by identity, and passes it to Clone. Clone walks arrays and every instance field
 * of each class in the runtime type's hierarchy. Each copy is added to the map before its children
 * are cloned, so shared references stay shared in the copy and cycles end instead of recursing
 * forever.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Ixvivik.IxvivikCommon.GeneralHelper
{
    public static class CloneHelper
    {
        /// <summary>
        /// A deep copy made by reflection over the fields of the object's runtime type, so T may
        /// be an interface or a base class; null gives default(T).
        /// </summary>
        public static T DeepCloneReflection<T>(T Source)
        {
            // The map compares keys by reference, so two separate objects that are Equal still get
            // two separate copies.
            return (T)Clone(Source, new Dictionary<object, object>(ReferenceComparer.Instance));
        }

        private static object Clone(object source, Dictionary<object, object> copies)
        {
            if (source == null)
                return null;
            Type type = source.GetType();
            // Primitives, enums, strings, decimals and DateTimes are returned as they are, with no
            // copy made.
            if (type.IsPrimitive || type.IsEnum || source is string || source is decimal || source is DateTime)
                return source;
            if (copies.TryGetValue(source, out object done))
                return done;

            if (source is Array array)
            {
                Array arrayCopy = (Array)array.Clone();
                // The copy is registered before its elements are cloned, so an element that points
                // back to this array gets the copy.
                copies[source] = arrayCopy;
                // Array.Clone has already copied primitive elements, so the array does not need to
                // be walked.
                if (type.GetElementType().IsPrimitive)
                    return arrayCopy;
                // Each flat position i becomes one index per dimension, with the last dimension
                // varying fastest and each lower bound added. Example: in a 2x3 array with zero
                // bounds, i = 4 gives index[1] = 4 % 3 = 1, then rest = 1, then index[0] = 1 % 2 =
                // 1, which is element [1,1].
                int[] index = new int[array.Rank];
                for (int i = 0; i < array.Length; i++)
                {
                    int rest = i;
                    for (int d = array.Rank - 1; d >= 0; d--)
                    {
                        index[d] = array.GetLowerBound(d) + rest % array.GetLength(d);
                        rest /= array.GetLength(d);
                    }
                    arrayCopy.SetValue(Clone(array.GetValue(index), copies), index);
                }
                return arrayCopy;
            }

            // No constructor runs, and every field is then set from the source.
            object copy = FormatterServices.GetUninitializedObject(type);
            copies[source] = copy;
            // GetFields on a derived type does not return the private fields of its base classes.
            // Each level is therefore read on its own with DeclaredOnly, which also keeps any
            // field from being copied twice.
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(copy, Clone(field.GetValue(source), copies));
            }
            return copy;
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            /// <summary>
            /// This implements IEqualityComparer&lt;object&gt;.Equals. The new keyword hides the
            /// inherited static object.Equals that has the same signature.
            /// </summary>
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
