using System.Collections.Generic;
using NormeVex.ViewModel;
using Sybefen.GraphicSDK;

namespace Sybefen.ProductSDK
{
    /// <summary>
    /// The database a project is published to.
    /// </summary>
    public class DatabaseInfo
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Database { get; set; }
        public int Timeout { get; set; }
    }

    public interface IPublisher
    {
        bool Publish(DatabaseInfo info);
    }

    /// <summary>
    /// What a product's publish control gets as its DataContext; the control sets Publisher.
    /// </summary>
    public class PublishModel : ModelBase
    {
        IPublisher _Publisher;

        public DatabaseInfo Database { get; set; }
        public IProject Project { get; set; }
        public string ProjectPath { get; set; }
        public string ProjectFormat { get; set; }
        public Dictionary<string, int> ContentGroupsDict { get; set; }
        public string FlowUser { get; set; }

        public IPublisher Publisher
        {
            get { return _Publisher; }
            set { _Publisher = value; NotifyPropertyChanged(); }
        }
    }
}
