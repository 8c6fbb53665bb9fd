using NLog;

namespace PellaRen.Managers
{
    /// <summary>
    /// Writes usage events to the log.
    /// </summary>
    internal class MonitorLog
    {
        private static readonly Logger log = LogManager.GetLogger(typeof(MonitorLog).Name);

        public void LogWithSource(string category, string eventName, string source)
        {
            log.Info("{0} {1} source={2}", category, eventName, source);
        }
    }
}
