using Dispatcher.Interfaces;
using DispatchProcessor;
using DispatchProcessor.Infrastructure.Ipc.Channel;
using DispatchProcessor.Infrastructure.Ipc.Message;
using DispatchProcessor.Infrastructure.ModuleIntegration;
using DispatchProcessor.Modules.Infrastructure.Contract;
using DispatchProcessor.Modules.Infrastructure.Instruction;
using DispatchProcessor.Modules.System.Environment.Application;
using DispatchProcessor.Modules.System.Environment.Channel;
using DispatchProcessor.Modules.System.Environment.Command;
using DispatchProcessor.Modules.System.Environment.Core;
using DispatchProcessor.Modules.System.Environment.File;
using DispatchProcessor.Modules.System.Environment.General;
using DispatchProcessor.Modules.System.Environment.SignIn;
using DispatchProcessor.Modules.System.Logging;
using DispatchProcessor.Modules.System.Logging.Session;
using DispatchProcessor.Modules.System.Networking.ChannelNetwork;
using DispatchProcessor.Modules.System.Networking.Connection;
using DispatchProcessor.Modules.System.Networking.Connection.IPv4;
using DispatchProcessor.Modules.System.Networking.Connection.IPv6;
using DispatchProcessor.Modules.System.Networking.ProxyConnection;
using DispatchProcessor.Modules.System.ProductPolicy.Application;
using DispatchProcessor.Modules.System.ProductPolicy.Global;
using DispatchProcessor.Modules.System.ProductPolicy.Service;
using Dispatcher.Interfaces.Modules.System.Logging;
using Dispatcher.Interfaces.Modules.System.Workers;
using DispatchProcessor.Modules.System.Workers;
using DispatchProcessor.Modules.System.Workers.Instruction;
using Imo.CommonHelper;
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using Imo.Dispatcher.CommonModel;
using Zaldato.Main;
using Zaldato.Main.Helper;
using Zaldato.Main.Views;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;

namespace Zaldato.Main
{
    /// <summary>
    /// 程序入口点
    /// </summary>
    public class EntryPoint
    {
        /// <summary>
        /// Wait limit for the parent process during a restart: 5000 ms, which is 5 s.
        /// </summary>
        private const int RestartParentWaitTimeoutMilliseconds = 5000;
    }

}
