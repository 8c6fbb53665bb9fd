/*
 * Window hosting the feedback form; its constructor builds the layout from XAML.
 */
using Imo.CommonHelper;
using Imo.Dispatcher;
using Imo.Dispatcher.CommonUserControls;
using Imo.Dispatcher.ImoTitleBar;
using Zaldato.Main.ViewModels;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using System.Windows.Controls;

namespace Zaldato.Main.Views;

/// <summary>
/// SendFeedbackWindow.xaml 的交互逻辑
/// </summary>
public partial class SendFeedbackWindow : Window
{
    public SendFeedbackWindow()
    {
        InitializeComponent();
    }
}
