/*
 * Window showing sign-in help; the constructor loads its XAML.
 */
using Imo.CommonHelper.IMOResources;
using Imo.Dispatcher.ImoTitleBar;
using System.Windows;
using System.Windows.Controls;

namespace Zaldato.Main.Views
{
    /// <summary>
    /// SignInHelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SignInHelpWindow : Window
    {
        public SignInHelpWindow()
        {
            InitializeComponent();
        }
    }
}
