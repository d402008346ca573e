using System;
using System.Diagnostics;
using MineRia;

namespace NormeVex
{
    /// <summary>
    /// Times a block; on dispose the elapsed time is logged when it is over the threshold.
    /// </summary>
    public class FunctionTimer : IDisposable
    {
        private readonly string _name;
        private readonly long _milliseconds;
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public FunctionTimer(string name) : this(name, 0)
        {
        }

        public FunctionTimer(string name, long milliseconds)
        {
            _name = name;
            _milliseconds = milliseconds;
        }

        public void Dispose()
        {
            _watch.Stop();
            if (_watch.ElapsedMilliseconds > _milliseconds)
                ErrorLog.Log(ErrorLogType.Performance, _name, string.Format("took {0} ms", _watch.ElapsedMilliseconds));
        }
    }
}
