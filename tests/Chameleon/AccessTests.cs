/*
 * Runs Access's update and delete methods against a live database from TestDatabase and checks the
 * stored rows with raw SQL. The static helpers bind positional arguments as @p0, @p1 and so on,
 * read single values back, and build the Project, Template, SceneModel and AssetModel inputs.
 * Tests that need a project id create it with UpdateProject first, and add zones before scenes,
 * since scene rows refer to their zone by ID. Each finally block deletes dependent rows before the
 * rows they point to, and sits inside the using, so it runs while the connection is still open.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using NormeVex.SqlDataTools;
using Sybefen.Chameleon.Data;
using Sybefen.Chameleon.ViewModel;
using Sybefen.ProductSDK;
using Xunit;

namespace SuperTicker.Tests.Chameleon
{
    /// <summary>
    /// Chameleon's database writes on MariaDB, called as ProjectPublishModel.Publish and Unpublish
    /// call them. Every test works on rows of its own, named uniquely, and removes them.
    /// </summary>
    public class AccessTests
    {

        /// <summary>
        /// Takes the first 12 of the 32 hex digits that the "N" format gives (no hyphens), so "prj"
        /// becomes a 15-character name that other runs are unlikely to share.
        /// </summary>
        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);

        static Tuple<string, dynamic>[] P(object[] args) => args.Select((a, i) => Tuple.Create<string, dynamic>("@p" + i, a)).ToArray();

        static object Value(DataInstance db, string sql, params object[] args) => db.QueryValue(sql, P(args));

        /// <summary>
        /// Convert.ToInt64 accepts whichever integer type the provider returns for COUNT or ID, so
        /// results compare with long literals such as 1L.
        /// </summary>
        static long Long(DataInstance db, string sql, params object[] args) => Convert.ToInt64(Value(db, sql, args));

        /// <summary>
        /// LAST_INSERT_ID() is kept per connection, so the id read back is that of this insert only
        /// if db runs both statements on the same connection.
        /// </summary>
        static long Insert(DataInstance db, string sql, params object[] args)
        {
            db.Execute(sql, P(args));
            return Convert.ToInt64(Value(db, "SELECT LAST_INSERT_ID()"));
        }

        /// <summary>
        /// Topics are told apart by DatabaseLink; the scene test matches each one to the scene_type
        /// row whose table column holds that name.
        /// </summary>
        static Template Topic(string name, string table) => new Template { Name = name, Type = "topic", DatabaseLink = table };

        static SceneModel Scene(string name, string zone, params Template[] topics) => new SceneModel { Name = name, Zone = zone, SupportedTopics = topics.ToList() };

        /// <summary>
        /// The asset test expects IsText true to be stored as type "text" and false as type "logo".
        /// </summary>
        static AssetModel.DynamicTag Tag(string name, bool isText) => new AssetModel.DynamicTag { Name = name, IsText = isText };

        // AssetModel(IGraphic) can't run under Mono (IGraphic has WPF members): its result is set here.
        static AssetModel Asset(string name, bool countDown, AssetModel.DynamicTag[] explicits, params AssetModel.DynamicTag[] implicits)
        {
            // No constructor or field initializer runs, so only the four properties set below hold
            // values and every other member keeps its default (null, false or 0).
            var asset = (AssetModel)FormatterServices.GetUninitializedObject(typeof(AssetModel));
            asset.Name = name;
            asset.HasCountDown = countDown;
            asset.Explicits = explicits.ToList();
            asset.Implicits = implicits.ToList();
            return asset;
        }

        [Fact]
        public void UpdateProjectInsertsThenUpdatesOneRowPerNameAndHub()
        {
            var name = Unique("prj");
            // The try has no braces of its own; it is the body of the using, so the finally
            // cleanup runs before db is disposed.
            using (var db = TestDatabase.Db())
                try
                {
                    var project = new Project { Name = name, Path = @"C:\gfx\show.xpf", Details = "first", PublishedBy = "ann", PublishedFrom = "pc1", Format = "ST 3.0" };
                    var id = Access.UpdateProject(db, project);
                    Assert.NotNull(id);
                    project.Details = "second";
                    project.Format = "HD";
                    // Calls with the same name and no hub must find the existing row and update
                    // it, so the id stays the same however often this runs.
                    Assert.Equal(id, Access.UpdateProject(db, project));
                    Assert.Equal(id, Access.UpdateProject(db, project));
                    // One matching row with the new details and format shows the row was updated,
                    // with no second row inserted.
                    Assert.Equal(1L, Long(db, "SELECT COUNT(*) FROM project WHERE name=@p0 AND details='second' AND format='HD' AND publishedBy='ann' AND hubID IS NULL", name));

                    // The same name under a hub is a project of its own.
                    project.HubId = 77;
                    // With a hub set, the lookup is by name and hub, so this inserts a new row
                    // instead of matching the hubless one.
                    var hubbed = Access.UpdateProject(db, project);
                    Assert.NotNull(hubbed);
                    Assert.NotEqual(id, hubbed);
                    Assert.Equal(hubbed, Access.UpdateProject(db, project));
                    Assert.Equal(1L, Long(db, "SELECT COUNT(*) FROM project WHERE name=@p0 AND hubID=77 AND ID=@p1", name, hubbed));

                    // Two rows without a hub: the update touches both and no id comes back.
                    db.Execute("INSERT INTO project (name) VALUES (@p0)", P(new object[] { name }));
                    // The hub must be cleared again, or the lookup would go by hub 77, which still
                    // has exactly one row.
                    project.HubId = null;
                    Assert.Null(Access.UpdateProject(db, project));
                }
                finally
                {
                    // Deleting by name removes the hubless rows and the hub 77 row together.
                    db.Execute("DELETE FROM project WHERE name=@p0", P(new object[] { name }));
                }
        }

        [Fact]
        public void UpdateProjectSavesToAProjectTableWithoutHubAndFormatColumns()
        {
            // An older project table: a temporary one, which hides the real one on this connection,
            // under a schema name for which information_schema lists no hubID or format column.
            using (var db = new DataInstance(TestDatabase.Database + "_old", TestDatabase.ConnectionString))
                try
                {
                    // This table has no hubID or format column, so UpdateProject must still find
                    // and update rows by name alone.
                    db.Execute("CREATE TEMPORARY TABLE project (ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY, name VARCHAR(255) NOT NULL, path VARCHAR(1024), details TEXT, publishedFrom VARCHAR(255), publishedBy VARCHAR(255), lastPublished DATETIME)");
                    var project = new Project { Name = "old", Details = "first" };
                    var id = Access.UpdateProject(db, project);
                    Assert.NotNull(id);
                    project.Details = "second";
                    Assert.Equal(id, Access.UpdateProject(db, project));
                    // GROUP_CONCAT covers every row of the temporary table, so "second" shows
                    // there is one row; a second insert would give "first,second".
                    Assert.Equal("second", Value(db, "SELECT GROUP_CONCAT(details) FROM project"));
                }
                finally
                {
                    // DROP TEMPORARY TABLE affects only the temporary table, never the real one,
                    // and IF EXISTS keeps cleanup from failing when the CREATE did not succeed.
                    db.Execute("DROP TEMPORARY TABLE IF EXISTS project");
                }
        }

        [Fact]
        public void UpdateZonesKeepsGivenZonesAndRemovesOthersWithTheirScenes()
        {
            var name = Unique("zon");
            var background = new Template { Name = "background", Type = "background" };
            using (var db = TestDatabase.Db())
            {
                // The project is made before the try; if UpdateProject gives null, .Value throws
                // and there is nothing to clean up.
                var pid = Access.UpdateProject(db, new Project { Name = name }).Value;
                try
                {
                    var zones = new[] { new ZoneModel { Name = "Top" }, new ZoneModel { Name = "Bottom" } };
                    Assert.Equal(2, Access.UpdateZones(db, pid, zones));
                    // The ID of Top is kept so the later assertion can show the zone survives a
                    // second call unchanged, without being deleted and inserted again.
                    var top = Long(db, "SELECT ID FROM zone WHERE projectID=@p0 AND name='Top'", pid);
                    Assert.Equal(2, Access.UpdateScenes(db, pid, new[] { Scene("Crawl", "Top", background), Scene("Lower", "Bottom", background) }));

                    // Passing only Top returns 1 and removes Bottom together with its scene,
                    // Lower.
                    Assert.Equal(1, Access.UpdateZones(db, pid, zones.Take(1)));
                    // The project's only zone is now Top, still under its original ID.
                    Assert.Equal(top, Long(db, "SELECT ID FROM zone WHERE projectID=@p0", pid));
                    Assert.Equal("Crawl", Value(db, "SELECT GROUP_CONCAT(name) FROM scene WHERE projectID=@p0", pid));

                    // No zones at all: every zone and scene of the project goes.
                    Assert.Equal(0, Access.UpdateZones(db, pid, new ZoneModel[0]));
                    // The two counts are added together, so 0 means both zones and scenes are
                    // empty for this project.
                    Assert.Equal(0L, Long(db, "SELECT (SELECT COUNT(*) FROM zone WHERE projectID=@p0) + (SELECT COUNT(*) FROM scene WHERE projectID=@p0)", pid));
                }
                finally
                {
                    // Scenes go first, then zones, then the project, so rows that refer to others
                    // are removed before the rows they refer to.
                    db.Execute("DELETE FROM scene WHERE projectID=@p0", P(new object[] { pid }));
                    db.Execute("DELETE FROM zone WHERE projectID=@p0", P(new object[] { pid }));
                    db.Execute("DELETE FROM project WHERE ID=@p0", P(new object[] { pid }));
                }
            }
        }

        [Fact]
        public void UpdateScenesWritesOneRowPerTopicAndStopsAtATopicWithoutSceneType()
        {
            var name = Unique("scn");
            Template news = Topic("News", "news"), weather = Topic("Weather", "weather"), background = new Template { Name = "background", Type = "background" };
            using (var db = TestDatabase.Db())
            {
                var pid = Access.UpdateProject(db, new Project { Name = name }).Value;
                try
                {
                    Access.UpdateZones(db, pid, new[] { new ZoneModel { Name = "Top" } });
                    // Three rows: Ticker gives one for news and one for weather, and Clock one for
                    // background.
                    Assert.Equal(3, Access.UpdateScenes(db, pid, new[] { Scene("Ticker", "Top", news, weather), Scene("Clock", null, background) }));
                    Assert.Equal(2L, Long(db, "SELECT COUNT(*) FROM scene s JOIN scene_type t ON t.ID=s.sceneTypeID JOIN zone z ON z.ID=s.zoneID WHERE s.projectID=@p0 AND s.name='Ticker' AND z.name='Top' AND t.`table` IN ('news', 'weather')", pid));
                    // A scene with no zone gets a NULL zoneID, and the pattern leaves out the
                    // first letter, so "Background" and "background" both match.
                    Assert.Equal(1L, Long(db, "SELECT COUNT(*) FROM scene s JOIN scene_type t ON t.ID=s.sceneTypeID WHERE s.projectID=@p0 AND s.name='Clock' AND s.zoneID IS NULL AND t.name LIKE '%ackground'", pid));
                    var tickerNews = Long(db, "SELECT s.ID FROM scene s JOIN scene_type t ON t.ID=s.sceneTypeID WHERE s.projectID=@p0 AND t.`table`='news'", pid);

                    // Published again: the kept row keeps its id, the others are removed.
                    Assert.Equal(1, Access.UpdateScenes(db, pid, new[] { Scene("Ticker", "Top", news) }));
                    // The one remaining row is the Ticker/news row recorded before, so an update
                    // keeps existing rows instead of replacing them.
                    Assert.Equal(tickerNews, Long(db, "SELECT ID FROM scene WHERE projectID=@p0", pid));

                    // A topic with no scene type ends the run: later scenes are not written, nothing is removed.
                    Assert.Equal(1, Access.UpdateScenes(db, pid, new[] { Scene("Clock", null, background, Topic("Odd", "no_such_table")), Scene("Late", "Top", weather) }));
                    // The 1 returned above counts Clock's background row, written before Odd; Late
                    // is never reached, and Ticker survives because the removal step is not
                    // reached either.
                    Assert.Equal("Clock,Ticker", Value(db, "SELECT GROUP_CONCAT(name ORDER BY name) FROM scene WHERE projectID=@p0", pid));
                }
                finally
                {
                    db.Execute("DELETE FROM scene WHERE projectID=@p0", P(new object[] { pid }));
                    db.Execute("DELETE FROM zone WHERE projectID=@p0", P(new object[] { pid }));
                    db.Execute("DELETE FROM project WHERE ID=@p0", P(new object[] { pid }));
                }
            }
        }

        [Fact]
        public void UpdateAssetsSynchronisesTagsAndFlagsTheHubsBrandingPlayers()
        {
            var name = Unique("ast");
            // Random.Next excludes its upper bound, so hub falls between 100000 and 999998, and
            // hub + 1 is also used further down.
            var hub = new Random().Next(100000, 999999);
            using (var db = TestDatabase.Db())
            {
                var free = Insert(db, "INSERT INTO channel (hubID) VALUES (NULL)");
                var hubbed = Insert(db, "INSERT INTO channel (hubID) VALUES (@p0)", hub);
                // Each channel gets one branding player, so the flag can be checked for the
                // hubless channel and the hub's channel separately.
                db.Execute("INSERT INTO branding_player (channelID) VALUES (@p0), (@p1)", P(new object[] { free, hubbed }));
                // The tag list shows key, type and isImplicit for each tag, sorted by key, and
                // covers only the hubless asset row.
                const string tags = "SELECT GROUP_CONCAT(CONCAT(t.`key`, ':', t.`type`, ':', t.isImplicit) ORDER BY t.`key`) FROM asset_tag t JOIN asset a ON a.ID=t.assetID WHERE a.scene=@p0 AND a.hubID IS NULL";
                const string flagged = "SELECT COUNT(*) FROM branding_player WHERE channelID=@p0 AND graphicsNeedUpdating=1";
                try
                {
                    var project = new Project { Name = name };
                    var asset = Asset("Lower", true, new[] { Tag("name", true), Tag("logo", false) }, Tag("now.text", true));
                    Assert.Equal(1, Access.UpdateAssets(db, project, "Global", new[] { asset }));
                    // The scene column is the project name, a colon, then the asset name;
                    // explicitTagCount is 2 because the implicit now.text tag is not counted.
                    Assert.Equal(1L, Long(db, "SELECT COUNT(*) FROM asset WHERE scene=@p0 AND format='WEB' AND available=1 AND explicitTagCount=2 AND hascountdown=1 AND hubID IS NULL", name + ":Lower"));
                    // Explicit tags store isImplicit 0 and the implicit tag 1, and logo's IsText
                    // false gives type "logo".
                    Assert.Equal("logo:logo:0,name:text:0,now.text:text:1", Value(db, tags, name + ":Lower"));
                    Assert.Equal(1L, Long(db, flagged, free));
                    Assert.Equal(0L, Long(db, flagged, hubbed));

                    // Published again: a changed type is updated, a new tag added, the missing ones
                    // removed; a stored key differing only in case is the same tag.
                    db.Execute("UPDATE asset_tag t JOIN asset a ON a.ID=t.assetID SET t.`key`='NAME' WHERE a.scene=@p0 AND t.`key`='name'", P(new object[] { name + ":Lower" }));
                    // This time name is not text, extra is new, and logo and now.text are missing,
                    // while countdown is turned off.
                    asset = Asset("Lower", false, new[] { Tag("name", false), Tag("extra", true) });
                    Assert.Equal(1, Access.UpdateAssets(db, project, "Global", new[] { asset }));
                    Assert.Equal(1L, Long(db, "SELECT COUNT(*) FROM asset WHERE scene=@p0 AND hascountdown=0", name + ":Lower"));
                    // The stored key stays "NAME" and only its type changes to logo, so keys are
                    // compared without case and the stored spelling is kept.
                    Assert.Equal("extra:text:0,NAME:logo:0", Value(db, tags, name + ":Lower"));

                    // Under a hub the asset is a row of its own and the hub's players are flagged.
                    project.HubId = hub;
                    Assert.Equal(1, Access.UpdateAssets(db, project, "News", new[] { asset }));
                    Assert.Equal(1L, Long(db, "SELECT COUNT(*) FROM asset a JOIN asset_tag t ON t.assetID=a.ID WHERE a.scene=@p0 AND a.hubID=@p1 AND t.`key`='extra'", name + ":Lower", hub));
                    Assert.Equal(1L, Long(db, flagged, hubbed));

                    // A row of another format under the same name stays apart: the WEB row gets the tags.
                    var other = Insert(db, "INSERT INTO asset (scene, format, hubID) VALUES (@p0, 'HD', @p1)", name + ":Lower", hub + 1);
                    // The HD row already sits under hub + 1, so this call must find or create a
                    // WEB row next to it.
                    project.HubId = hub + 1;
                    Assert.Equal(1, Access.UpdateAssets(db, project, "News", new[] { asset }));
                    // The HD row gets no tags, so the asset lookup goes by format as well as scene
                    // and hub.
                    Assert.Equal(0L, Long(db, "SELECT COUNT(*) FROM asset_tag WHERE assetID=@p0", other));
                }
                finally
                {
                    // Tags are found through their asset, so they must be deleted before the asset
                    // rows or the join would no longer find them.
                    db.Execute("DELETE t FROM asset_tag t JOIN asset a ON a.ID=t.assetID WHERE a.scene=@p0", P(new object[] { name + ":Lower" }));
                    db.Execute("DELETE FROM asset WHERE scene=@p0", P(new object[] { name + ":Lower" }));
                    db.Execute("DELETE FROM branding_player WHERE channelID IN (@p0, @p1)", P(new object[] { free, hubbed }));
                    db.Execute("DELETE FROM channel WHERE ID IN (@p0, @p1)", P(new object[] { free, hubbed }));
                }
            }
        }

        [Fact]
        public void DeleteProjectRemovesItsShowsShowScenesAndRundownSetsOnly()
        {
            var name = Unique("del");
            // Adds up the project row, its shows, the show_scene rows of the two given shows and
            // its rundown sets.
            const string rows = "SELECT (SELECT COUNT(*) FROM project WHERE ID=@p0) + (SELECT COUNT(*) FROM `show` WHERE projectID=@p0) + (SELECT COUNT(*) FROM show_scene WHERE showID IN (@p1, @p2)) + (SELECT COUNT(*) FROM rundown_set WHERE projectID=@p0)";
            using (var db = TestDatabase.Db())
            {
                // The same name under a hub is another project and stays.
                var kept = Access.UpdateProject(db, new Project { Name = name, HubId = 5 }).Value;
                var pid = Access.UpdateProject(db, new Project { Name = name }).Value;
                long show1 = Insert(db, "INSERT INTO `show` (projectID) VALUES (@p0)", pid), show2 = Insert(db, "INSERT INTO `show` (projectID) VALUES (@p0)", pid);
                long keptShow = Insert(db, "INSERT INTO `show` (projectID) VALUES (@p0)", kept);
                db.Execute("INSERT INTO show_scene (showID) VALUES (@p0), (@p1), (@p2)", P(new object[] { show1, show2, keptShow }));
                db.Execute("INSERT INTO rundown_set (projectID) VALUES (@p0), (@p1)", P(new object[] { pid, kept }));
                try
                {
                    // 1 project + 2 shows + 2 show_scene rows + 1 rundown set = 6.
                    Assert.Equal(6L, Long(db, rows, pid, show1, show2));
                    // As SetupExistingProjects lists it: a project without hub has HubId 0.
                    Access.DeleteProject(db, new Project { Name = name, HubId = 0 });
                    Assert.Equal(0L, Long(db, rows, pid, show1, show2));
                    // keptShow is passed twice, but IN counts its single show_scene row once: 1
                    // project + 1 show + 1 show_scene + 1 rundown set = 4.
                    Assert.Equal(4L, Long(db, rows, kept, keptShow, keptShow));
                }
                finally
                {
                    db.Execute("DELETE FROM show_scene WHERE showID IN (@p0, @p1, @p2)", P(new object[] { show1, show2, keptShow }));
                    db.Execute("DELETE FROM rundown_set WHERE projectID IN (@p0, @p1)", P(new object[] { pid, kept }));
                    db.Execute("DELETE FROM `show` WHERE projectID IN (@p0, @p1)", P(new object[] { pid, kept }));
                    // Deleting by name removes the hub 5 project along with anything left of the
                    // hubless one.
                    db.Execute("DELETE FROM project WHERE name=@p0", P(new object[] { name }));
                }
            }
        }
    }
}
