using Dispatcher.Controls.Buttons;
using Dispatcher.Interfaces;
using DispatchProcessor.Services;
using Imo.ChannelNetwork;
using Imo.Dispatcher.Buttons;
using Imo.Dispatcher.CommonHelper;
using Imo.Dispatcher.CommonModel;
using Imo.Dispatcher.ImoTitleBar;
using System.Windows;

namespace Zaldato.Main.Views;

/// <summary>
/// RegisterHelpWindow.xaml 的交互逻辑
/// </summary>
public partial class RegisterHelpWindow : Window
{
}
