using System;

namespace MineRia
{
    /// <summary>
    /// This set of flags control debug log data text - they can support 
    /// compound bit flags such as  ErrorLogType.eDebug | ErrorLogType.eError
    /// </summary>
    [Flags]
    public enum ErrorLogType
    {
        eNone = 0,
        eError = 1 << 0,
        eWarning = 1 << 1,
        eDebug = 1 << 2,
        eInfo = 1 << 3,
        ePerformance = 1 << 4,
        eException = 1 << 5,
        None = eNone,
        Error = eError,
        Warning = eWarning,
        Debug = eDebug,
        Info = eInfo,
        Performance = ePerformance,
        Exception = eException,
        Critical = eError,
        Information = eInfo,
        Verbose = eDebug,
        Detailed = eDebug,
        Development = eDebug,
    };
}
