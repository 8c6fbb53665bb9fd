using System;
using System.Windows;

namespace PellaRen.Helpers
{
    /// <summary>
    /// Helpers for the WPF views.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Queues action to run on the UI thread, through the application's dispatcher.
        /// </summary>
        internal static void InvokeOnUI(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
