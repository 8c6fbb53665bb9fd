using Imo.Dispatcher.Base;
using Imo.Dispatcher;
using System;
using Imo.Dispatcher.CommonHelper;
using Zaldato.Main.Notification;
using log4net;
using Zaldato.Main.Authority;
using Imo.Dispatcher.Mailbox;
using DispatchProcessor.Services;
using DispatchProcessor;
using Zaldato.Main.Controls.ImoMenuControl;
using Zaldato.Main.Controls.ImoMenuControl.Enums;
using System.Collections.Concurrent;
using DispatchProcessor.Utility;
using Zaldato.Main.Controls.ImoNavigationControl;
using Zaldato.Main.Search;
using log4net.Repository.Hierarchy;
using DispatchProcessor.Modules.System.Workers.Instruction;
using DispatchProcessor.Modules.System.Environment.General;
using System.Windows;
using Imo.CommonHelper.LogHelpers;
using log4net.Appender;
using Zaldato.Main.Helper;
using Zaldato.Main.Updater;
using Zaldato.Main.Views;
using DispatchProcessor.Modules.System.Logging.APP;
using Imo.CommonHelper;
using DispatchProcessor.Modules.System.Environment.SignIn;
using DispatchProcessor.Modules.Infrastructure.Instruction;
using Zaldato.Main.Views.DevTools;
using DispatchProcessor.Modules;
using DispatchProcessor.Modules.Infrastructure.Contract;
using static DispatchProcessor.Modules.System.Environment.SignIn.SignInService;
using System.Windows.Controls;
using Zaldato.Main.ViewModels.NewSignIn;
using static Imo.Dispatcher.Views.GradientRing;
using DispatchProcessor.Modules.System.Environment.Core;

namespace Zaldato.Main.ViewModels
{
    /// <summary>
    /// 主窗口ViewModel
    /// </summary>
    public class MainWindowViewModel : BaseListViewModel<BasePlug>
    {
        /// <summary>
        /// A single instance per process, created lazily in a thread-safe way.
        /// </summary>
        private static readonly Lazy<MainWindowViewModel> lazy = new Lazy<MainWindowViewModel>(() => new MainWindowViewModel());
        /// <summary>
        /// The page currently shown in the main window.
        /// </summary>
        private object _currentContent;
        /// <summary>
        /// True once the main page, rather than a sign-in page, is displayed.
        /// </summary>
        private bool isMainPage;
        private bool _menuProfileShow;
        private bool showTipPointMenuCheckUpdate;
        private bool showTipPointMenuImo;
        private bool isCheckingUpdate;
        /// <summary>
        /// Update download progress, used for the progress indicator.
        /// </summary>
        private int checkingProgress;
        private bool checkUpdatesFailed;
        /// <summary>
        /// Number of conversations with unread messages, used for the badge and the tray.
        /// </summary>
        private int unreadConversationCount;
        private bool showUserProfile;
        private bool showTitleBar;
        /// <summary>
        /// Ensures the sign-in module is reported only once.
        /// </summary>
        private bool hasReportLoginSignInModule;

        /// <summary>
        /// A compile-time constant, so the branch that is not taken is never compiled in.
        /// </summary>
        private const bool USE_PHONE_LOGIN = true;
    }
}
