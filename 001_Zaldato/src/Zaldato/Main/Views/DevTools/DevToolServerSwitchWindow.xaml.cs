/*
 * Window for switching servers in the developer tools; the constructor loads its XAML.
 */
using System.Windows;
using Imo.Dispatcher.ImoTitleBar;
using Zaldato.Main.Helper;
using Zaldato.Main.Views;

namespace Zaldato.Main.Views.DevTools;

/// <summary>
/// DevToolServerSwitchWindow.xaml 的交互逻辑
/// </summary>
public partial class DevToolServerSwitchWindow : Window
{
    public DevToolServerSwitchWindow()
    {
        InitializeComponent();
    }
}
