/*
 * Window showing registration help; the constructor loads its XAML.
 */
using Imo.Dispatcher.ImoTitleBar;
using System.Windows;

namespace Zaldato.Main.Views;

/// <summary>
/// RegisterHelpWindow.xaml 的交互逻辑
/// </summary>
public partial class RegisterHelpWindow : Window
{
    public RegisterHelpWindow()
    {
        InitializeComponent();
    }
}
