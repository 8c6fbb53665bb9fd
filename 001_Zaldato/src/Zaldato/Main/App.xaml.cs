/*
 * Starts the WPF application: it hooks handlers for unhandled exceptions from any thread and from
 * the UI dispatcher, records the running App in RepairDllHelper, then opens the main window.
 * Without a debugger attached, a non-UI exception is passed to ExecptionExtend.HandleException,
 * and the process then ends with code 0 only when the runtime reports it as terminating. A UI
 * exception is handled the same way and then marked handled, so the app keeps running.
 */
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using Zaldato.Main.Helper;
using System;
using System.Diagnostics;
using System.Windows;

namespace Zaldato.Main
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Hooks the exception handlers first, then shows the main window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Subscribed before base.OnStartup, so exceptions from Startup handlers,
            // CheckRepairDll or MainWindow construction still reach these handlers.
            AppDomain.CurrentDomain.UnhandledException += ExceptionHandle;
            DispatcherUnhandledException += ExceptionGuiHandle;
            base.OnStartup(e);
            CheckRepairDll();
            new MainWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }

        private static void CheckRepairDll()
        {
            // Application.Current is this App once it is constructed, so the cast normally yields
            // this object; on failure the message only goes to debug output and startup continues.
            try
            {
                // 判断App是否初始化完成
                RepairDllHelper.RetryApp = Application.Current as App;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 非GUI线程异常包括异步线程抛出的异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ExceptionHandle(object sender, UnhandledExceptionEventArgs e)
        {
            if (!Debugger.IsAttached)
            {
                if (e.IsTerminating)
                {
                    // The as-cast yields null when the thrown object is not an Exception, and that
                    // null is passed on as is.
                    var exception = e.ExceptionObject as Exception;
                    ExecptionExtend.HandleException(exception);
                    Environment.Exit(0);
                }
                else
                {
                    var exception = e.ExceptionObject as Exception;
                    ExecptionExtend.HandleException(exception);
                }
            }
            else
            {
                // With a debugger attached nothing is logged and the process exits at once with
                // code 0.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// GUI线程异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ExceptionGuiHandle(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (!Debugger.IsAttached)
            {
                ExecptionExtend.HandleException(e.Exception);
                // Setting Handled keeps the dispatcher running instead of ending the app; with a
                // debugger attached it stays false.
                e.Handled = true;
            }
        }
    }
}
