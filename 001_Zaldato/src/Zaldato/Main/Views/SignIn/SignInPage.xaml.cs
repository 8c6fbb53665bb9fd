/*
 * Code-behind for the sign-in page: its constructor only calls InitializeComponent to build the UI
 * declared in XAML.
 */
using Zaldato.Dispatcher;
using System.Windows.Controls;
using Zaldato.Main.ViewModels.SignIn;
using System.Windows;
using NLog;

namespace Zaldato.Main.Views.SignIn
{
    /// <summary>
    /// SignInPage.xaml 的交互逻辑
    /// </summary>
    public partial class SignInPage : UserControl
    {
        public SignInPage()
        {
            InitializeComponent();
        }
    }
}
