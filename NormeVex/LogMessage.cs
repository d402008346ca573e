namespace NormeVex {

    /// <summary>
    /// Delegate used for log messages
    /// </summary>
    public delegate void LogMessage(string message);
}
