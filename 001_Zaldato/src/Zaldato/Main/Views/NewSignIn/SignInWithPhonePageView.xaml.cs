/*
 * Partial code-behind of a UserControl page whose only member here is a DispatcherTimer field,
 * which is null until assigned.
 */
using Zaldato.Dispatcher.CommonUserControls;
using Zaldato.Main.Controls.VerifyCodeControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Zaldato.Main.Views.NewSignIn
{
    /// <summary>
    /// SignInWithPhonePageView.xaml 的交互逻辑
    /// </summary>
    public partial class SignInWithPhonePageView : UserControl
    {
        #region Class Members

        /// <summary>
        /// DispatcherTimer ticks run on the UI thread, so tick handlers may touch controls
        /// directly.
        /// </summary>
        private DispatcherTimer phoneNumberTextBoxFocusTimer;

        #endregion
    }
}
