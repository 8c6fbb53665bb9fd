using NLog;
using System;

namespace Zaldato.Main.Helper
{
    /// <summary>
    /// Reports the exceptions that reach the App's unhandled-exception handlers.
    /// </summary>
    internal static class ExecptionExtend
    {
        private static readonly Logger log = LogManager.GetLogger(nameof(ExecptionExtend));

        /// <summary>
        /// Logs an exception the first time it is seen; AppHelper.ExceptionDic counts the repeats,
        /// which are not logged again. Null stands for a thrown object that is not an Exception.
        /// </summary>
        internal static void HandleException(Exception exception)
        {
            string key = exception?.ToString() ?? string.Empty;
            if (AppHelper.ExceptionDic.AddOrUpdate(key, 1, (k, count) => count + 1) > 1)
            {
                return;
            }
            log.Error(exception, "Unhandled exception");
        }
    }
}
