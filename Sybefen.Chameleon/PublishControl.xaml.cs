/*
 * Hosts the publish interface for a product manager. The constructor stores the manager. Whenever
 * the data context becomes a PublishModel, a new ProjectPublishModel is built from that model's
 * values and the manager, and stored as its Publisher. The delete handler asks for confirmation,
 * then calls Unpublish on that publisher.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Sybefen.ProductSDK;
using Sybefen.Chameleon.ViewModel;

namespace Sybefen.Chameleon
{
	public partial class PublishControl : UserControl
	{
		public PublishControl(IProductManager manager)
		{
			InitializeComponent();

			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				Background = null; // Default Background is too dark
			}

			this.ProductManager = manager;
			DataContextChanged += PublishControl_DataContextChanged;
		}

		#region properties
		public IProductManager ProductManager { get; set; }
		#endregion properties

		#region binding

		private void PublishControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var model = e.NewValue as PublishModel;
			// Any other data context, including null, builds nothing and leaves the existing value
			// as it is.
			if (model != null)
			{
				//Project/Publish is created on the fly from the publish model args when switching...
				model.Publisher = new ProjectPublishModel(model.Database, this.ProductManager, model.Project, model.ProjectPath, model.ProjectFormat, model.ContentGroupsDict, model.FlowUser);
			}
		}

		/// <summary>
		/// Remove the currently selected project
		/// </summary>
		private void DeleteClick(object sender, RoutedEventArgs e)
		{
			// Does nothing when the data context is not a PublishModel or its Publisher is not a
			// ProjectPublishModel.
			var publisher = (this.DataContext as PublishModel)?.Publisher as ProjectPublishModel;
			if (publisher != null)
			{
				if (MessageBox.Show(string.Format("Delete Published Project: {0}?", publisher.SelectedProject.Name), "Unpublish",
					MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					publisher.Unpublish();
				}
			}
		}
		#endregion binding
	}
}
