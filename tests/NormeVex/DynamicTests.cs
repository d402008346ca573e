/*
 * Checks the NormeVex dynamic helpers: TimeFormatter's parsing and its minutes:seconds output,
 * CustomDynamic as a case-insensitive dictionary with deep copies and flattening, DynamicTree
 * building nested values from dotted and indexed paths, and DynamicHelpers' shallow and deep
 * copies of an ExpandoObject.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using NormeVex;
using Xunit;

namespace SuperTicker.Tests.NormeVex
{
    public class DynamicTests
    {
        [Fact]
        public void TimeFormatterReadsSecondsMinutesAndLongMinutesAndWritesMinutesColonSeconds()
        {
            // A bare number is seconds and may have a fraction, m:ss is minutes and seconds with
            // the minutes allowed past 59, and blank or unreadable text gives zero; for example
            // 75:30 is 1 h 15 min 30 s.
            var cases = new Dictionary<string, TimeSpan>
            {
                { "90", TimeSpan.FromSeconds(90) },
                { "1:30", TimeSpan.FromSeconds(90) },
                { "75:30", new TimeSpan(1, 15, 30) },
                { "5.25", TimeSpan.FromMilliseconds(5250) },
                { " ", TimeSpan.Zero },
                { "abc", TimeSpan.Zero },
                { "90:x", TimeSpan.FromMinutes(90) }, // a bad seconds part keeps the minutes
            };
            foreach (var c in cases)
                Assert.Equal(c.Value, TimeFormatter.Parse(c.Key));
            // The output is total minutes, then the seconds as two digits, with milliseconds
            // dropped: 1 h 5 min 7.8 s gives 65:07.
            Assert.Equal("65:07", TimeFormatter.ToString(new TimeSpan(0, 1, 5, 7, 800)));
            Assert.Equal("0:05", TimeFormatter.ToString(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void CustomDynamicIgnoresKeyCaseCopiesDeeplyAndFlattens()
        {
            // Member names are matched without regard to case, and a missing member reads as null
            // instead of throwing.
            dynamic record = new CustomDynamic();
            record.Name = "x";
            Assert.Equal("x", record.NAME);
            Assert.Null(record.Missing);
            Assert.True(((CustomDynamic)record).ContainsKey("name"));

            var source = new Dictionary<string, object>
            {
                { "a", new Dictionary<string, object> { { "b", "x" } } },
                { "c", new List<object> { "y", null, new Dictionary<string, object> { { "d", "z" } } } },
            };
            // The constructor turns nested dictionaries into CustomDynamic and copies lists
            // without their null items, so c keeps two of its three entries.
            var copy = new CustomDynamic(source);
            dynamic nested = copy["A"];
            Assert.IsType<CustomDynamic>(nested);
            Assert.Equal("x", nested.B);
            var list = (List<object>)copy["c"];
            Assert.Equal(2, list.Count); // nulls are not copied

            // Clone copies deeply: a change to the clone's nested value leaves the copy's as it
            // was, and an item added to the copy's list leaves the clone's list at two.
            var clone = copy.Clone();
            ((CustomDynamic)clone["a"])["b"] = "changed";
            list.Add("only in copy");
            Assert.Equal("x", nested.b);
            Assert.Equal(2, ((List<object>)clone["c"]).Count);

            // Flatten gives one entry per leaf, keyed by dotted names for members and [i] for list
            // slots counted after nulls were dropped, so the dictionary in c becomes c[1].
            var flat = copy.Flatten();
            Assert.Equal(new[] { "a.b=x", "c[0]=y", "c[1].d=z", "c[2]=only in copy" }, flat.Select(kv => kv.Key + "=" + kv.Value).OrderBy(x => x));

            // Add merges in another CustomDynamic's entries; a key that differs only in case from
            // one already present throws, as does such a pair in the constructor's source.
            var merged = new CustomDynamic { { "e", "1" } };
            merged.Add(copy);
            Assert.Equal(3, merged.Count);
            Assert.Throws<ArgumentException>(() => merged.Add(new CustomDynamic { { "E", "2" } }));
            // Flatten throws on a leaf that is not a string, such as the int here.
            Assert.Throws<InvalidOperationException>(() => new CustomDynamic { { "n", 1 } }.Flatten());
            Assert.Throws<ArgumentException>(() => new CustomDynamic(new Dictionary<string, object> { { "a", "1" }, { "A", "2" } }));
        }

        [Fact]
        public void DynamicTreeBuildsNodesAndArraysFromDottedPaths()
        {
            var tree = new DynamicTree();
            // Path names ignore case, so the lowercase scene joins the Scene node, and an index
            // past the array's end grows it with null slots.
            Assert.True(tree.AddValue("Scene.Title", "t"));
            Assert.True(tree.AddValue("scene.items[2]", "c"));
            Assert.True(tree.AddValue("scene.items[0]", "a"));
            Assert.True(tree.AddValue("rows[1].name", "n"));
            Assert.True(tree.AddValue("v", "x"));
            // So v ends up holding v = x and w = y.
            Assert.True(tree.AddValue("v.w", "y")); // a string turned into a node keeps itself under its own name
            Assert.True(tree.AddValue("k", "old"));
            // Indexing a name that holds a plain value turns it into an array with the old value
            // in slot 0, the new one in slot 2 and slot 1 null.
            Assert.True(tree.AddValue("k[2]", "new"));
            // AddNode makes empty nodes along the path, each one a CustomDynamic.
            Assert.True(tree.AddNode("empty.node"));

            var root = tree.Root;
            Assert.Equal("t", root.scene.title);
            Assert.Equal(new object[] { "a", null, "c" }, (object[])root.scene.items);
            var rows = (object[])root.rows;
            Assert.Null(rows[0]);
            Assert.Equal("n", ((dynamic)rows[1]).name);
            Assert.Equal("x", root.v.v);
            Assert.Equal("y", root.v.w);
            Assert.Equal(new object[] { "old", null, "new" }, (object[])root.k);
            Assert.IsType<CustomDynamic>(root.empty.node);

            Assert.True(tree.AddValue("k", "again")); // a name without brackets on an array means slot 0
            // A dotted child under an array name goes into the node at slot 0, which here was
            // still null and becomes a node with a title.
            Assert.True(tree.AddValue("rows.title", "r"));
            Assert.Equal(new object[] { "again", null, "new" }, (object[])root.k);
            Assert.Equal("r", ((dynamic)((object[])root.rows)[0]).title);
        }

        [Fact]
        public void DynamicHelpersShallowCopySharesNestedBagsAndDeepCopyDoesNot()
        {
            dynamic original = new ExpandoObject();
            original.Name = "n";
            original.Inner = new ExpandoObject();
            original.Inner.Value = 1;

            // ShallowCopy copies the top members, so the later change to Name is not seen, but it
            // shares Inner, so the new value 2 shows; DeepCopy copies Inner as well and keeps 1.
            dynamic shallow = DynamicHelpers.ShallowCopy(original);
            dynamic deep = DynamicHelpers.DeepCopy(original);
            original.Inner.Value = 2;
            original.Name = "changed";
            Assert.Equal("n", shallow.Name);
            Assert.Equal(2, shallow.Inner.Value);
            Assert.Equal("n", deep.Name);
            Assert.Equal(1, deep.Inner.Value);
        }
    }
}
