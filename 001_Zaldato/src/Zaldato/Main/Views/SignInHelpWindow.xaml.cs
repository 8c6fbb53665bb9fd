using Dispatcher.Interfaces;
using DispatchProcessor.Services;
using Imo.ChannelNetwork;
using Imo.CommonHelper.IMOResources;
using Imo.Dispatcher.Buttons;
using Imo.Dispatcher.Constants;
using Imo.Dispatcher.CommonHelper;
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
    }
}
