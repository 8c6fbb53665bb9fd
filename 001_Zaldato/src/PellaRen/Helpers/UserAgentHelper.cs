using System.Reflection;

namespace PellaRen.Helpers
{
    /// <summary>
    /// The User-Agent the client sends with its downloads.
    /// </summary>
    internal static class UserAgentHelper
    {
        private static readonly string userAgent = BuildUA();

        /// <summary>
        /// The client's name and version, e.g. "PellaRen/1.0.0.0".
        /// </summary>
        internal static string GetUA()
        {
            return userAgent;
        }

        private static string BuildUA()
        {
            AssemblyName name = typeof(UserAgentHelper).Assembly.GetName();
            return name.Name + "/" + name.Version;
        }
    }
}
