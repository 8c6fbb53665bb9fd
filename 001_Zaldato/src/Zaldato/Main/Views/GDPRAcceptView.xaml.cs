/*
 * Window asking the user to accept the GDPR terms; acceptClicked starts false.
 */
using Imo.Dispatcher.CommonUserControls;
using Imo.Dispatcher.ImoTitleBar;
using System.Windows;

namespace Zaldato.Main.Views;

/// <summary>
/// GDPRAcceptView.xaml 的交互逻辑
/// </summary>
public partial class GDPRAcceptView : Window
{
    bool acceptClicked = false;

    public GDPRAcceptView()
    {
        InitializeComponent();
    }
}
