using NLog;
using System;
using System.IO;
using System.Threading.Tasks;

namespace PellaRen.Helpers
{
    /// <summary>
    /// File system work kept off the UI thread.
    /// </summary>
    internal static class FSUtils
    {
        private static readonly Logger log = LogManager.GetLogger(nameof(FSUtils));

        /// <summary>
        /// Writes data to path on a pool thread, replacing any file there, then calls onDone on
        /// that thread. A failed write is logged and onDone is not called.
        /// </summary>
        internal static void WriteFileAsync(string path, byte[] data, Action onDone)
        {
            Task.Run(() =>
            {
                try
                {
                    File.WriteAllBytes(path, data);
                }
                catch (Exception ex)
                {
                    log.Error(ex, "Error writing file " + path);
                    return;
                }
                onDone();
            });
        }
    }
}
