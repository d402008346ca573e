/*
 * Main view model that lists XPression projects from a graphic manager and publishes the selected
 * project through a PublishDialogViewModel. The constructor wires the commands, takes the publish
 * control from a product manager, and finally queues Init. Init loads the settings, creates the
 * graphic manager and fills the project list through RefreshDatabase. Each change of
 * SelectedProject rebuilds PublisherModel and rebinds the shared publish control to it, and
 * DoPublish then works through that model. Settings and GraphicManager stay null until Init has
 * run.
 */
using Sybefen.GraphicSDK;
using Sybefen.ProductSDK;
using Sybefen.ProductSDK.ViewModel;
using Sybefen.XPression;
using MineRia;
using Microsoft.Win32;
using NormeVex;
using NormeVex.Collections;
using NormeVex.ViewModel;
using SuperTicker.Gears.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace SuperTicker.Gears.ViewModel {
    class MainViewModel : ModelBase {

        UserControl _PublishControl;
        PublishDialogViewModel _PublishContext;
        bool _IsBusy;
        string _ProgressText;
        IProject _SelectedProject;

        public MainViewModel() {
            Projects = new ObservableCollection<IProject>();

            LoadProjectCommand =
                new DelegateCommand((o) =>
                    {
                        AddProject();
                    });
            
            var mgr = new Sybefen.Chameleon.ProductManager();
            mgr.LoadTemplates();
            this.PublishControl = mgr.GetPublishControl();

            ShowAboutCommand =
                new DelegateCommand((x)=>
                {
                    var frm = new MineRia.FormAbout();
                    frm.ShowInTaskbar = false;
                    frm.ShowDialog();
                });

            OpenLogCommand =
                new DelegateCommand((x) =>
                {
                    ErrorLog.ShowCurrentLog();
                });

            ContactSupportCommand =
                new DelegateCommand((x) =>
                {
                    Utilities.StartProcessContactUs();
                });


            PublishProjectCommand =
                new DelegateCommand((x) =>
                {
                    DoPublish();
                });

            // Queued last. AddProject, RefreshDatabase and project selection all use Settings or
            // GraphicManager, which exist only once Init has run.
            QueueTask(Init);

        }

        private void Init()
        {
            // SettingsModel replaces null loaded data with a new Settings and seeds default
            // database settings when they are missing.
            this.Settings = new SettingsModel(SettingsManager<Settings>.LoadSettings(true));
            GraphicManager = new XPRGraphicManager();
            RefreshDatabase();
        }

        public IGraphicManager GraphicManager { get; set; }
        public SettingsModel Settings { get; set; }

        public UserControl PublishControl {
            get { return _PublishControl; }
            set { _PublishControl = value; NotifyPropertyChanged(); }
        }

        public PublishDialogViewModel PublishContext {
            get { return _PublishContext; }
            set { _PublishContext = value; NotifyPropertyChanged(); }
        }

        public bool IsBusy
        {
            get { return _IsBusy; }
            set { _IsBusy = value; NotifyPropertyChanged(); }
        }

        public string ProgressText
        {
            get {return _ProgressText;}
            set {_ProgressText = value; NotifyPropertyChanged();}
        }

        public ObservableCollection<IProject> Projects { get; private set; }

        public IProject SelectedProject {
            get { return _SelectedProject; }
            set {
                _SelectedProject = value;
                NotifyPropertyChanged();
                // Only a non-null project is logged. The rebuild below runs even for null, passing
                // a null project and a null filename.
                if (value != null) {
                    ErrorLog.Log( ErrorLogType.Information, String.Format("Reading project: {0}", value.Name));
                }
                // Exceptions are logged, not rethrown. If the constructor throws, the previous
                // PublisherModel stays in place.
                InvokeAction(() =>
                {
                    try {
                        this.PublisherModel = new PublishDialogViewModel(
                                value,
                                value?.Filename,
                                ProductCodes.SuperTicker_3_0,
                                this.Settings.DatabaseSettings.BackingStore
                            );
                        // The one publish control created in the constructor is reused for every
                        // project; only its DataContext moves to the new PublishModel.
                        this.PublisherModel.PublishControl = this.PublishControl;
                        this.PublisherModel.PublishControl.DataContext = this.PublisherModel.PublishModel;
                    } catch (Exception ex) {
                        ErrorLog.Log("SelectedProject.set", ex);
                    }
                });
            }
        }
        PublishDialogViewModel PublisherModel { get; set; }

        public ICommand LoadProjectCommand { get; set; }

        public ICommand DatabaseConfigCommand { get; set; }
        public ICommand OpenLogCommand { get; set; }
        public ICommand ContactSupportCommand { get; set; }

        public ICommand ShowAboutCommand { get; set; }

        public ICommand PublishProjectCommand { get; set; }

        /// <summary>
        /// Reloads the project list and reselects by name. The first project whose name matches the
        /// previous selection, ignoring case, is chosen. For example, a previous selection "News"
        /// is matched by a reloaded "news". With no previous selection the predicate is always
        /// true, so the first project is picked. If nothing matches, SelectedProject becomes null.
        /// </summary>
        public void RefreshDatabase() {
            InvokeAction(() =>
            {
                string lastSelection = null;
                if (this.SelectedProject != null) {
                    lastSelection = this.SelectedProject.Name;
                }

                this.Projects.Clear();
                this.Projects.AddRange(this.GraphicManager.Projects);
                this.SelectedProject =
                    this.Projects.FirstOrDefault(x => lastSelection == null || String.Equals(x.Name, lastSelection, StringComparison.CurrentCultureIgnoreCase));
            });
        }

        /// <summary>
        /// Loads a single chosen file, appends it to the list and selects it. Selecting it rebuilds
        /// the publisher model.
        /// </summary>
        public void AddProject() {

            var dlg = new OpenFileDialog();
            dlg.Multiselect = false;
            dlg.Filter = "XPression Files|*.xpf;*.xpp|All Files|*.*";
            if (dlg.ShowDialog() == true) {
                var project = this.GraphicManager.LoadProject(dlg.FileName, true);
                this.Projects.Add(project);
                this.SelectedProject = project;
            }
        }

        /// <summary>
        /// Returns without doing anything unless both a publisher model and a selected project
        /// exist.
        /// </summary>
        public async void DoPublish() {
            if (this.PublisherModel != null && this.SelectedProject != null) {
                try {
                    // For example, project "Scores" and current server "localhost" give
                    // "Publishing Scores to localhost...".
                    this.ProgressText = "Publishing {0} to {1}...".Format(this.SelectedProject.Name, Settings.DatabaseSettings.BackingStore.CurrentServerName);
                    this.IsBusy = true;
                    this.PublisherModel.PublishModel.Publisher.Publish(null);
                    // Publish runs synchronously above. The delay keeps the busy state on for two
                    // more seconds before finally clears it.
                    await Task.Delay(2000);
                } catch (Exception ex) {
                    ErrorLog.Log("DoPublish", ex);
                } finally {
                    this.IsBusy = false;
                }
            }
        }

    }
}
