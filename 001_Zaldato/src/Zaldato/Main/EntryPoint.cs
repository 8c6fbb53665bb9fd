using Imo.CommonHelper;
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using Zaldato.Main;
using Zaldato.Main.Helper;
using Zaldato.Main.Views;
using System;
using System.Diagnostics;
using System.Windows;

namespace Zaldato.Main
{
    /// <summary>
    /// 程序入口点
    /// </summary>
    public class EntryPoint
    {
        /// <summary>
        /// Wait limit for the parent process during a restart: 5000 ms, which is 5 s.
        /// </summary>
        private const int RestartParentWaitTimeoutMilliseconds = 5000;

        /// <summary>
        /// On a restart the old process passes its id, and it is given time to exit before this
        /// instance runs. Then the single-instance host starts the App.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg.StartsWith(AppHelper.RestartParentPidArgumentPrefix, StringComparison.Ordinal)
                    && int.TryParse(arg.Substring(AppHelper.RestartParentPidArgumentPrefix.Length), out int parentPid))
                {
                    try
                    {
                        using (Process parent = Process.GetProcessById(parentPid))
                        {
                            parent.WaitForExit(RestartParentWaitTimeoutMilliseconds);
                        }
                    }
                    catch (ArgumentException)
                    {
                        // The parent process has already exited.
                    }
                }
            }

            new SingleInstanceAppWrpper().Run(args);
        }
    }

}
