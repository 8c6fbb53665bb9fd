/*
 * Holds the state of a QR-code sign-in screen: the code string and its time-to-live, a
 * DispatcherTimer for refreshing it, the rendered bitmap, a photo URL, the code status, and flags
 * that pick which state the view shows. Two of its status messages are loaded from resources and
 * one is a fixed literal.
 */
using Zaldato.DataModel.Enums;
using Zaldato.Dispatcher.Base;
using Zaldato.Language;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Zaldato.Main.ViewModels.SignIn
{
    public class NewSignInWithScanCodeViewModel : BaseViewModel
    {
        private static readonly string DISCONNECTED_MESSAGE = "Connecting...";

        /// <summary>
        /// The ?. lookup yields null rather than throwing during static initialization when
        /// ResourceManager is null; NETWORK_ERROR_MESSAGE below works the same way.
        /// </summary>
        private static readonly string DISPATCHER_RESET_MESSAGE =
            ResStr.ResourceManager?.GetString(nameof(ResStr.String1448));

        private static readonly string NETWORK_ERROR_MESSAGE =
            ResStr.ResourceManager?.GetString(nameof(ResStr.UserOnlineStatusError));

        private static readonly int CONNECTION_RESET_TIMEOUT = 5000;

        private string qrCode;
        private int codeTtl;
        private DispatcherTimer autoRefreshQRcodeTimer;
        private bool hasDispose;
        private bool isConnected = false;
        private bool showLogInProcessByScan;
        private bool showLogInProcessByCookie;
        private bool showBeginScanCode = false;
        private bool showScanSuccess = false;
        private string photoUrl;
        private BitmapSource qrCodeSource;
        private QRCodeStatus qrCodeStatus;
        private bool showRefreshing;
        private bool showTryAgain;
        /// <summary>
        /// Of the show* flags, only this one starts true; the others start false.
        /// </summary>
        private bool showDefault = true;
        private string errorMessage;
        private bool isError;
    }
}
