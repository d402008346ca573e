namespace NormeVex.ViewModel {

    /// <summary>
    /// ViewModel interface for any view that can close on command, i.e. a dialog window
    /// </summary>
    public interface ICloseable {

        /// <summary>
        /// Tells whether this view is shown as a dialog, which setting DialogResult requires.
        /// </summary>
        bool IsDialog { get; }

        /// <summary>
        /// Gets or sets the result of a dialog - must be a dialog
        /// </summary>
        bool? DialogResult { get; set; }

        /// <summary>
        /// Confirms the close of a view will not loose anything important
        /// </summary>
        /// <param name="message">The message to display if discarding is an issue (not used if there are no concerns)</param>
        /// <returns>true if the view may close</returns>
        bool ConfirmClose(string message);

        /// <summary>
        /// Closes this view.
        /// </summary>
        void Close();
    }
}
