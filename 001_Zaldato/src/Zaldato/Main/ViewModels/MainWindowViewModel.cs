/*
 * Lazily created singleton behind the main window: the constructor is private, Instance builds the
 * object on its first read, and CurrentContent hands out the page to show. The constructor picks
 * the first page once from USE_PHONE_LOGIN; the other fields hold menu, update-check, unread-count
 * and title-bar state.
 */
using Imo.Dispatcher.Base;
using Imo.Dispatcher;
using System;
using Zaldato.Main.Notification;
using Zaldato.Main.Controls.ImoMenuControl;
using Zaldato.Main.Controls.ImoMenuControl.Enums;
using System.Collections.Concurrent;
using Zaldato.Main.Controls.ImoNavigationControl;
using Zaldato.Main.Search;
using System.Windows;
using Zaldato.Main.Helper;
using Zaldato.Main.Updater;
using Zaldato.Main.Views;
using Imo.CommonHelper;
using Zaldato.Main.Views.DevTools;
using System.Windows.Controls;
using Zaldato.Main.ViewModels.NewSignIn;
using Zaldato.Main.Views.NewSignIn;

namespace Zaldato.Main.ViewModels
{
    /// <summary>
    /// 主窗口ViewModel
    /// </summary>
    public class MainWindowViewModel : BaseListViewModel<BasePlug>
    {
        /// <summary>
        /// Lazy's default mode is thread-safe and builds a single instance; page views are created
        /// in the constructor, so the first read of Instance must happen on an STA thread.
        /// </summary>
        private static readonly Lazy<MainWindowViewModel> lazy = new Lazy<MainWindowViewModel>(() => new MainWindowViewModel());
        private object _currentContent;
        private bool isMainPage;
        private bool _menuProfileShow;
        private bool showTipPointMenuCheckUpdate;
        private bool showTipPointMenuImo;
        private bool isCheckingUpdate;
        private int checkingProgress;
        private bool checkUpdatesFailed;
        private int unreadConversationCount;
        private bool showUserProfile;
        private bool showTitleBar;
        private bool hasReportLoginSignInModule;

        /// <summary>
        /// As a constant true, the phone sign-in page is the only page this constructor creates.
        /// </summary>
        private const bool USE_PHONE_LOGIN = true;

        public static MainWindowViewModel Instance => lazy.Value;

        /// <summary>
        /// The main window opens on a sign-in page: the phone number page, or the QR scan page
        /// when phone sign-in is off.
        /// </summary>
        private MainWindowViewModel()
        {
            if (USE_PHONE_LOGIN)
            {
                _currentContent = new SignInWithPhonePageView();
            }
            else
            {
                _currentContent = new SignInWithScanPageView();
            }
        }

        /// <summary>
        /// Read-only, with no change notification here, so readers get the page chosen at
        /// construction.
        /// </summary>
        public object CurrentContent => _currentContent;
    }
}
