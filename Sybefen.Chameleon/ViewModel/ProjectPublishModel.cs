/*
 * Parses a graphics project into scenes, zones and assets by matching object names against the
 * product manager's template tags, and lists the projects already published to the database for
 * the selected content group. The constructor queues the parse ahead of a task that sets the
 * server connection and loads the existing projects, and each task pushes its results into the
 * bound collections through InvokeAction. Changing SelectedContentGroup reloads the existing
 * projects, which resets SelectedProject. That setter rebuilds the content group list, the details
 * and the unpublish flag. Publish writes the project row first and then its zones, scenes and
 * assets, and ContentGroupsDict decides whether Publish and Unpublish may go ahead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sybefen.ProductSDK;
using NormeVex;
using NormeVex.ViewModel;
using NormeVex.Collections;
using MineRia;
using NormeVex.SqlDataTools;

namespace Sybefen.Chameleon.ViewModel
{
    /// <summary>
    /// Publishing of a single project to chameleon
    /// This includes registration of project to DB
    /// registration of all project graphics to DB
    /// and scene building of chameleon specific scenes for the project
    /// </summary>
    class ProjectPublishModel : ModelBase, IPublisher
    {
        /// <summary>
        /// Keys are the content group names this user may publish to, and the values are exposed
        /// through HubIds; the SelectedProject setter reads the keys, so this must be set before
        /// any project is selected.
        /// </summary>
        public Dictionary<string, int> ContentGroupsDict;

        /// <summary>
        /// project to publish and current manager
        /// </summary>
        public ProjectPublishModel(DatabaseInfo info, IProductManager manager, GraphicSDK.IProject project, string filename, string format, Dictionary<string, int> contentGroups, string flowUser)
        {
            Manager = manager;
            Project = project;
            DatabaseInfo = info;
            // The collections are created here, before the tasks are queued, because ParseProject
            // clears and refills these same instances rather than replacing them.
            Assets = new ObservableCollection<AssetModel>();
            Scenes = new ObservableCollection<SceneModel>();
            Zones = new ObservableCollection<ZoneModel>();
            Rundowns = new ObservableCollection<RundownModel>();
            ProjectFilename = filename;
            Format = format;
            PublishedBy = flowUser;
            ContentGroupsDict = contentGroups;
            // Parsing is queued ahead of the database work; the second task sets the connection
            // values with UpdateServer before SetupExistingProjects opens a GlobalDataInstance.
            QueueTask(new Action(() => { ParseProject(project); }));
            QueueTask(new Action(() =>
            {
                GlobalDataInstance.UpdateServer(info.Server, info.Port, info.User, info.Password, info.Database, info.Timeout);
                SetupExistingProjects();
            }));
        }

        /// <summary>
        /// loads the published projects of the selected content group
        /// and selects the one with the same path as this project
        /// </summary>
        public void SetupExistingProjects()
        {
            using (GlobalDataInstance di = new GlobalDataInstance())
            {
                // Every project row is read, with a left join to its hub name; a null or empty hub
                // name becomes "Global" and a null hubID becomes 0.
                var projects = di.QuerySet("SELECT p.`name`, p.`path`, p.`details`, p.`publishedBy`,\r\n" +
                    "\t\t\t\t\t\t\t\t\tp.`hubID`, h.`hub_name` as contentGroup FROM project p\r\n" +
                    "\t\t\t\t\t\t\t\t\tLEFT JOIN sr_users_hub h ON p.`hubId`= h.`Id` ORDER BY name").Select(x => new Project()
                    {
                        Name = x.name,
                        Path = x.path,
                        Details = x.details,
                        PublishedBy = x.publishedBy,
                        ContentGroup = x.contentGroup == null || string.IsNullOrEmpty(x.contentGroup)
                                    ? "Global" 
                                    : x.contentGroup,
                        HubId = x.hubID ?? 0
                    });
                // The filter is an exact, case-sensitive match on the group name. With the default
                // "Global" it shows the projects that have no hub name. Like the Select above, it
                // is composed lazily and runs when AddRange enumerates it.
                projects = projects.Where(x => x.ContentGroup == SelectedContentGroup);
                InvokeAction(new Action(() =>
                {
                    // After the first load the same collection instance is cleared and refilled,
                    // so anything bound to ExistingProjects keeps the same object.
                    if (ExistingProjects == null)
                        ExistingProjects = new ObservableCollection<Project>();
                    else
                        ExistingProjects.Clear();
                    ExistingProjects.AddRange(projects);
                    // The match is on exact path equality with ProjectFilename. When nothing
                    // matches, a new Project holding only the path and the "Global" group is
                    // selected. It is not in ExistingProjects, so UnpublishEnabled ends up false.
                    var project = ExistingProjects.FirstOrDefault(x => string.Equals(x.Path, ProjectFilename));
                    SelectedProject = project == null ? new Project { Path = ProjectFilename, ContentGroup = "Global" } : project;
               }));
            }
        }

        /// <summary>
        /// Product manager with tags for project
        /// </summary>
        public IProductManager Manager { get; }

        /// <summary>
        /// display project
        /// </summary>
        public GraphicSDK.IProject Project { get; }

        /// <summary>
        /// database info for use in storing data to database
        /// </summary>
        DatabaseInfo _DatabaseInfo = null;

        public DatabaseInfo DatabaseInfo
        {
            get { return _DatabaseInfo; }
            set { _DatabaseInfo = value; NotifyPropertyChanged("DatabaseInfo"); }
        }

        /// <summary>
        /// project name
        /// </summary>
        string _ProjectName = null;

        public string ProjectName
        {
            get { return _ProjectName; }
            set { _ProjectName = value; NotifyPropertyChanged("ProjectName"); }
        }

        string _ProjectDetails = null;

        public string ProjectDetails
        {
            get { return _ProjectDetails; }
            set { _ProjectDetails = value; NotifyPropertyChanged("ProjectDetails"); }
        }

        string _PublishedBy = null;

        public string PublishedBy
        {
            get { return _PublishedBy; }
            set { _PublishedBy = value; NotifyPropertyChanged("PublishedBy"); }
        }

        string _LastPublishedBy = null;

        public string LastPublishedBy
        {
            get { return _LastPublishedBy; }
            set { _LastPublishedBy = value; NotifyPropertyChanged("LastPublishedBy"); }
        }

        /// <summary>
        /// absolute path of project filename
        /// </summary>
        string _ProjectFilename = null;

        public string ProjectFilename
        {
            get { return _ProjectFilename; }
            set { _ProjectFilename = value; NotifyPropertyChanged("ProjectFilename"); }
        }

        string _Format = null;

        /// <summary>
        /// ex. SD, HD, AP
        /// </summary>
        public string Format
        {
            get { return _Format; }
            set { _Format = value; NotifyPropertyChanged("Format"); }
        }

        /// <summary>
        /// projects in the database that belong to the selected content group
        /// </summary>
        ObservableCollection<Project> _ExistingProjects = null;

        public ObservableCollection<Project> ExistingProjects
        {
            get { return _ExistingProjects; }
            set
            {
                _ExistingProjects = value;
                NotifyPropertyChanged("ExistingProjects");
            }
        }

        Project _SelectedProject = null;

        public Project SelectedProject
        {
            get { return _SelectedProject; }
            set
            {
                _SelectedProject = value;

                // The group list starts as a copy of the permitted keys. When the selected
                // project's group is not among them, the group is appended so it can still be
                // shown, and selection is disabled. For example, keys {Global, News} and a project
                // in "Sports" give [Global, News, Sports] with ContentGroupSelectionEnabled false.
                var groups = ContentGroupsDict.Keys.ToList();
                if (value != null)
                {
                    var isSelectable = ContentGroupsDict.ContainsKey(value.ContentGroup);
                    if (!isSelectable)
                        groups.Add(value.ContentGroup);
                    ContentGroups = groups;
                    ContentGroupSelectionEnabled = isSelectable;
                    ProjectDetails = value.Details;
                    // A project without a recorded publisher shows "Unknown".
                    LastPublishedBy = value.PublishedBy ?? "Unknown";
                }
                else
                {
                    ProjectDetails = string.Empty;
                    LastPublishedBy = "Unknown";
                    ContentGroups = groups;
                    ContentGroupSelectionEnabled = true;
                }
                // Unpublish is offered only for a project found in ExistingProjects, so the
                // placeholder built for an unpublished path leaves it disabled.
                UnpublishEnabled = this.ExistingProjects.Contains(_SelectedProject);
                NotifyPropertyChanged("SelectedProject");
            }
        }

        bool _ContentGroupSelectionEnabled = false;

        public bool ContentGroupSelectionEnabled
        {
            get { return _ContentGroupSelectionEnabled; }
            set { _ContentGroupSelectionEnabled = value;  NotifyPropertyChanged("ContentGroupSelectionEnabled"); }
        }

        bool _UnpublishEnabled = false;

        public bool UnpublishEnabled
        {
            get { return _UnpublishEnabled; }
            set { _UnpublishEnabled = value; NotifyPropertyChanged("UnpublishEnabled"); }
        }

        string _SelectedContentGroup = "Global";

        public string SelectedContentGroup
        {
            get { return _SelectedContentGroup; }
            set
            {
                // Only a real change reloads. SetupExistingProjects runs on the caller's thread
                // here, so the database query happens inside the setter before the change
                // notification.
                if (_SelectedContentGroup != value)
                {
                    _SelectedContentGroup = value;
                    SetupExistingProjects();
                    NotifyPropertyChanged("SelectedContentGroup");
                }
            }
        }

        /// <summary>
        /// all assets, this set may be removed from this instance
        /// </summary>
        ObservableCollection<AssetModel> _Assets = null;

        public ObservableCollection<AssetModel> Assets
        {
            get { return _Assets; }
            set { _Assets = value; NotifyPropertyChanged("Assets"); }
        }

        /// <summary>
        /// all zones, this set may be removed from this instance
        /// </summary>
        ObservableCollection<ZoneModel> _Zones = null;

        public ObservableCollection<ZoneModel> Zones
        {
            get { return _Zones; }
            set { _Zones = value; NotifyPropertyChanged("Zones"); }
        }

        ObservableCollection<SceneModel> _Scenes = null;

        /// <summary>
        /// all scenes, this set may be removed from this instance
        /// </summary>
        public ObservableCollection<SceneModel> Scenes
        {
            get { return _Scenes; }
            set { _Scenes = value; NotifyPropertyChanged("Scenes"); }
        }

        ObservableCollection<RundownModel> _Rundowns = null;

        /// <summary>
        /// all rundowns, this set may be removed from this instance
        /// </summary>
        public ObservableCollection<RundownModel> Rundowns
        {
            get { return _Rundowns; }
            set { _Rundowns = value; NotifyPropertyChanged("Rundowns"); }
        }

        string _QueryText = null;

        public string QueryText
        {
            get { return _QueryText; }
            set { _QueryText = value; NotifyPropertyChanged("QueryText"); }
        }

        /// <summary>
        /// A new list is built from the dictionary's values on every read.
        /// </summary>
        public List<int> HubIds { get { return ContentGroupsDict.Values.ToList(); } }
        List<string> _ContentGroups = null;

        public List<string> ContentGroups
        {
            get { return _ContentGroups; }
            set { _ContentGroups = value; NotifyPropertyChanged("ContentGroups"); }
        }

        /// <summary>
        /// assigns templates to each graphic in a graphic project
        /// based on the templates provided by the product manager
        /// </summary>
        private void ParseProject(GraphicSDK.IProject project)
        {
            // With no project nothing is parsed and the bound collections keep their contents.
            if (project == null)
                return;
            List<SceneModel> scenes = new List<SceneModel>();
            List<ZoneModel> zones = new List<ZoneModel>();
            List<AssetModel> assets = new List<AssetModel>();
            // The template named "background", in any letter case, is the fallback topic for
            // scenes and zones that match nothing; when there is none, those stay empty.
            var background = Manager.Templates.FirstOrDefault(x => x.Name.Equals("background", StringComparison.CurrentCultureIgnoreCase));
            foreach (var graphic in project.Graphics)
            {
                // Graphics whose name starts with "!" are left out of assets, scenes and zones.
                if (graphic.Name.StartsWith("!"))
                    continue;
                if (graphic.IsAsset)
                {
                    AssetModel asset = new AssetModel(graphic);
                    // Assets are collected here and replace the bound collection on the
                    // dispatcher below, as scenes and zones do.
                    assets.Add(asset);
                }
                else
                {
                    // Graphics with the same name in any letter case share one scene. Only the
                    // first such graphic's objects are matched against templates, but every later
                    // graphic still adds that scene's topics to its own zone.
                    SceneModel scene = scenes.FirstOrDefault(x => string.Equals(x.Name, graphic.Name, StringComparison.CurrentCultureIgnoreCase));
                    if (scene == null)
                    {
                        scene = new SceneModel() { Name = graphic.Name, Zone = graphic.Zone };
                        var objectNames = graphic.Objects.Select(x => x.Name).ToList();
                        var childObjectNames = graphic.ChildObjects.Select(x => x.Name).ToList();
                        // Crawl backgrounds skip template matching, so they can only receive the
                        // background fallback.
                        if (!graphic.IsCrawlBackground)
                        {
                            foreach (var template in Manager.Templates)
                            {
                                bool matchesTemplate;
                                if (template.Name == "Query" || template.Name == "Custom") //query based gfx
                                {
                                    // A query-based template matches when any object name starts
                                    // with its first tag's name up to the first dot, ignoring
                                    // case. For example, the tag "Weather.Temp" gives the prefix
                                    // "Weather", which matches an object named "weatherMap". A
                                    // template with no tags never matches.
                                    matchesTemplate = template.Tags.Any() && objectNames.Any(x => x.StartsWith(template.Tags[0].Name.Split('.')[0], true, System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else
                                {
                                    matchesTemplate = template.Tags.Any(x =>
                                    {
                                        // Other templates match when any tag name equals an object
                                        // name with bracketed indices removed, so "Score[2]"
                                        // compares as "Score". Child object names are compared as
                                        // they are, without that stripping. Both comparisons
                                        // ignore case.
                                        bool isMatch = objectNames.FirstOrDefault(y =>  System.Text.RegularExpressions.Regex.Replace(y,@"\[\d+\]", "").Equals(x.Name, StringComparison.InvariantCultureIgnoreCase)) != null;
                                        if (!isMatch)
                                            isMatch = childObjectNames.FirstOrDefault(y => y.Equals(x.Name, StringComparison.InvariantCultureIgnoreCase)) != null;
                                        return isMatch;
                                    });
                                }
                                if (matchesTemplate)
                                    scene.SupportedTopics.Add(template);
                            }
                        }
                        // A scene with no matched template gets the background template, so it
                        // still has at least one topic whenever a background exists.
                        if (scene.SupportedTopics.Count == 0)
                        {
                            if (background != null)
                                scene.SupportedTopics.Add(background); //include background as support for untokenized scenes
                        }
                        scenes.Add(scene);
                    }
                    // Graphics with no zone add nothing to any zone, while their scene is still
                    // kept.
                    if (!string.IsNullOrEmpty(graphic.Zone))
                    {
                        var zone = zones.FirstOrDefault(x => string.Equals(x.Name, graphic.Zone, StringComparison.CurrentCultureIgnoreCase));
                        if (zone == null)
                        {
                            zone = new ZoneModel() { Name = graphic.Zone };
                            zones.Add(zone);
                        }
                        foreach (var topic in scene.SupportedTopics)
                        {
                            // Only topics whose Type is "topic" carry over to a zone, and each is
                            // added once even when several scenes in the zone support it.
                            if (string.Equals(topic.Type, "topic", StringComparison.CurrentCultureIgnoreCase) && !zone.SupportedTopics.Contains(topic))
                                zone.SupportedTopics.Add(topic);
                        }
                    }
                }
            }
            foreach (var zone in zones)
            {
                // A zone with no "topic"-type topics gets the background template as its only
                // topic, when one exists.
                if (zone.SupportedTopics.Count == 0 && background != null)
                {
                    zone.SupportedTopics.Add(background); //set background topic as fallback for zone
                }
            }

            //sort by name
            scenes.Sort(delegate(SceneModel a, SceneModel b)
            {
                // Ordinal comparison is case-sensitive, so "alpha" sorts after "Zeta".
                return string.CompareOrdinal(a.Name, b.Name);
            });
            zones.Sort(delegate(ZoneModel a, ZoneModel b)
            {
                return string.CompareOrdinal(a.Name, b.Name);
            });

            // The collections are cleared and refilled inside one InvokeAction, and Rundowns is
            // emptied without being refilled here.
            InvokeAction(new Action(() =>
            {
                Assets.Clear();
                Scenes.Clear();
                Zones.Clear();
                Rundowns.Clear();
                Assets.AddRange(assets);
                Scenes.AddRange(scenes);
                Zones.AddRange(zones);
            }));
        }

        /// <summary>
        /// Unpublishing first checks that the selected project's group is a permitted key; if so it
        /// deletes the project and reloads the list. The reload reselects, which falls back to the
        /// placeholder once the path is gone. It returns true whatever DeleteProject reports.
        /// </summary>
        public bool Unpublish()
        {
            if (!ContentGroupsDict.ContainsKey(SelectedProject.ContentGroup))
            {
                System.Windows.MessageBox.Show("You do not have permission to remove this project", "Access Denied", System.Windows.MessageBoxButton.OK);
                return false;
            }
            using (GlobalDataInstance di = new GlobalDataInstance())
            {
                // The deletion shares this GlobalDataInstance, while the reload that follows opens
                // its own.
                Data.Access.DeleteProject(di, SelectedProject);
                SetupExistingProjects();
            }
            return true;
        }

        /// <summary>
        /// Publishing needs a project name. When info is null the stored DatabaseInfo supplies the
        /// connection, and the server settings are updated before any instance is opened. It
        /// returns false on a missing name, a denied group or a failed project update, and true
        /// otherwise.
        /// </summary>
        public bool Publish(DatabaseInfo info)
        {
            if (string.IsNullOrEmpty(ProjectName))
            {
                System.Windows.MessageBox.Show("Project Name Required", "Error", System.Windows.MessageBoxButton.OK);
                return false;
            }
            if (info == null)
                info = DatabaseInfo;

            using (Logger log = new Logger("Chameleon.Publish"))
            {
                GlobalDataInstance.UpdateServer(info.Server, info.Port, info.User, info.Password, info.Database, info.Timeout);
                using (GlobalDataInstance di = new GlobalDataInstance())
                {
                    // Permission is checked against SelectedContentGroup, the group being
                    // published to, not against the selected project's current group.
                    if (!ContentGroupsDict.ContainsKey(SelectedContentGroup))
                    {
                        System.Windows.MessageBox.Show("You do not have permission to update this project", "Access Denied", System.Windows.MessageBoxButton.OK);
                        return false;
                    }
                    // The "as int?" cast yields null whenever the query value is not a boxed int,
                    // and that null hub id is passed on to the project.
                    int? hubId = di.QueryValue("SELECT ID FROM sr_users_hub WHERE hub_name=@name", "@name", SelectedContentGroup) as int?;
                    Project project = new Project() { Name = ProjectName, Details = ProjectDetails, PublishedBy = PublishedBy,
                        PublishedFrom = Environment.MachineName, Format = Format, Path = ProjectFilename, HubId = hubId};
                        
                    // The project row must be written first, because its returned id keys the zone
                    // and scene updates; a null id is logged as critical and stops the publish
                    // before any zones, scenes or assets are written.
                    long? projectID = Data.Access.UpdateProject(di, project);
                    if (projectID == null)
                    {
                        ErrorLog.Log(ErrorLogType.Critical, string.Format("Could not update project {0}", project.Name));
                        return false;
                    }
                    int zonesPublished = Data.Access.UpdateZones(di, projectID.Value, this.Zones);
                    int scenesPublished = Data.Access.UpdateScenes(di, projectID.Value, this.Scenes);
                    // Assets are keyed by the project object and the group name instead of the id.
                    int assetsPublished = Data.Access.UpdateAssets(di, project, SelectedContentGroup, this.Assets);

                    StringBuilder sb = new StringBuilder();
                    // The summary lists only the categories that have items, giving published
                    // against total, so a project with no zones, scenes or assets shows an empty
                    // message. ExistingProjects is not reloaded after a publish.
                    if (Zones.Count > 0)
                        sb.AppendFormat("{0} of {1} zones published\n", zonesPublished, Zones.Count);
                    if (Scenes.Count > 0)
                        sb.AppendFormat("{0} of {1} scenes published\n", scenesPublished, Scenes.Count);
                    if (Assets.Count > 0)
                        sb.AppendFormat("{0} of {1} assets published\n", assetsPublished, Assets.Count);
                    System.Windows.MessageBox.Show(sb.ToString(), "Publishing complete", System.Windows.MessageBoxButton.OK);
                }
            }
            return true;
        }

        /// <summary>
        /// The project passed to the constructor is parsed again on the task queue, replacing the
        /// assets, scenes and zones and emptying Rundowns.
        /// </summary>
        public void RefreshProject()
        {
            // The project is re-parsed on the task queue. Assets, scenes and zones are rebuilt.
            QueueTask(new Action(() => { ParseProject(this.Project); }));
        }
    }
}
