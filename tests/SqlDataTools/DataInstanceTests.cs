/*
 * Tests DataInstance and GlobalDataInstance against the test database: execute, query forms
 * returning dynamic rows, values or sets, post steps that change each result, typed reader
 * helpers, transactions, schema checks, and a port with no server. Tests add project rows under a
 * GUID name and delete them by that name in finally. GlobalDataInstanceTests change static server
 * settings, so they run in a collection of their own and restore the test server afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeVex.SqlDataTools;
using Xunit;

namespace SuperTicker.Tests.SqlDataTools
{
    public class DataInstanceTests
    {

        /// <summary>
        /// Builds a one-pair parameter list, the form Execute and the pair-list overloads take.
        /// </summary>
        static Tuple<string, object>[] P(string name, object value) => new[] { Tuple.Create(name, value) };

        // Two project rows named name: (path "a", hubID 7) and (path "b", hubID NULL).
        static string AddProjects(DataInstance db)
        {
            var name = "sdt-" + Guid.NewGuid();
            // Each insert is expected to report one affected row.
            Assert.Equal(1, db.Execute("INSERT INTO project (name, path, hubID) VALUES (@n, 'a', 7)", P("@n", name)));
            Assert.Equal(1, db.Execute("INSERT INTO project (name, path) VALUES (@n, 'b')", P("@n", name)));
            return name;
        }

        [Fact]
        public void ExecuteThenQueryFormsAndReaderExtensionsReadTheRowsBack()
        {
            using (var db = TestDatabase.Db())
            {
                var name = AddProjects(db);
                try
                {
                    const string rows = "SELECT ID, path, hubID FROM project WHERE name=@n ORDER BY ID";
                    var first = db.QuerySingle(rows, P("@n", name));
                    Assert.Equal("a", first.path);
                    // Columns of a dynamic row are read by name; hubID comes back as the int 7.
                    Assert.Equal(7, first.hubID);
                    Assert.Null(db.QuerySingle(rows, P("@n", "missing " + name)));

                    // COUNT(*) comes back as a long.
                    Assert.Equal(2L, db.QueryValue("SELECT COUNT(*) FROM project WHERE name=@n", "@n", name));
                    // A SQL NULL comes back as null, and so does a query with no rows.
                    Assert.Null(db.QueryValue("SELECT hubID FROM project WHERE name=@n AND path='b'", "@n", name));
                    Assert.Null(db.QueryValue("SELECT ID FROM project WHERE name=@n", "@n", "missing " + name));

                    IList<dynamic> set = db.QuerySet(rows, "@n", name);
                    Assert.Equal(new object[] { "a", "b" }, set.Select(x => (object)x.path));
                    Assert.Null(set[1].hubID);
                    Assert.Empty(db.QuerySet(rows, "@n", "missing " + name));

                    var read = new List<string>();
                    // The callback receives the instance, the open reader, the offset and the
                    // context.
                    db.Query(rows, P("@n", name), 0, (d, reader, offset, context) =>
                    {
                        while (reader.Read())
                            read.Add(string.Format("{0} {1} {2} {3}", reader.Get<string>(1), reader.Get<int>(2),
                                reader.GetNullable<int>(2)?.ToString() ?? "null", context));
                    }, "ctx");
                    // For the NULL hubID, Get<int> gives 0 and GetNullable<int> gives null.
                    Assert.Equal(new[] { "a 7 7 ctx", "b 0 null ctx" }, read);
                }
                finally { db.Execute("DELETE FROM project WHERE name=@n", P("@n", name)); }
            }
        }

        [Fact]
        public void PostStepsGetOffsetIndexAndContextAndMayQueryThroughTheSameInstance()
        {
            using (var db = TestDatabase.Db())
            {
                var name = AddProjects(db);
                try
                {
                    const string ids = "SELECT ID FROM project WHERE name=@n ORDER BY ID";
                    // The post step receives the instance, the index, the record and the context,
                    // and it queries again through the same instance d.
                    DataInstance.PostStepDelegate<dynamic> pathOf = (d, index, record, context) =>
                        string.Format("{0}:{1}{2}", index, d.QueryValue("SELECT path FROM project WHERE ID=@id", "@id", record.ID), context);
                    DataInstance.PostStepDelegate<string> typedPathOf = (d, index, record, context) => pathOf(d, index, record, context);

                    // The single row starts at the offset given, so its index is 5.
                    Assert.Equal("5:a!", db.QuerySingle(ids, P("@n", name), 5, pathOf, "!"));
                    Assert.Equal("5:a!", db.QuerySingle<string>(ids, "@n", name, 5, typedPathOf, "!"));
                    // QueryValue passes the bare ID, so it is wrapped in an object with an ID
                    // member to reuse pathOf.
                    Assert.Equal("2:a.", db.QueryValue(ids, "@n", name, 2, (d, index, id, context) => pathOf(d, index, new { ID = id }, context), "."));
                    // The indices run from the offset: 3 for row a and 4 for row b.
                    Assert.Equal(new object[] { "3:a?", "4:b?" }, db.QuerySet(ids, "@n", name, 3, pathOf, "?").ToArray());
                    Assert.Equal(new[] { "0:a", "1:b" }, db.QuerySet<string>(ids, P("@n", name), 0, typedPathOf));
                    // The form the publish control lists projects with: no parameters, no post step.
                    Assert.Contains(db.QuerySet("SELECT name FROM project"), x => x.name == name);
                }
                finally { db.Execute("DELETE FROM project WHERE name=@n", P("@n", name)); }
            }
        }

        [Fact]
        public void RollbackDropsAndCommitKeepsTheTransactionsRows()
        {
            var name = "sdt-" + Guid.NewGuid();
            const string count = "SELECT COUNT(*) FROM project WHERE name=@n";
            const string insert = "INSERT INTO project (name) VALUES (@n)";
            using (var db = TestDatabase.Db())
            using (var other = TestDatabase.Db())
            {
                try
                {
                    db.StartTransaction();
                    db.Execute(insert, P("@n", name));
                    // A second connection does not see the row until it is committed.
                    Assert.Equal(0L, other.QueryValue(count, "@n", name));
                    db.Rollback();
                    Assert.Equal(0L, db.QueryValue(count, "@n", name));

                    db.StartTransaction();
                    db.Execute(insert, P("@n", name));
                    db.Commit();
                    // After the commit the row is visible to the other connection.
                    Assert.Equal(1L, other.QueryValue(count, "@n", name));
                }
                finally { db.Execute("DELETE FROM project WHERE name=@n", P("@n", name)); }
            }
        }

        [Fact]
        public void TableAndFieldExistReportTheSchema()
        {
            using (var db = TestDatabase.Db())
            {
                Assert.True(db.TableExists("project"));
                Assert.False(db.TableExists("no_such_table"));
                Assert.True(db.FieldExists("project", "hubID"));
                Assert.False(db.FieldExists("project", "no_such_field"));
                Assert.False(db.FieldExists("no_such_table", "hubID"));
            }
        }

        [Fact]
        public void AnUnreachableServerGivesZeroAndNull()
        {
            // The timeout is given in milliseconds, so 30000 becomes Connect Timeout=30 in
            // seconds.
            Assert.Contains("Connect Timeout=30;", DataInstance.CreateConnectionString("h", 1, "u", "p", "d", 30000));
            // No server listens on a free port. The test expects each call to return 0 or null
            // instead of throwing.
            using (var db = new DataInstance("127.0.0.1", NormeVex.TcpTests.FreePort(), TestDatabase.User, TestDatabase.Password, TestDatabase.Database, 5))
            {
                Assert.Equal(0, db.Execute("DELETE FROM project WHERE ID=0"));
                Assert.Null(db.QuerySingle("SELECT 1"));
                Assert.Null(db.QueryValue("SELECT 1"));
                Assert.Null(db.QuerySet("SELECT 1"));
            }
        }
    }

    /// <summary>
    /// Keeps these tests apart from other classes in this collection while the static settings are
    /// changed.
    /// </summary>
    [Collection("GlobalDataInstance")]
    public class GlobalDataInstanceTests
    {
        [Fact]
        public void UpdateServerAppliesToLaterInstancesAndTestReportsTheServer()
        {
            // Points the settings at the real server first, so Test succeeds.
            GlobalDataInstance.UpdateServer(TestDatabase.Server, TestDatabase.Port, TestDatabase.User, TestDatabase.Password, TestDatabase.Database);
            try
            {
                Assert.True(GlobalDataInstance.Test());
                using (var before = new GlobalDataInstance())
                {
                    // Moves the static settings to a port with no server.
                    GlobalDataInstance.UpdateServer("127.0.0.1", NormeVex.TcpTests.FreePort(), TestDatabase.User, TestDatabase.Password, "superticker_gone", 5);
                    Assert.False(GlobalDataInstance.Test());
                    Assert.Equal("superticker_gone", GlobalDataInstance.GlobalDatabase);
                    using (var after = new GlobalDataInstance())
                        Assert.Null(after.QueryValue("SELECT 1"));
                    // The earlier instance keeps the server and schema it was created with.
                    Assert.Equal(1, Convert.ToInt32(before.QueryValue("SELECT 1")));
                    Assert.Equal(TestDatabase.Database, before.SchemaName);
                }
            }
            finally
            {
                // Restores the real server so later tests see working settings.
                GlobalDataInstance.UpdateServer(TestDatabase.Server, TestDatabase.Port, TestDatabase.User, TestDatabase.Password, TestDatabase.Database);
            }
        }
    }
}
