/*
 * Writes a published project into a MySQL database through a DataInstance: the project row, its
 * zones and scenes, and its WEB-format assets with their tags. Inserts return only a row count, so
 * most methods look a row up, insert it if missing, then look it up again to get its ID.
 * UpdateProject returns the project ID that the zone and scene methods take as projectId. Rows may
 * be scoped by hubID, where NULL stands for no hub. UpdateProject checks that the format and hubId
 * columns exist before naming them, so older schemas still work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Sybefen.Chameleon.ViewModel;
using MineRia;
using MySql.Data.MySqlClient;
using NormeVex.SqlDataTools;
using System.Data.Common;

namespace Sybefen.Chameleon.Data
{
	static class Access
	{
		/// <summary>
		/// Writes the project row and returns its ID, or null when the write did not affect exactly
		/// one row or the reread finds nothing.
		/// </summary>
		public static long? UpdateProject(DataInstance db, Project project)
		{
			var hasFormat = db.FieldExists("project", "format");
			var hasHubId = db.FieldExists("project", "hubId");

			var formatEntry = hasFormat ? ", format=@format" : "";
			// A project without a hub does not set hubID here, because the WHERE clause below
			// already limits the update to rows whose hubID is NULL.
			var hubIdEntry = (hasHubId && project.HubId.HasValue) ? ", hubID=@hubId" : "";
			var update = string.Format("UPDATE project SET path=@path, details=@details, publishedFrom=@from,\r\n                publishedBy=@by, lastPublished=now(){0}{1} WHERE name=@name", formatEntry, hubIdEntry);
			// The WHERE clause must match the SET clause: with a hub id the row is matched on it,
			// otherwise only rows without a hub are touched, so the same name under different hubs
			// stays separate. Without a hubID column the name alone matches.
			if (hasHubId && project.HubId != null)
				update += " AND hubID=@hubId";
			else if (hasHubId)
				update += " AND hubID Is NULL";

			// The insert lists hubID whenever the column exists, so a project without a hub passes
			// its null HubId through @hubId.
			formatEntry = hasFormat ? ", `format`" : "";
			hubIdEntry = hasHubId ? ", `hubID`" : "";
			string formatEntryValue = hasFormat ? ", @format" : "";
			string hubIdEntryValue = hasHubId ? ", @hubId" : "";
			var insert = string.Format("INSERT INTO project (`name`, `path`, `details`, `publishedFrom`, `publishedBy`, `lastPublished`{0}{1})\r\n                VALUES (@name, @path, @details, @from, @by, now(){2}{3})", formatEntry, hubIdEntry, formatEntryValue, hubIdEntryValue);
			// Both statements share one parameter array, and it carries @format and @hubId even
			// when the SQL text does not use them.
			var parameters = new Tuple<string, object>[] { Tuple.Create<string, object>("@name", project.Name), Tuple.Create<string, object>("@path", project.Path), Tuple.Create<string, object>("@details", project.Details), Tuple.Create<string, object>("@from", project.PublishedFrom), Tuple.Create<string, object>("@by", project.PublishedBy), Tuple.Create<string, object>("@format", project.Format), Tuple.Create<string, object>("@hubId", project.HubId) };
			// The update runs first, and zero affected rows falls through to the insert. On the
			// first publish of a name under hub 3, the UPDATE matches nothing and returns 0, then
			// the INSERT returns 1.
			var result = db.Execute(update, parameters);
			if (result == 0)
				result = db.Execute(insert, parameters);

			// Any count other than 1 returns null before the ID lookup, for example when two rows
			// share the same name and hub and both are updated.
			if (result != 1) return null;

			// The ID is read again with the same name and hub filter as the update, so the lookup
			// finds the row that was just written.
			var find = "SELECT ID FROM project WHERE name=@name";
			if (hasHubId && project.HubId != null)
				find += " AND hubID=@hubId";
			else if (hasHubId)
				find += " AND hubID Is NULL";

			dynamic key = db.QuerySingle(find, new Tuple<string, object>[] { Tuple.Create<string, object>("@name", project.Name), Tuple.Create<string, object>("@hubId", project.HubId) });
			return (key == null) ? null : key.ID;
		}

		/// <summary>
		/// Finds the project's ID, then deletes its rows from child tables before the parent rows:
		/// rundown_set, show_scene for each show, show, and finally project.
		/// </summary>
		public static void DeleteProject(DataInstance db, Project project)
		{
			// A hub id of zero or less is treated here as no hub. UpdateProject instead filters on
			// any non-null hub id.
			dynamic key = db.QuerySingle(string.Format("SELECT ID FROM project WHERE name=@name AND {0}", project.HubId == null || project.HubId <= 0 ? "hubId IS NULL" : "hubId=@hubId"),
				new Tuple<string, object>[] { Tuple.Create<string, object>("@name", project.Name), Tuple.Create<string, object>("@hubId", project.HubId) });
			long? projectId = (key == null) ? null : key.ID;

			// The show IDs are read before the transaction starts, so each show's show_scene rows
			// can be removed before the shows themselves.
			var shows = db.QuerySet("SELECT ID FROM `show` WHERE projectID=@projectId", "@projectId", projectId);

			// The deletes that follow run inside one transaction and are committed together at
			// Commit.
			db.StartTransaction();
			var parms = new Tuple<string, object>[] { Tuple.Create<string, object>("@projectId", projectId) };
			var query = "DELETE FROM rundown_set WHERE projectID=@projectId";
			db.Execute(query, parms);
			foreach (dynamic show in shows)
			{
				if (show.ID != null)
				{
					query = "DELETE FROM show_scene where showID=@showId";
					db.Execute(query, new Tuple<string, object>[] { new Tuple<string, object>("@showId", show.ID) });
				}
			}
			query = "DELETE FROM `show` WHERE projectID=@projectId";
			db.Execute(query, parms);
			query = "DELETE FROM project WHERE ID=@projectId";
			db.Execute(query, parms);
			db.Commit();
		}

		/// <summary>
		/// The asset's scene column holds "project:asset". Project "News" and asset "Ticker" give
		/// "News:Ticker". Only WEB-format rows match, and a null hubId matches only rows whose
		/// hubID is NULL.
		/// </summary>
		private static long? FindAsset(DataInstance db, int? hubId, string projectName, string assetName)
		{
			dynamic key = null;
			if (hubId == null)
			{
				key = db.QuerySingle("SELECT ID FROM asset WHERE scene=@scene AND format='WEB' AND hubID IS NULL", new Tuple<string, object>[] { Tuple.Create<string, object>("@scene", string.Format("{0}:{1}", projectName, assetName)) });
				return (key == null) ? null : key.ID;
			}
			else
			{
				key = db.QuerySingle("SELECT ID FROM asset WHERE scene=@scene AND format='WEB' AND hubID=@hubId", new Tuple<string, object>[] { Tuple.Create<string, object>("@scene", string.Format("{0}:{1}", projectName, assetName)), Tuple.Create<string, object>("@hubId", hubId) });
				return (key == null) ? null : key.ID;
			}
		}

		/// <summary>
		/// Matches a tag by owning asset and key, and returns its ID or null.
		/// </summary>
		private static long? FindTag(DataInstance db, long? assetId, string key)
		{
			dynamic id = db.QuerySingle("SELECT ID FROM asset_tag WHERE assetID=@assetId AND `key`=@key", new Tuple<string, object>[] { Tuple.Create<string, object>("@assetId", assetId), Tuple.Create<string, object>("@key", key) });
			return (id == null) ? null : id.ID;
		}

		private static long? FindZone(DataInstance db, long projectId, string zoneName)
		{
			dynamic key = db.QuerySingle("SELECT ID FROM zone WHERE name=@name AND projectID=@projectId", new Tuple<string, object>[] { Tuple.Create<string, object>("@name", zoneName), Tuple.Create<string, object>("@projectId", projectId) });
			return (key == null) ? null : key.ID;
		}

		/// <summary>
		/// Returns the existing zone's ID when there is one. Otherwise it inserts the zone with
		/// fixed layer 1, custom 0 and order 0, then reads the ID back. It returns null if the
		/// insert does not affect exactly one row.
		/// </summary>
		private static long? AddZone(DataInstance db, long projectId, ZoneModel zone)
		{
			var zoneId = FindZone(db, projectId, zone.Name);
			if (zoneId != null)
				return zoneId;

			if (db.Execute("INSERT INTO `zone` (`name`, `layer`, `custom`, `projectID`, `order`) VALUES (@name, '1', '0', @projectId, '0')", new Tuple<string, object>[] { Tuple.Create<string, object>("@name", zone.Name), Tuple.Create<string, object>("@projectId", projectId) }) == 1)
				zoneId = FindZone(db, projectId, zone.Name);
			return zoneId;
		}

		/// <summary>
		/// Makes sure each zone exists and counts it, then deletes the project's scenes and zones
		/// that are not in the list. If a zone cannot be added, it returns the count so far and
		/// deletes nothing. If zones A and B resolve to IDs 5 and 9, it returns 2 and deletes what
		/// lies outside (5,9).
		/// </summary>
		public static int UpdateZones(DataInstance db, long projectId, IEnumerable<ZoneModel> zones)
		{
			var result = 0;
			var zoneIds = new List<long>();
			foreach (var zone in zones)
			{
				var zoneId = AddZone(db, projectId, zone);
				if (zoneId == null)
					return result;
				zoneIds.Add(zoneId.Value);
				result++;
			}

			// Scenes are deleted before zones, so no remaining scene points at a removed zone.
			// Under SQL null rules, a scene whose zoneID is NULL fails the NOT IN test and is
			// kept. With an empty list the filter is left off, and all of the project's scenes and
			// zones are deleted.
			var query = string.Format("DELETE FROM scene WHERE projectID=@projectId");
			if (zoneIds.Any())
				query += string.Format(" AND zoneID NOT IN ({0})", string.Join(",", zoneIds));
			var rows = db.Execute(query, new Tuple<string, object>[] { Tuple.Create<string, object>("@projectId", projectId) });
			if (rows > 0)
				ErrorLog.Log(ErrorLogType.Development, string.Format("Removed {0} obsolete scenes.", rows));
			query = string.Format("DELETE FROM zone WHERE projectID=@projectId");
			if (zoneIds.Any())
				query += string.Format(" AND ID NOT IN ({0})", string.Join(",", zoneIds));
			rows = db.Execute(query, new Tuple<string, object>[] { Tuple.Create<string, object>("@projectId", projectId) });
			if (rows > 0)
				ErrorLog.Log(ErrorLogType.Development, string.Format("Removed {0} obsolete zones.", rows));

			return result;
		}

		/// <summary>
		/// An empty or null topicTable selects the scene type whose name ends in "ackground".
		/// Otherwise the type is matched on its table column.
		/// </summary>
		private static long? FindSceneType(DataInstance db, string topicTable)
		{
			dynamic key = db.QuerySingle(string.IsNullOrEmpty(topicTable) ? "SELECT ID FROM scene_type WHERE `name` LIKE '%ackground'" : "SELECT ID FROM scene_type WHERE `table`=@topicTable", new Tuple<string, object>[] { Tuple.Create<string, object>("@topicTable", topicTable) });
			return (key == null) ? null : key.ID;
		}

		/// <summary>
		/// A null zone or type is compared with IS NULL, because "= NULL" matches no row in SQL.
		/// </summary>
		private static long? FindScene(DataInstance db, long projectId, long? zoneId, string sceneName, long? typeId)
		{
			var nullHandlerZone = zoneId == null ? "zoneID IS NULL" : "zoneID=@zoneId";
			var nullHandlerType = typeId == null ? "sceneTypeID IS NULL" : "sceneTypeID=@typeId";
			var query = string.Format("SELECT ID FROM scene WHERE name=@name AND projectID=@projectId AND {0} AND {1}", nullHandlerZone, nullHandlerType);
			dynamic key = db.QuerySingle(query, new Tuple<string, object>[] { Tuple.Create<string, object>("@name", sceneName), Tuple.Create<string, object>("@projectId", projectId), Tuple.Create<string, object>("@zoneId", zoneId), Tuple.Create<string, object>("@typeId", typeId) });
			return (key == null) ? null : key.ID;
		}

		/// <summary>
		/// Returns null without inserting when no scene type matches the topic. The zone is only
		/// looked up, never created, so an unknown zone name stores the scene with a NULL zoneID.
		/// New scenes get available 1 and order 100.
		/// </summary>
		private static long? AddScene(DataInstance db, long projectId, string zone, string sceneName, string topicTable)
		{
			var typeId = FindSceneType(db, topicTable);
			if (typeId == null)
				return null;

			var zoneId = FindZone(db, projectId, zone);

			var sceneId = FindScene(db, projectId, zoneId, sceneName, typeId);
			if (sceneId != null)
				return sceneId;

			if (db.Execute("INSERT INTO `scene` (`name`, `available`, `zoneID`, `sceneTypeID`, `projectID`, `order`) VALUES(@name, '1', @zoneId, @typeId, @projectId, '100')", new Tuple<string, object>[] { Tuple.Create<string, object>("@name", sceneName), Tuple.Create<string, object>("@projectId", projectId), Tuple.Create<string, object>("@zoneId", zoneId), Tuple.Create<string, object>("@typeId", typeId) }) == 1)
				sceneId = FindScene(db, projectId, zoneId, sceneName, typeId);
			return sceneId;
		}

		/// <summary>
		/// Adds one scene row for each supported topic. A scene with two topics gives two rows that
		/// differ by sceneTypeID and adds 2 to the count. The first failure returns the count so
		/// far without deleting anything. Unlike UpdateZones, nothing is deleted when no IDs were
		/// collected.
		/// </summary>
		public static int UpdateScenes(DataInstance db, long projectId, IEnumerable<SceneModel> scenes)
		{
			var result = 0;
			var sceneIds = new List<long>();
			foreach (var scene in scenes)
				foreach (var topic in scene.SupportedTopics)
				{
					var sceneId = AddScene(db, projectId, scene.Zone, scene.Name, topic.DatabaseLink);
					if (sceneId == null)
						return result;
					sceneIds.Add(sceneId.Value);
					result++;
				}

			if (sceneIds.Count > 0)
			{
				var query = string.Format("DELETE FROM scene WHERE projectID=@projectId AND ID NOT IN ({0})", string.Join(",", sceneIds));
				var rows = db.Execute(query, new Tuple<string, object>[] { Tuple.Create<string, object>("@projectId", projectId) });
				if (rows > 0)
					ErrorLog.Log(ErrorLogType.Development, string.Format("Removed {0} obsolete scenes.", rows));
			}
			return result;
		}

		/// <summary>
		/// Stores the type as "text" or "logo" depending on IsText, and isImplicit as 1 or 0.
		/// </summary>
		private static void AddTag(DataInstance db, long? assetId, AssetModel.DynamicTag dtag, bool isImplicit)
		{
			var query = string.Format("INSERT INTO asset_tag (assetID, `key`, `type`, isImplicit) VALUES (@assetId, @key, @type, @isImplicit)");
			db.Execute(query, new Tuple<string, object>[] { Tuple.Create<string, object>("@assetId", assetId), Tuple.Create<string, object>("@key", dtag.Name), Tuple.Create<string, object>("@type", dtag.IsText ? "text" : "logo"), Tuple.Create<string, object>("@isImplicit", isImplicit ? 1 : 0) });
		}

		/// <summary>
		/// Only the type is changed. The explicit or implicit flag set at insert is left as it is.
		/// </summary>
		private static void UpdateTag(DataInstance db, long? assetId, AssetModel.DynamicTag dtag)
		{
			var query = string.Format("UPDATE asset_tag SET `type`=@type WHERE assetID=@assetId AND `key`=@key");
			db.Execute(query, new Tuple<string, object>[] { Tuple.Create<string, object>("@type", dtag.IsText ? "text" : "logo"), Tuple.Create<string, object>("@assetId", assetId), Tuple.Create<string, object>("@key", dtag.Name) });
		}

		/// <summary>
		/// Finds or inserts the WEB asset row keyed by "project:asset" and the hub, refreshes its
		/// availability, explicit tag count and countdown flag, then brings its tags in line with
		/// the model. Returns the asset ID, or null if the row could not be found or created.
		/// </summary>
		private static long? UpdateAsset(DataInstance db, Project project, AssetModel asset)
		{
			long? assetId = null;

			// Insert new asset facts.
			if (project.HubId == null)
			{
				// Only WEB-format assets are matched here, as in FindAsset below.
				dynamic key = db.QuerySingle(string.Format("SELECT ID FROM asset WHERE scene=@scene AND format='WEB' AND hubID IS NULL"), new Tuple<string, object>[] { Tuple.Create<string, object>("@scene", string.Format("{0}:{1}", project.Name, asset.Name)), Tuple.Create<string, object>("@assetName", asset.Name) });
				assetId = (key == null) ? null : key.ID;
			}
			else
			{
				dynamic key = db.QuerySingle(string.Format("SELECT ID FROM asset WHERE scene=@scene AND format='WEB' AND hubID=@hubId"), new Tuple<string, object>[] { Tuple.Create<string, object>("@scene", string.Format("{0}:{1}", project.Name, asset.Name)), Tuple.Create<string, object>("@assetName", asset.Name), Tuple.Create<string, object>("@hubId", project.HubId) });
				assetId = (key == null) ? null : key.ID;
			}

			// An existing row is marked available again and gets the current explicit count and
			// countdown flag.
			if (assetId != null)
				db.Execute(string.Format("UPDATE asset SET available=1, explicitTagCount=@explicitCount, hascountdown=@hasCountDown, format='WEB' WHERE id=@assetId"), new Tuple<string, object>[] { Tuple.Create<string, object>("@explicitCount", asset.Explicits.Count), Tuple.Create<string, object>("@hasCountDown", asset.HasCountDown), Tuple.Create<string, object>("@assetId", assetId) });
			else
			{
				var rows = 0;
				if (project.HubId == null)
					rows = db.Execute(string.Format("INSERT INTO asset (scene, available, explicitTagCount, hascountdown, format) VALUES (@scene, 1, @explicitCount, @hasCountDown, 'WEB')"), new Tuple<string, object>[] { Tuple.Create<string, object>("@scene", string.Format("{0}:{1}", project.Name, asset.Name)), Tuple.Create<string, object>("@explicitCount", asset.Explicits.Count), Tuple.Create<string, object>("@hasCountDown", asset.HasCountDown) });
				else
					rows = db.Execute(string.Format("INSERT INTO asset (scene, available, explicitTagCount, hascountdown, format, hubID) VALUES (@scene, 1, @explicitCount, @hasCountDown, 'WEB', @hubId)"), new Tuple<string, object>[] { Tuple.Create<string, object>("@scene", string.Format("{0}:{1}", project.Name, asset.Name)), Tuple.Create<string, object>("@explicitCount", asset.Explicits.Count), Tuple.Create<string, object>("@hasCountDown", asset.HasCountDown), Tuple.Create<string, object>("@hubId", project.HubId) });
				// FindAsset reads the ID back using the same scene key and hub filter that the
				// insert used.
				if (rows == 1)
					assetId = FindAsset(db, project.HubId, project.Name, asset.Name);
			}

			if (assetId != null)
			{
				// Synch tags.
				var currentTags = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
				// currentIDs maps each lower-cased stored key to its tag row ID. currentTags,
				// which ignores case, records whether the model still names each tag, and entries
				// left false are deleted at the end. With stored keys "Title" and "Logo" and a
				// model naming only "title", Title is updated and Logo is deleted.
				var currentIDs = new Dictionary<string, int>();
				// The callback fills both dictionaries from the reader and then closes the reader
				// itself.
				db.Query("SELECT `key`, id FROM asset_tag WHERE assetID=@assetId", new Tuple<string, object>[] { Tuple.Create<string, object>("@assetId", assetId) },
					0, new DataInstance.QueryCallback((dataInstance, reader, offset, context) =>
					{
					if (reader.HasRows)
						while (reader.Read())
						{
							var key = reader.GetString(0);
							// Two stored keys that differ only in case would make Add throw, since
							// both dictionaries treat them as the same key.
							currentTags.Add(key, false);
							currentIDs.Add(key.ToLower(), reader.GetInt32(1));
						}
					reader.Close();
					}
					), null);
				foreach (var dtag in asset.Explicits)
				{
					if (!currentIDs.ContainsKey(dtag.Name.ToLower()))
					{
						AddTag(db, assetId, dtag, false);
						// The new tag's ID is read back, so a later model tag with the same name,
						// in either list, goes to UpdateTag instead of being inserted again.
						currentIDs.Add(dtag.Name.ToLower(), (int)FindTag(db, assetId, dtag.Name));
					}
					else
						UpdateTag(db, assetId, dtag);
					// currentTags ignores case, so the model's spelling marks the stored entry even
					// when the two differ in case.
					currentTags[dtag.Name] = true;
				}
				// Implicit tags follow the same steps with isImplicit set to 1. A name that is in
				// both lists is inserted once as explicit and only updated here.
				foreach (var dtag in asset.Implicits)
				{
					if (!currentIDs.ContainsKey(dtag.Name.ToLower()))
					{
						AddTag(db, assetId, dtag, true);
						currentIDs.Add(dtag.Name.ToLower(), (int)FindTag(db, assetId, dtag.Name));
					}
					else
						UpdateTag(db, assetId, dtag);
					// A tag added here also goes into currentTags as true, so the delete pass
					// keeps it.
					currentTags[dtag.Name] = true;
				}
				// Entries still false are stored tags that the model no longer names, and each is
				// deleted by its row ID.
				foreach (var current in currentTags)
				{
					if (!current.Value)
						db.Execute(string.Format("DELETE FROM asset_tag WHERE id=@currentId"), new Tuple<string, object>[] { Tuple.Create<string, object>("@currentId", currentIDs[current.Key.ToLower()]) });
				}
			}

			return assetId;
		}

		/// <summary>
		/// Counts the assets that ended up with an ID, then sets graphicsNeedUpdating on every
		/// branding player whose channel is in the project's hub, or on channels without a hub. Any
		/// exception logs its message and returns the count so far, and the player flags are not
		/// set in that case.
		/// </summary>
		public static int UpdateAssets(DataInstance db, Project project, string selectedContentGroup, IEnumerable<AssetModel> assets)
		{
			var result = 0;
			try
			{
				// Insert asset facts.
				foreach (var asset in assets)
					if (UpdateAsset(db, project, asset) != null)
						result++;

				// Flag any branded players using the channel to trigger graphics updates.
				if (project.HubId == null)
					db.Execute(string.Format("UPDATE channel C, branding_player P SET P.graphicsNeedUpdating=1 WHERE C.ID=P.channelID AND C.hubID IS NULL"), null);
				else
					db.Execute(string.Format("UPDATE channel C, branding_player P SET P.graphicsNeedUpdating=1 WHERE C.ID=P.channelID AND C.hubID=@hubId"), new Tuple<string, object>[] { Tuple.Create<string, object>("@hubId", project.HubId) });
			}
			catch (Exception x)
			{
				ErrorLog.Log(x.Message);
				return result;
			}
			return result;
		}
	}
}
