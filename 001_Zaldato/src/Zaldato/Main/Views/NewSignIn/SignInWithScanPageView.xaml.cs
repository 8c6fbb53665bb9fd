using Zaldato.Main.ViewModels.NewSignIn;
using System.Windows;
using System.Windows.Controls;

namespace Zaldato.Main.Views.NewSignIn
{
    /// <summary>
    /// SignInWithScanPageView.xaml 的交互逻辑
    /// </summary>
    public partial class SignInWithScanPageView : UserControl
    {
        #region Constructor

        public SignInWithScanPageView()
        {
            InitializeComponent();

            // Every view-model callback points back at a method of this view, so the view model
            // drives QR display, status and page switching through the view.
            viewModel = new SignInWithScanPageViewModel()
            {
                ShowStatusWhenUserScaned = ShowStatusWhenUserScaned,
                ShowQRCode = ShowQRCode,
                ShowErrorWhenInitializeFailed = ShowErrorWhenInitializeFailed,
                HideErrorWhenNetworkRecovered = HideErrorWhenNetworkRecovered,
                UserScanCallback = SetupStatusUserScaned,
                RefreshCallback = SetupStatusSwitch,
                BackToPhoneNumberPageCallback = BackToPhoneNumberPage,
                BackToScanPageCallback = BackToScanPage,
                RefreshQrCodeCallback = RefreshQrCode
            };

            // Set after the callbacks are wired so bindings see a fully configured view model.
            DataContext = viewModel;

            // 首次运行 Zaldato 时，SvgViewboxEx 控件的初始构造早且慢于 ZaldatoMainWindow 构造完成，
            // 导致首次构造时（IceUri 尚未实始化）重复使用了在 ZaldatoServer.NewIceUsedUri 设置的一个断开（已关闭）的连接，
            // 而下一次构造时 ZaldatoMainWindow 构造完成（IceUri 已实始化），直接使用新连接则正常
            // 故增加下面的代码，手动再次刷新 ImageUrl
            Loaded += (sender, e) => phoneLoginPage.SetImageUri();
        }

        #endregion

        #region View Model Callbacks

        // The page holds only phoneLoginPage, which shows the QR code image; it has no status,
        // error or page-switching elements of its own, so these callbacks change nothing here.
        private void ShowStatusWhenUserScaned() { }

        private void ShowQRCode() { }

        private void ShowErrorWhenInitializeFailed() { }

        private void HideErrorWhenNetworkRecovered() { }

        private void SetupStatusUserScaned() { }

        private void SetupStatusSwitch() { }

        private void BackToPhoneNumberPage() { }

        private void BackToScanPage() { }

        /// <summary>
        /// Loads the QR code image again.
        /// </summary>
        private void RefreshQrCode()
        {
            phoneLoginPage.SetImageUri();
        }

        #endregion

        #region Class Members

        SignInWithScanPageViewModel viewModel;

        #endregion
    }
}
