using System;
using System.Runtime.CompilerServices;
using MineRia;

namespace NormeVex
{
    /// <summary>
    /// Writes a named section's messages through the ErrorLog.
    /// </summary>
    public class Logger : IDisposable
    {
        private readonly string _name;

        /// <summary>
        /// CallerMemberName fills in the calling member, so new Logger() inside Load is named
        /// "Load". Dispose does nothing.
        /// </summary>
        public Logger([CallerMemberName] string name = null)
        {
            _name = name;
        }

        public void Info(string format, params object[] args)
        {
            // The text is always parsed as a format string, so a literal brace in it throws
            // FormatException.
            ErrorLog.Log(ErrorLogType.Info, _name, string.Format(format, args));
        }

        public void Error(string message)
        {
            ErrorLog.Log(ErrorLogType.Error, _name, message);
        }

        public void Exception(Exception ex)
        {
            ErrorLog.Log(_name, ex);
        }

        public void Dispose()
        {
        }
    }
}
