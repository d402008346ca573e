/*
 * Builds a tree of nested dynamic nodes from dotted paths such as "a.b[1].c", creating any missing
 * intermediate nodes and storing a value at the last segment. AddValue and AddNode lowercase and
 * split the path, then walk it from Root through AddDirectChild. AddDirectChild uses TryParseIndex
 * to split off an optional trailing [n] and AddChildExact to get or create each child. The final
 * segment goes through AddDirectValue to the static AddValue. Nodes are handled as
 * IDictionary<string, dynamic>, and an indexed name holds a dynamic[] whose slots are filled on
 * demand, with slot 0 standing for the unindexed name.
 */
namespace NormeVex
{
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class DynamicTree 
    {
        /// <summary>
        /// Group 1 is a run of word and space characters and group 5 the digits of the last
        /// bracket, so "item[2]" gives "item" and 2, and "a[1][3]" gives "a" and 3; the match is
        /// not anchored to the start.
        /// </summary>
        static Regex segmentPattern = new Regex(@"((\w|\s)+)((\[(\d+)\])*)?");

        public DynamicTree()
        {
            this.Root = new CustomDynamic();
        }

        public bool AddValue(string name, object value)
        {
            // Lowercasing makes "A.B" and "a.b" reach the same keys; every segment except the last
            // becomes a node, and the last one receives the value.
            var names = name.ToLower().Split('.');
            dynamic node = Root;
            for (int i = 0; i < names.Length - 1; i++)
                node = AddDirectChild(node, names[i]);
            // If a step meets a value that is not a dictionary, AddChildExact returns null, every
            // later step then returns null too, and the final store returns false.
            return AddDirectValue(node, names.Last(), value);
        }

        public bool AddNode(string name)
        {
            var names = name.ToLower().Split('.');
            dynamic node = Root;
            for (int i = 0; i < names.Length; i++)
                node = AddDirectChild(node, names[i]);
            // Returns true whatever the walk produced.
            return true;
        }

        public dynamic Root { get; private set; }

        static bool TryParseIndex(string input, out string name, out int index)
        {
            Match m = segmentPattern.Match(input);
            if (m.Success)
            {
                // With no brackets, group 5 is empty and the parse fails, so the whole input is
                // kept as the name and index -1 means "no index".
                if (m.Groups.Count > 5 && int.TryParse(m.Groups[5].Value, out index))
                    name = m.Groups[1].Value;
                else
                {
                    name = input;
                    index = -1;
                }
                return true;
            }
            // Only input containing no word or space character reaches this point.
            name = null;
            index = -1;
            return false;
        }

        static dynamic AddDirectChild(dynamic parent, string name)
        {
            string childName;
            int index;
            // A segment without brackets gets index -1 and so becomes a plain child, while a
            // failed parse asks for slot 0.
            if (TryParseIndex(name, out childName, out index))
                return AddChildExact(parent, childName, index);
            else
                return AddChildExact(parent, childName, 0);
        }

        static dynamic AddDirectValue(dynamic parent, string name, dynamic value)
        {
            string childName;
            int index;
            if (TryParseIndex(name, out childName, out index))
                return AddValue(parent, childName, index, value);
            else
                return AddValue(parent, childName, 0, value);
        }

        /// <summary>
        /// Gets or creates a plain child node under name, with no index handling.
        /// </summary>
        static dynamic AddChildExact(dynamic parent, string name)
        {
            var dict = parent as IDictionary<string, dynamic>;
            if (dict == null)
                return null;
            dynamic val;
            if (!dict.TryGetValue(name, out val))
            {
                val = new CustomDynamic();
                dict[name] = val;
            }
            return val;
        }

        /// <summary>
        /// Index -1 stores a plain entry; otherwise, for example, "x[2]" on an empty node stores a
        /// three-slot array with value in slot 2 and nulls before it.
        /// </summary>
        static bool AddValue(dynamic parent, string name, int index, dynamic value)
        {
            var dict = parent as IDictionary<string, dynamic>;
            if (dict == null)
                return false;
            dynamic current;
            if (!dict.TryGetValue(name, out current))
            {
                if (index < 0)
                    dict[name] = value;
                else
                {
                    dynamic[] array = new dynamic[index + 1];
                    array[index] = value;
                    dict[name] = array;
                }
                return true;
            }
            else
            {
                if (current.GetType().IsArray)
                {
                    dynamic[] array = current as dynamic[];
                    // A name without brackets (index -1) means slot 0, where a plain value is kept.
                    if (index < 0)
                        index = 0;
                    // Arrays cannot grow in place, so the old slots are copied into a longer array
                    // that replaces the stored one; "x[4]" on a two-slot array gives five slots,
                    // with slots 2 and 3 null.
                    if (array.Length <= index)
                    {
                        dynamic[] newArray = new dynamic[index + 1];
                        array.CopyTo(newArray, 0);
                        dict[name] = newArray;
                        array = newArray;
                    }
                    array[index] = value;
                }
                else
                {
                    if (index >= 0)
                    {
                        // The existing plain value moves to slot 0; with index 0 the new value
                        // then overwrites it in that same slot.
                        dynamic[] array = new dynamic[index + 1];
                        array[0] = current;
                        array[index] = value;
                        dict[name] = array;
                    }
                    else
                    {
                        // When the existing entry is a node, the value is stored inside it under
                        // the same name, so storing "a" over node "a" sets a.a.
                        if (parent[name] is IDictionary<string, dynamic>)
                            parent[name][name] = value;
                        else
                        {
                            parent[name] = value;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the node to descend into, creating a node, array or slot as needed, or null when
        /// parent is not a dictionary.
        /// </summary>
        static dynamic AddChildExact(dynamic parent, string name, int index)
        {
            var dict = parent as IDictionary<string, dynamic>;
            if (dict == null)
                return null;
            dynamic val;
            if (!dict.TryGetValue(name, out val))
            {
                if (index < 0)
                {
                    dict[name] = new CustomDynamic();
                    return dict[name];
                }
                else
                {
                    dynamic[] array = new dynamic[index + 1];
                    array[index] = new CustomDynamic();
                    dict[name] = array;
                    return array[index];
                }
            }
            if (val.GetType().IsArray)
            {
                dynamic[] array = val as dynamic[];
                // As in AddValue, a name without brackets means slot 0.
                if (index < 0)
                    index = 0;
                if (array.Length <= index)
                {
                    dynamic[] newArray = new dynamic[index + 1];
                    array.CopyTo(newArray, 0);
                    newArray[index] = new CustomDynamic();
                    dict[name] = newArray;
                    array = newArray;
                }
                // A slot left null by an earlier growth or promotion gets a fresh node.
                if (array[index] == null)
                    array[index] = new CustomDynamic();
                return array[index];
            }
            else
            {
                if (index >= 0)
                {
                    dynamic[] array = new dynamic[index + 1];
                    array[0] = val;
                    array[index] = new CustomDynamic();
                    dict[name] = array;
                    return array[index];
                }
                else
                {
                    // A stored string is replaced by a new node holding that string under the same
                    // name, so the walk can continue below it; any other value, including an
                    // existing node, is returned unchanged.
                    if (val is string)
                    {
                        CustomDynamic rebuilt = new CustomDynamic();
                        rebuilt.Add(name, val);
                        dict[name] = rebuilt;
                        return dict[name];
                    }
                    else
                        return val;
                }
            }
        }
    }
}
