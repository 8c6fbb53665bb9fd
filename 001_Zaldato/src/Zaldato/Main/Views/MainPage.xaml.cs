/*
 * Main page control with a render-priority timer that ticks every three minutes, named for sending
 * the user's active status.
 */
using Imo.Dispatcher;
using Imo.Dispatcher.CommonUserControls;
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using Zaldato.Main.Helper;
using System.Windows.Media.Effects;
using System.Windows;
using Imo.CommonHelper;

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

    public MainPage()
    {
        InitializeComponent();
    }
}
