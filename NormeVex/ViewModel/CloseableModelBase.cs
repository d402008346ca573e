/*
 * A view model base that asks an optional ICloseable view to confirm or perform closing. With no
 * view attached, confirmation succeeds and RequestClose returns false.
 */
using System.Xml.Serialization;

namespace NormeVex.ViewModel
{
	public abstract class CloseableModelBase : ModelBase
	{
		[XmlIgnore]
		public ICloseable Closeable { get; set; }

		protected bool RequestConfirmClose(string message)
		{
			var closeable = Closeable;

			return (closeable == null) || closeable.ConfirmClose(message);
		}

		protected bool RequestClose(bool? dialogResult = null)
		{
			var closeable = Closeable;

			if (closeable != null)
			{
				if (closeable.IsDialog)
				{
					closeable.DialogResult = dialogResult;
				}
				closeable.Close();
				return true;
			}

			return false;
		}
	}
}
