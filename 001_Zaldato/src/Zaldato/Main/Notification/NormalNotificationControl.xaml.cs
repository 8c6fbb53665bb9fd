/*
 * User control for a standard notification; its bindable CloseCommand has no default, so it stays
 * null until a host sets it.
 */
using Imo.CommonHelper;
using Imo.Dispatcher;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zaldato.Main.Notification;

/// <summary>
/// NormalNotificationControl.xaml 的交互逻辑
/// </summary>
public partial class NormalNotificationControl : UserControl
{
    public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(nameof(CloseCommand), typeof(ICommand),
            typeof(NormalNotificationControl));

    public NormalNotificationControl()
    {
        InitializeComponent();
    }

    public ICommand CloseCommand
    {
        get { return (ICommand)GetValue(CloseCommandProperty); }
        set { SetValue(CloseCommandProperty, value); }
    }
}
