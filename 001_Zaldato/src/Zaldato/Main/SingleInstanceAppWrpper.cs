using Microsoft.VisualBasic.ApplicationServices;

namespace Zaldato.Main
{
    /// <summary>
    /// 单实例应用程序包装
    /// </summary>
    internal class SingleInstanceAppWrpper : WindowsFormsApplicationBase
    {
        /// <summary>
        /// The WPF App instance that this Windows Forms single-instance wrapper hosts.
        /// </summary>
        private App _app;

        public SingleInstanceAppWrpper()
        {
            IsSingleInstance = true;
        }

        /// <summary>
        /// Runs the WPF App on this thread; returning false keeps the base class from starting a
        /// Windows Forms message loop of its own.
        /// </summary>
        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            _app = new App();
            _app.InitializeComponent();
            _app.Run();
            return false;
        }

        /// <summary>
        /// A second start of the program brings the running main window to the front.
        /// </summary>
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            _app.Dispatcher.Invoke(() =>
            {
                var window = _app.MainWindow;
                if (window.WindowState == System.Windows.WindowState.Minimized)
                {
                    window.WindowState = System.Windows.WindowState.Normal;
                }
                window.Show();
                window.Activate();
            });
        }
    }
}
