/*
 * Code-behind for a WPF UserControl whose constructor only builds the visual tree declared in its
 * XAML markup.
 */
using Zaldato.DataModel.Enums;
using Zaldato.Main.ViewModels.SignIn;
using System.Windows;
using System.Windows.Controls;

namespace Zaldato.Main.Views.SignIn
{
    /// <summary>
    /// NewSignInWithScanCodePage.xaml 的交互逻辑
    /// </summary>
    public partial class NewSignInWithScanCodePage : UserControl
    {
        private NewSignInWithScanCodeViewModel viewModel;

        public NewSignInWithScanCodePage()
        {
            // Must run first, so elements named in the XAML exist before any code uses them.
            InitializeComponent();
        }
    }
}
