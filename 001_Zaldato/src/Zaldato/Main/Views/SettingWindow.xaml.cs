/*
 * Settings window; its constructor builds the layout from XAML through InitializeComponent.
 */
using System.Windows;
using Imo.Dispatcher.ImoTitleBar;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Imo.Dispatcher.CommonUserControls;
using Zaldato.Main.Views.DevTools;
using System.Windows.Interop;
using Imo.DataModel.Models;

namespace Zaldato.Main.Views;

/// <summary>
/// SettingWindow.xaml 的交互逻辑
/// </summary>
public partial class SettingWindow : Window
{
    public SettingWindow()
    {
        InitializeComponent();
    }
}
