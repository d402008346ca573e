/*
 * Holds one published project's details for binding. Each property setter stores the value, then
 * raises a change notification with the property's name, so bound views refresh. ContentGroup is a
 * plain auto-property and notifies nothing.
 */
using NormeVex;
using NormeVex.ViewModel;

namespace Sybefen.Chameleon.ViewModel
{
	/// <summary>
	/// Published Project information
	/// </summary>
	class Project : ModelBase
	{
		#region Properties
		string _Name;
		public string Name
		{
			get { return _Name; }
			set
			{
				_Name = value;
				NotifyPropertyChanged("Name");
			}
		}

		string _Path;
		public string Path
		{
			get { return _Path; }
			set
			{
				_Path = value;
				NotifyPropertyChanged("Path");
			}
		}

		string _Details;
		public string Details
		{
			get { return _Details; }
			set
			{
				_Details = value;
				NotifyPropertyChanged("Details");
			}
		}

		string _PublishedBy;
		public string PublishedBy
		{
			get { return _PublishedBy; }
			set
			{
				_PublishedBy = value;
				NotifyPropertyChanged("PublishedBy");
			}
		}

		string _PublishedFrom;
		public string PublishedFrom
		{
			get { return _PublishedFrom; }
			set
			{
				_PublishedFrom = value;
				NotifyPropertyChanged("PublishedFrom");
			}
		}

		string _Format;
		public string Format
		{
			get { return _Format; }
			set
			{
				_Format = value;
				NotifyPropertyChanged("Format");
			}
		}

		/// <summary>
		/// Null means no hub id is set. Setters never compare against the old value, so assigning
		/// the same value still raises a notification.
		/// </summary>
		int? _hubId = null;
		public int? HubId
		{
			get { return _hubId; }
			set
			{
				_hubId = value;
				NotifyPropertyChanged("HubId");
			}
		}

        public string ContentGroup { get; set; }
		#endregion Properties
	}
}
