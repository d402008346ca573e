/*
 * Copies an ExpandoObject's members into a new instance, either sharing nested values or
 * recursively cloning nested ExpandoObjects.
 */
using System.Dynamic;
using System.Collections.Generic;
using System.Collections;

namespace NormeVex
{
    public static class DynamicHelpers
    {
        public static ExpandoObject ShallowCopy(ExpandoObject original)
        {
            var result = new ExpandoObject();

            // Entries are added as they are, so a nested ExpandoObject stays shared between the
            // original and the copy.
            foreach (var item in ((IDictionary<string, object>)original))
            {
                ((IDictionary<string, object>)result).Add(item);
            }

            return result;
        }

        public static ExpandoObject DeepCopy(ExpandoObject original)
        {
            var result = new ExpandoObject();

            foreach (var item in ((IDictionary<string, object>)original))
            {
                ((IDictionary<string, object>)result).Add(item.Key, item.Value is ExpandoObject ? DeepCopy((ExpandoObject)item.Value) : item.Value);
            }

            return result;
        }
    }
}
