/*
 * Popup for a toast notification, holding a DispatcherTimer described as the auto-dismiss timer, a
 * chaterId and a close command; the constructor loads its XAML.
 */
using Imo.ZensalioDataStatistics.Workers;
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using Imo.CommonHelper;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Zaldato.Main.Notification;

/// <summary>
/// ToastNotificationContainer.xaml 的交互逻辑
/// </summary>
public partial class ToastNotificationContainer : Popup
{
    /// <summary>
    /// Timer to auto dismiss toast notification
    /// </summary>
    private DispatcherTimer timer;
    private string chaterId;
    private ICommand closeCommand;

    public ToastNotificationContainer()
    {
        InitializeComponent();
    }
}
