using Dispatcher.Interfaces;
using DispatchProcessor;
using DispatchProcessor.Model;
using DispatchProcessor.Modules.System.Environment.General;
using DispatchProcessor.Modules.System.Logging.Network;
using DispatchProcessor.Modules.System.Networking.Connection;
using DispatchProcessor.Modules.System.Networking.Connection.IPv4;
using DispatchProcessor.Modules.System.Networking.ChannelNetwork;
using DispatchProcessor.Modules.System.Networking.Connection.IPv6;
using Imo.CommonHelper;
using Imo.CommonHelper.LogHelpers;
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using Imo.Dispatcher.CommonHelper;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Imo.Dispatcher.Media;
using Microsoft.WindowsAPICodePack.Dialogs;
using Zaldato.Main.Views;
using Imo.AppCenterHelper;
using Zaldato.Main.Search;
using DispatchProcessor.Services;
using Zaldato.Main.Updater;
using DispatchProcessor.Modules.System.Workers.Instruction;
using DispatchProcessor.Utility;
using DispatchProcessor.Modules.Infrastructure.Instruction;
using Zaldato.Main.Controls.ImoMenuControl.Enums;
using Zaldato.Main.ViewModels;
using Imo.Dispatcher.Mailbox;
using Zaldato.Main.Notification;
using System.Windows.Forms;
using DispatchProcessor.Modules.System.Pipe;
using Zaldato.Main.Controls.VerifyCodeControl;
using static DispatchProcessor.Modules.System.Workers.ImoSimpleWorker;
using DispatchProcessor.Modules.Infrastructure.Contract;
using Dispatcher.Interfaces.Modules.System.Workers;
using ImoEmojiInfoManager;
using Imo.CommonHelper.Invokes;
using System.Runtime.Remoting.Contexts;
using DispatchProcessor.Modules.System.Environment.ProductFunction;
using ImoEmojiInfoManager.EmojiInfo;
using Xabe.FFmpeg.Downloader;
using log4net;
using Zaldato.Main.Helper;
using System.Windows.Interop;

namespace Zaldato.Main
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set once the taskbar jump list has been built, so it is not built again.
        /// </summary>
        private bool jumpListInitialized;
        /// <summary>
        /// Marks that window startup has begun.
        /// </summary>
        private bool initStart;
        /// <summary>
        /// Set when the window is being shown from the tray icon.
        /// </summary>
        private bool showFromTrayIcon;
        /// <summary>
        /// Set when the window is being restored from the tray rather than opened fresh.
        /// </summary>
        private bool restoreFromTray;
        /// <summary>
        /// Windows Forms tray icon used next to the WPF window.
        /// </summary>
        private NotifyIcon trayIcon;
    }
}
