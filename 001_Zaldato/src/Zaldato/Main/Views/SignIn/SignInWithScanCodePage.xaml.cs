/*
 * WPF user control that only declares two dispatcher timers, a string field and three image
 * elements.
 */
using System.Windows.Controls;
using System.Windows.Threading;

namespace Zaldato.Main.Views.SignIn
{
  public class SignInWithScanCodePage : UserControl
  {
    /// <summary>
    /// DispatcherTimer ticks run on the UI thread, so tick handlers can touch these images
    /// directly.
    /// </summary>
    protected DispatcherTimer autoRefreshQRcodeTimer;
    protected DispatcherTimer scanSuccessTimer;
    private string qrCode;
    internal Image QRcode;
    internal Image imoUserProfile;
    internal Image imoUserProfileTwo;
  }
}
