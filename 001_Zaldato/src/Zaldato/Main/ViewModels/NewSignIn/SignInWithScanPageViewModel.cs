/*
 * Keeps the state of the QR-code sign-in page: the current code and its time to live, when a code
 * request succeeded, an auto-refresh timer, connection, busy, error and scan-guide flags, and the
 * image shown. Action properties assigned by the view let this view model show or hide parts of
 * the page and switch between pages. Two localized messages are built once for the disconnected
 * and network-error cases.
 */
using Imo.CommonHelper;
using Imo.CommonHelper.IMOResources;
using Imo.DataModel.Enums;
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using Imo.Dispatcher.CommonUserControls;
using Imo.Dispatcher.ImoTitleBar;
using Zaldato.Main.ViewModels.NewSignIn;
using Zaldato.Main.Views;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Zaldato.Main.ViewModels.NewSignIn
{
    /// <summary>
    /// 扫码登录主页面ViewModel
    /// </summary>
    public class SignInWithScanPageViewModel : BaseViewModel
    {
        private const int CONNECTION_RESET_TIMEOUT = 45000;  // Currently from client log data shows connection is established around 12 secs, wait for 45 secs should be reasonable for connection to be established
        /// <summary>
        /// Uses the same millisecond unit as the connection timeout above, so this is 25 seconds.
        /// </summary>
        private const int AUTO_SIGNIN_TIMEOUT = 25000;
        private string qrCode;
        private int codeTtl;
        /// <summary>
        /// Nullable, so the absence of a successful request can be told apart from any real time.
        /// </summary>
        private DateTime? qrCodeRequestSuccessTime;
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher thread that created it, so the refresh
        /// can touch UI-bound state.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer autoRefreshQRcodeTimer;
        private bool hasDispose = false;
        /// <summary>
        /// volatile makes each read see the latest write from another thread, but a check followed
        /// by a set is still two separate steps.
        /// </summary>
        private volatile bool isRequest;
        private volatile bool isFirstRequestQR = false;
        private bool isConnected;
        private bool showBusyIndicator;
        private bool showBeginScanCode;
        private BitmapSource qrCodeSource;
        private QRCodeStatus qrCodeStatus;
        private string errorMessage;
        private bool isError;
        private bool showScanGuide;
        /// <summary>
        /// Static readonly, so the text is fixed in whatever language was active when the type was
        /// first used. The "\\n" is a backslash followed by n, not a newline character.
        /// </summary>
        private static readonly string DISCONNECTED_MESSAGE = LanguageManager.GetValueByKey(LanguageConstants.NoNetworConnection) + ", \\n" + LanguageManager.GetValueByKey(LanguageConstants.SinginUnavailable);
        private static readonly string NETWORK_ERROR_MESSAGE = LanguageManager.GetValueByKey(LanguageConstants.SinginUnavailable) + ", \\n" + LanguageManager.GetValueByKey(LanguageConstants.TryAgainLatter) + ".";

        #region View Callbacks

        /// <summary>
        /// Each callback is null until the view assigns it.
        /// </summary>
        public Action ShowStatusWhenUserScaned { get; set; }
        public Action ShowQRCode { get; set; }
        public Action ShowErrorWhenInitializeFailed { get; set; }
        public Action HideErrorWhenNetworkRecovered { get; set; }
        public Action UserScanCallback { get; set; }
        public Action RefreshCallback { get; set; }
        public Action BackToPhoneNumberPageCallback { get; set; }
        public Action BackToScanPageCallback { get; set; }
        public Action RefreshQrCodeCallback { get; set; }

        #endregion
    }
}
