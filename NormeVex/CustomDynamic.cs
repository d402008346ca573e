/*
 * Wraps a case-insensitive string-keyed dictionary so it can be used both as a C# dynamic object
 * and as an IDictionary. The copy constructors, Clone and Add(CustomDynamic) all go through
 * CopyDictionary and CopyList, which rebuild nested dictionaries, CustomDynamic values and lists
 * so the copy shares none of those containers with its source. Dynamic member access and the
 * dictionary members read and write the same BackingStore. Flatten walks the nested structure into
 * a single-level dictionary keyed by dotted paths with bracketed list indexes, and every leaf
 * value must be a string.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Dynamic;

namespace NormeVex
{
    public class CustomDynamic : DynamicObject, IDictionary<string, object>
    {
        /// <summary>
        /// The internal dictionary. Duh.
        /// </summary>
        public Dictionary<string, object> BackingStore { get; private set; }

        public CustomDynamic()
        {
            // Keys compare with OrdinalIgnoreCase, so "Name" and "name" reach the same entry
            // through the indexer and through dynamic members such as obj.name.
            BackingStore = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }
        public CustomDynamic(Dictionary<string, object> dic)
        {
            BackingStore = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // Copying into the case-insensitive store means a source whose keys differ only in
            // case, such as "id" and "ID", makes Add throw ArgumentException.
            CopyDictionary(dic, BackingStore);
        }
        public CustomDynamic(CustomDynamic other)
        {
            BackingStore = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            CopyDictionary(other.BackingStore, BackingStore);
        }

        public CustomDynamic Clone()
        {
            // The copy is deep only for nested Dictionary<string, object>, CustomDynamic and
            // List<object> values; any other value, such as an array, is shared by reference.
            return new CustomDynamic(this);
        }
        private void CopyDictionary(Dictionary<string, object> src, Dictionary<string, object> dst)
        {
            foreach (var kv in src)
            {
                // Matching uses the exact runtime type, so a subclass of these types or another
                // IDictionary implementation falls to the else branch and is copied by reference.
                if (kv.Value != null && kv.Value.GetType() == typeof(Dictionary<string, object>))
                {
                    // A nested plain dictionary comes back as a CustomDynamic, so after a copy
                    // nested objects are also case-insensitive and dynamic.
                    dst.Add(kv.Key, new CustomDynamic(kv.Value as Dictionary<string, object>));
                }
                else if (kv.Value != null && kv.Value.GetType() == typeof(CustomDynamic))
                {
                    dst.Add(kv.Key, new CustomDynamic(kv.Value as CustomDynamic));
                }
                else if (kv.Value != null && kv.Value.GetType() == typeof(List<object>))
                {
                    var listCopy = new List<object>();
                    CopyList(kv.Value as List<object>, listCopy);
                    dst.Add(kv.Key, listCopy);
                }
                else
                {
                    // Null values are kept under their key here, whereas CopyList drops null
                    // elements.
                    dst.Add(kv.Key, kv.Value);
                }
            }
        }
        private void CopyList(List<object> src, List<object> dst)
        {
            foreach (var val in src)
            {
                // Null elements are skipped, so a copied list can be shorter than its source and
                // later indexes shift down, e.g. [a, null, b] becomes [a, b].
                if (val != null)
                {
                    if (val.GetType() == typeof(Dictionary<string, object>))
                    {
                        dst.Add(new CustomDynamic(val as Dictionary<string, object>));
                    }
                    else if (val.GetType() == typeof(CustomDynamic))
                    {
                        dst.Add(new CustomDynamic(val as CustomDynamic));
                    }
                    else if (val.GetType() == typeof(List<object>))
                    {
                        var listCopy = new List<object>();
                        CopyList(val as List<object>, listCopy);
                        dst.Add(listCopy);
                    }
                    else
                    {
                        dst.Add(val);
                    }
                }
            }
        }
        public ICollection<string> Keys { get { return BackingStore.Keys; } }
        public ICollection<object> Values { get { return BackingStore.Values; } }
        public int Count { get { return BackingStore.Count; } }
        public bool IsReadOnly { get { return false; } }
        public object this[string key]
        {
            get
            {
                // Throws KeyNotFoundException for a missing key, whereas dynamic member reads
                // return null.
                return BackingStore[key];
            }

            set
            {
                BackingStore[key] = value;
            }
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return BackingStore.Keys;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Returning true even when the key is missing makes obj.Missing evaluate to null
            // instead of raising a binder error.
            BackingStore.TryGetValue(binder.Name, out result);

            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Assignment overwrites any existing entry, matching its key case-insensitively.
            BackingStore[binder.Name] = value;

            return true;
        }
        public bool ContainsKey(string key)
        {
            return BackingStore.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            BackingStore.Add(key, value);
        }

        public bool Remove(string key)
        {
            return BackingStore.Remove(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            return BackingStore.TryGetValue(key, out value);
        }

        public void Add(KeyValuePair<string, object> item)
        {
            BackingStore.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Merges a deep copy of other's entries into this one; a key already present, in any
        /// casing, makes Add throw and leaves the entries copied before it in place.
        /// </summary>
        public void Add(CustomDynamic other)
        {
            CopyDictionary(other.BackingStore, BackingStore);
        }

        public void Clear()
        {
            BackingStore.Clear();
        }

        public bool Contains(KeyValuePair<string, object> item)
        {
            return BackingStore.Contains(item);
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, object>>)BackingStore).CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<string, object> item)
        {
            return ((ICollection<KeyValuePair<string, object>>)BackingStore).Remove(item);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return BackingStore.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return BackingStore.GetEnumerator();
        }
        /// <summary>
        /// Produces leaf paths such as {"a": {"b": "x"}, "c": ["y", {"d": "z"}]} becoming
        /// "a.b"="x", "c[0]"="y", "c[1].d"="z". The output uses the default case-sensitive
        /// comparer, and an empty store gives an empty result.
        /// </summary>
        public Dictionary<string, object> Flatten()
        {
            var output = new Dictionary<string, object>();
            Flatten(BackingStore, output);
            return output;
        }
        private static void Flatten(IEnumerable<KeyValuePair<string, object>> input, Dictionary<string, object> output)
        {
            foreach (var pair in input)
            {
                var key = pair.Key;
                var val = pair.Value;

                // Only strings are accepted as leaves; null, numbers or any other type reach the
                // final branch and throw InvalidOperationException, which abandons the whole
                // flatten.
                if (val is string)
                {
                    output.Add(key, (string)val);
                }
                else if (val is IDictionary<string, object>)
                {
                    // CustomDynamic also implements IDictionary<string, object>, so it is matched
                    // here and enumerated through its BackingStore pairs.
                    Flatten(key, (IEnumerable<KeyValuePair<string, object>>)val, output);
                }
                else if (val is CustomDynamic)
                {
                    CustomDynamic dyn = (CustomDynamic)val;

                    Flatten(key, dyn.BackingStore, output);
                }
                else if (val is IList<object>)
                {
                    FlattenList(key, (IList<object>)val, output);
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        private static void FlattenList(string root, IList<object> input, IDictionary<string, object> output)
        {
            for (int i = 0; i < input.Count; i++)
            {
                // Each element is keyed by its index under the parent path, e.g. root "c" and i =
                // 1 gives "c[1]"; nested lists chain as "c[1][0]".
                var key = string.Format("{0}[{1}]", root, i);
                var val = input[i];

                if (val is string)
                {
                    var str = (string)val;

                    output.Add(key, str);
                }
                else if (val is IDictionary<string, object>)
                {
                    Flatten(key, (IEnumerable<KeyValuePair<string, object>>)val, output);
                }
                else if (val is CustomDynamic)
                {
                    var dic = ((CustomDynamic)val).BackingStore;

                    Flatten(key, dic, output);
                }
                else if (val is IList<object>)
                {
                    FlattenList(key, (IList<object>)val, output);
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Each child key is appended after a dot, so the path grows one segment per nesting level;
        /// an empty nested dictionary contributes no keys.
        /// </summary>
        private static void Flatten(string root, IEnumerable<KeyValuePair<string, object>> input, IDictionary<string, object> output)
        {
            foreach (var pair in input)
            {
                var key = pair.Key;
                var prefix = root + "." + key;
                var val = pair.Value;

                if (val is string)
                {
                    var str = (string)val;

                    // Add throws ArgumentException if two paths collide, e.g. a top-level key
                    // "a.b" next to a key "b" nested under "a".
                    output.Add(prefix, str);
                }
                else if (val is IDictionary<string, object>)
                {
                    var dic = (IDictionary<string, object>)val;

                    Flatten(prefix, dic, output);
                }
                else if (val is CustomDynamic)
                {
                    var dic = ((CustomDynamic)val).BackingStore;

                    Flatten(prefix, dic, output);
                }
                else if (val is IList<object>)
                {
                    FlattenList(prefix, (IList<object>)val, output);
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
