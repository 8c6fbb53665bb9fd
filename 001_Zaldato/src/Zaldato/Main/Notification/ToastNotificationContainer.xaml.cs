using Dispatcher.Interfaces;
using DispatchProcessor;
using DispatchProcessor.Model;
using DispatchProcessor.Modules.Infrastructure.Instruction;
using DispatchProcessor.Modules.System.Networking.ChannelNetwork;
using Imo.ZensalioDataStatistics.Workers;
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using Imo.Dispatcher.CommonHelper;
using Imo.CommonHelper;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using DispatchProcessor.Modules.System.Workers.Instruction;
using static DispatchProcessor.Modules.System.Workers.ImoSimpleWorker;
using Imo.ChannelNetwork;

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
    /// <summary>
    /// The chat the toast belongs to, used when the toast is clicked.
    /// </summary>
    private string chaterId;
    /// <summary>
    /// Command that closes this toast.
    /// </summary>
    private ICommand closeCommand;
}
