using System.Windows;
using Imo.AppCenterHelper;
using Imo.Dispatcher.ImoTitleBar;
using System.Windows.Controls;
using Imo.Dispatcher.CommonHelper;
using Dispatcher.Interfaces;
using Dispatcher.Controls.Buttons;
using Imo.Dispatcher.Buttons;
using Imo.DataModel.Models.SD_Card_Theme;
using System.Windows.Media.Animation;
using Imo.Dispatcher.CommonUserControls;
using Imo.CommonAssets.Svgs;
using Zaldato.Main.Views.DevTools;
using DispatchProcessor.Model;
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
        // Builds the visual tree from XAML. Named elements are usable only after this call.
        InitializeComponent();
    }
}
