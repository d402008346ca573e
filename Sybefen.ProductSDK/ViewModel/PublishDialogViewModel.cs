using System;
using System.Collections.Generic;
using System.Windows.Controls;
using GarmeDex.WPF.ViewModel;
using Sybefen.GraphicSDK;

namespace Sybefen.ProductSDK.ViewModel
{
    /// <summary>
    /// Publishing one project: the PublishModel handed to the product's PublishControl.
    /// </summary>
    public class PublishDialogViewModel
    {
        public PublishDialogViewModel(IProject project, string filename, string format, DatabaseSettings settings)
        {
            var server = settings.GetCurrentServer();
            PublishModel = new PublishModel()
            {
                Database = new DatabaseInfo() { Server = server.Server, Port = server.Port, User = server.User, Password = server.Password, Database = server.Database, Timeout = server.Timeout },
                Project = project,
                ProjectPath = filename,
                ProjectFormat = format,
                // "Global" is the group of the projects that have no hub.
                ContentGroupsDict = new Dictionary<string, int>() { { "Global", 0 } },
                FlowUser = Environment.UserName
            };
        }

        public PublishModel PublishModel { get; private set; }

        public UserControl PublishControl { get; set; }
    }
}
