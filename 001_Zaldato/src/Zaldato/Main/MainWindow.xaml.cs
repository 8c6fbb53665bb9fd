/*
 * Main window code-behind: after loading its XAML, it shows the page held by
 * MainWindowViewModel.Instance, and that first read creates the singleton.
 */
using Imo.CommonHelper;
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Zaldato.Main.Views;
using Zaldato.Main.Search;
using Zaldato.Main.Updater;
using Zaldato.Main.Controls.ImoMenuControl.Enums;
using Zaldato.Main.ViewModels;
using Zaldato.Main.Notification;
using System.Windows.Forms;
using Zaldato.Main.Controls.VerifyCodeControl;
using System.Runtime.Remoting.Contexts;
using Zaldato.Main.Helper;
using System.Windows.Interop;

namespace Zaldato.Main
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private bool jumpListInitialized;
        private bool initStart;
        private bool showFromTrayIcon;
        private bool restoreFromTray;
        private NotifyIcon trayIcon;

        public MainWindow()
        {
            InitializeComponent();
            // mainContent exists only after InitializeComponent, so this line must follow it;
            // CurrentContent is copied once here, not bound.
            mainContent.Content = MainWindowViewModel.Instance.CurrentContent;
        }
    }
}
