using Imo.CommonControls.Buttons;
using Imo.Dispatcher;
using Imo.Dispatcher.CommonUserControls;
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using log4net;
using DispatchProcessor.Modules.Infrastructure.Instruction;
using DispatchProcessor.Modules.System.Environment.SignIn;
using Imo.Dispatcher.CommonHelper;
using DispatchProcessor.Modules.System.Environment.General;
using DispatchProcessor.Model.ExceptionModel;
using DispatchProcessor.Modules.System.Logging.HandleException;
using Zaldato.Main.Helper;
using DispatchProcessor.Model;
using System.Windows.Media.Effects;
using System.Windows;
using DispatchProcessor.Modules.System.Workers.Instruction;
using Imo.CommonHelper;
using DispatchProcessor.Modules.System.Environment.ProductFunction;
using DispatchProcessor.Modules.System.Environment.SignIn.Base;
using DispatchProcessor.Modules.System.Networking.ChannelNetwork;
using DispatchProcessor.Modules.Infrastructure.Contract;

namespace Zaldato.Main.Views;

/// <summary>
/// MainPage.xaml 的交互逻辑
/// </summary>
public partial class MainPage : UserControl
{
    /// <summary>
    /// 定时发送用户上线状态的定时器
    /// </summary>
    private DispatcherTimer notifyUserActiveTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMinutes(3) };
    /// <summary>
    /// 最后一次发送在线状态的时间
    /// </summary>
    private DateTime lastSentUserActivity = DateTime.Now.AddMinutes(-5);
}
