/*
 * A WPF user control for editing the server entries of the FlowSettingsModel assigned to its
 * Settings property. PasswordBox.Password is not a dependency property, so it cannot be bound.
 * Instead, the code copies the selected server's password into passwordBox whenever Settings or
 * the selected server changes, and writes it back when the box loses focus. The Add and Remove
 * handlers edit Settings.Servers and then move the selection. The other three dependency
 * properties only hold values that the host sets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarmeDex.WPF.ViewModel;

namespace GarmeDex.WPF
{
    /// <summary>
    /// Interaction logic for FlowSettingsControl.xaml
    /// </summary>
    public partial class FlowSettingsControl : UserControl
    {
        public FlowSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The change callback makes every reassignment of Settings move the event subscription and
        /// refresh the password box.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
            "Settings", typeof (FlowSettingsModel), typeof (FlowSettingsControl),
            new UIPropertyMetadata(null, OnSettingsChanged));

        public FlowSettingsModel Settings
        {
            get { return (FlowSettingsModel) GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        private static void OnSettingsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as FlowSettingsControl)?.OnSettingsChanged(e);
        }

        /// <summary>
        /// Unsubscribing from the old model comes first; otherwise a replaced model would keep
        /// overwriting the password box and keep this control referenced through its handler.
        /// </summary>
        protected virtual void OnSettingsChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is FlowSettingsModel old)
            {
                old.CurrentServerChanged -= OnCurrentServerChanged;
            }
            // Settings already returns the new value here, the same as e.NewValue.
            if (Settings != null)
            {
                Settings.CurrentServerChanged += OnCurrentServerChanged;
                passwordBox.Password = Settings.CurrentFlowServer == null ? string.Empty : Settings.CurrentFlowServer.Password;
            }
            else
            {
                passwordBox.Password = string.Empty;
            }
        }

        /// <summary>
        /// The model raises this when the selection changes and when any property of the selected
        /// server changes, including its Password.
        /// </summary>
        private void OnCurrentServerChanged(object sender, EventArgs e)
        {
            passwordBox.Password = Settings.CurrentFlowServer == null ? string.Empty : Settings.CurrentFlowServer.Password;
        }

        /// <summary>
        /// No code in this class reads IsCheckingConnection, TestConnectionCommand or
        /// ConnectionStatus; they only store what the host assigns.
        /// </summary>
        public static readonly DependencyProperty IsCheckingConnectionProperty = DependencyProperty.Register("IsCheckingConnection",
            typeof (bool), typeof (FlowSettingsControl), new UIPropertyMetadata(false));

        public bool IsCheckingConnection
        {
            get { return (bool) GetValue(IsCheckingConnectionProperty); }
            set { SetValue(IsCheckingConnectionProperty, value); }
        }

        public static readonly DependencyProperty TestConnectionCommandProperty = DependencyProperty.Register("TestConnectionCommand",
            typeof (ICommand), typeof (FlowSettingsControl), new UIPropertyMetadata(null));

        public ICommand TestConnectionCommand
        {
            get { return (ICommand) GetValue(TestConnectionCommandProperty); }
            set { SetValue(TestConnectionCommandProperty, value); }
        }

        public static readonly DependencyProperty ConnectionStatusProperty = DependencyProperty.Register("ConnectionStatus",
            typeof (string), typeof (FlowSettingsControl), new UIPropertyMetadata(null));

        public string ConnectionStatus
        {
            get { return (string) GetValue(ConnectionStatusProperty); }
            set { SetValue(ConnectionStatusProperty, value); }
        }

        #region Event Handlers

        /// <summary>
        /// The password reaches the model only on focus loss, not per keystroke. Writing it raises
        /// CurrentServerChanged, which reloads the box from the decrypted value. With no server
        /// selected, the typed text stays only in the box.
        /// </summary>
        private void passwordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Settings?.CurrentFlowServer != null)
            {
                Settings.CurrentFlowServer.Password = passwordBox.Password;
            }
        }

        /// <summary>
        /// Repeated adds create several servers named "New Server". Selecting the new entry raises
        /// CurrentServerChanged, and because the entry has no password, the box is cleared.
        /// </summary>
        private void AddServer(object sender, RoutedEventArgs e)
        {
            if (Settings == null) return;
            var newServer = new FlowServerSettingsModel(new FlowServerSettings {Name = "New Server"});
            Settings.Servers.Add(newServer);
            Settings.CurrentFlowServer = newServer;
        }

        private void RemoveServer(object sender, RoutedEventArgs e)
        {
            if (Settings?.CurrentFlowServer == null) return;
            var cidx = Settings.Servers.IndexOf(Settings.CurrentFlowServer);
            if (cidx < 0) return;
            Settings.Servers.RemoveAt(cidx);
            // The selection stays at the same index, or moves to the last entry. Example with 3
            // servers: removing index 2 leaves 2, and Math.Min(2, 1) selects index 1. Removing
            // index 0 selects the former second entry. An emptied list leaves no selection.
            Settings.CurrentFlowServer = Settings.Servers.Count == 0 ? null : Settings.Servers[Math.Min(cidx, Settings.Servers.Count-1)];
        }
        #endregion

    }
}
