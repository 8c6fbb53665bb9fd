using Imo.ZensalioDataStatistics;
using Imo.ZensalioDataStatistics.Workers;
using Imo.CommonHelper;
using Imo.Dispatcher;
using Zaldato.Main.Controls.ImoMenuControl.Attributes;
using Zaldato.Main.Controls.ImoMenuControl.Enums;
using Zaldato.Main.Notification;
using Zaldato.Main.Search;
using Zaldato.Main.ViewModels;
using Zaldato.Main.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace Zaldato.Main.Helper
{
    /// <summary>
    /// App辅助类
    /// </summary>
    internal class AppHelper
    {
        /// <summary>
        /// 异常计数防止大量重复异常
        /// </summary>
        internal static ConcurrentDictionary<string, int> ExceptionDic = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// A single shared worker held for the lifetime of the application.
        /// </summary>
        static AppServiveTimeWorker timeWorker = new AppServiveTimeWorker();

        /// <summary>
        /// The app's data folder in the user's roaming AppData, the folder that LocalDumpsHelper
        /// also gives Windows Error Reporting for dumps.
        /// </summary>
        internal static readonly string AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "imo");

        #region Reboot program with specified PID as argument

        /// <summary>
        /// Command-line prefix that carries the parent process id on restart, for example
        /// "--restart-parent-pid=1234".
        /// </summary>
        internal const string RestartParentPidArgumentPrefix = "--restart-parent-pid=";

        #endregion
    }

    /// <summary>
    /// Debug 工具辅助类
    /// </summary>
    public class DebugToolHelper
    {
        /// <summary>
        /// DebugToolHelper 对象
        /// </summary>
        private static readonly Lazy<DebugToolHelper> lazy = new Lazy<DebugToolHelper>(() => new DebugToolHelper());

        /// <summary>
        /// 发送到协议查看器的数据队列
        /// </summary>
        BlockingCollection<Newtonsoft.Json.Linq.JObject> protocolWatcherZensalioStatData = new BlockingCollection<Newtonsoft.Json.Linq.JObject>();

        /// <summary>
        /// 发送到协议查看器的数据队列
        /// </summary>
        BlockingCollection<Tuple<Newtonsoft.Json.Linq.JObject, bool>> protocolWatcherData = new BlockingCollection<Tuple<Newtonsoft.Json.Linq.JObject, bool>>();

        /// <summary>
        /// 发送到协议查看器客户端，包括 pb包和Http请求
        /// </summary>
        System.Net.Http.HttpClient sendToProtocolWatcherClient = new System.Net.Http.HttpClient();
        /// <summary>
        /// 发送到协议查看器客户端，包括 pb包和Http请求
        /// </summary>
        System.Net.Http.HttpClient sendToProtocolWatcherZensalioStatClient = new System.Net.Http.HttpClient();

        /// <summary>
        /// 端口转发服务器的地址
        /// </summary>
        string forwardIp;


        /// <summary>
        /// 是否协议查看器开启http请求双向通道
        /// </summary>
        bool abHttpEnable;

        /// <summary>
        /// 是否协议查看器开启 imo包双向通道
        /// </summary>
        bool abImoEnable;

        /// <summary>
        /// 强制显示更新窗口的时间间隔设置
        /// </summary>
        string showUpdateWindowInterval;

        /// <summary>
        /// 检查更新的时间间隔设置
        /// </summary>
        string checkVersionInterval;
    }

    /// <summary>
    /// Registry fallback for user-mode dump collection.
    /// </summary>
    internal static class LocalDumpsHelper
    {
        /// <summary>
        /// Windows Error Reporting reads dump settings for this executable name from the LocalDumps
        /// subkey that matches it.
        /// </summary>
        private const string LocalDumpsKeyPath = @"SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps\PellaRen.exe";
        /// <summary>
        /// DumpFolder contains an environment variable, so Windows Error Reporting expects it as an
        /// expandable string.
        /// </summary>
        private const string DumpFolderValueName = "DumpFolder";
        /// <summary>
        /// Windows Error Reporting keeps at most this many dumps and removes the oldest beyond
        /// that.
        /// </summary>
        private const string DumpCountValueName = "DumpCount";
        private const string DumpTypeValueName = "DumpType";
        /// <summary>
        /// The dump location; it expands to the user's roaming AppData folder.
        /// </summary>
        private const string DumpFolderValue = @"%APPDATA%\imo";
        /// <summary>
        /// Up to 10 dumps are kept.
        /// </summary>
        private const int DumpCountValue = 10;
        /// <summary>
        /// Windows Error Reporting type 2 means a full dump, which can be as large as the process
        /// memory.
        /// </summary>
        private const int DumpTypeValue = 2; // Full dump
    }

    /// <summary>
    /// 软件定时操作算法
    /// </summary>
    internal class RegularActionsUtils
    {
        /// <summary>
        /// The image cache size limit is enforced every 3 days.
        /// </summary>
        private const int ENSURE_IMAGES_CACHE_LIMIT_INTERVAL_DAYS = 3; // Interval in days to ensure images cache size limit

        /// <summary>
        /// Stops a second app daily-active report from starting while one is already being sent.
        /// </summary>
        private static bool isSendingAppDailyActiveLog = false;
        /// <summary>
        /// Stops a second user daily-active report from starting while one is already being sent.
        /// </summary>
        private static bool isSendingUserDailyActiveLog = false;
        /// <summary>
        /// Starting at MinValue makes the first new-day check always count as a new day.
        /// </summary>
        private static DateTime lastIsNewDayCheck = DateTime.MinValue;
    }

    /// <summary>
    /// 修复DLL辅助类
    /// </summary>
    internal class RepairDllHelper
    {
        /// <summary>
        /// The running App, set by App.CheckRepairDll once the App is initialized.
        /// </summary>
        public static App RetryApp;

        /// <summary>
        /// Feed文件路径
        /// </summary>
        public static string FeedPath;

        /// <summary>
        /// 当前版本记录文件路径
        /// </summary>
        public static string CurVerFeedPath;

        /// <summary>
        /// 获取URl文件路径
        /// </summary>
        public static string FeedUrlListFilePath;

        /// <summary>
        /// Maps keys to download URLs read from the feed URL list.
        /// </summary>
        public static readonly Dictionary<string, string> dicUrls = new Dictionary<string, string>();

        /// <summary>
        /// Tracks whether the current error was passive.
        /// </summary>
        private static bool IsPassiveError = false;

        /// <summary>
        /// 收到Feed Url文件
        /// </summary>
        public class FeedFileModel
        {
            /// <summary>
            /// Address of the feed.
            /// </summary>
            private string _url;
            /// <summary>
            /// Expiry time of the URL. Its unit is defined by whatever produces the feed.
            /// </summary>
            private long _expireTime;
        }

        public class LogParamsModel
        {
            /// <summary>
            /// The exception to record, if there is one.
            /// </summary>
            private Exception _exception;
            /// <summary>
            /// Key/value fields sent with the log entry.
            /// </summary>
            private Dictionary<string, string> _logData;
        }

        /// <summary>
        /// Pending log entries. It is a plain List, so concurrent writers have to coordinate
        /// themselves.
        /// </summary>
        public static readonly List<LogParamsModel> Logs = new List<LogParamsModel>();
    }

    /// <summary>
    /// 主题管理器
    /// </summary>
    internal static class ThemeManager
    {
        /// <summary>
        /// App主题模式
        /// </summary>
        internal const string ThemeModeSystem = "system";

        /// <summary>
        /// 浅色主题模式
        /// </summary>
        internal const string ThemeModeLight = "light";

        /// <summary>
        /// 深色主题模式
        /// </summary>
        internal const string ThemeModeDark = "dark";

        /// <summary>
        /// 旧版IMO动态主题值，设置放弃动态主题后不再作为可选项展示。
        /// </summary>
        private const string LegacyThemeModeImo = "imo";
        /// <summary>
        /// Per-user registry key where Windows stores the app light/dark preference.
        /// </summary>
        private const string PersonalizeRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        /// <summary>
        /// A value of 1 means apps use the light theme and 0 means dark.
        /// </summary>
        private const string AppsUseLightThemeRegistryValue = "AppsUseLightTheme";
        /// <summary>
        /// Key placed in a merged ResourceDictionary so that theme dictionaries can be found and
        /// replaced.
        /// </summary>
        private const string ThemeDictionaryMarker = "__ImoThemeDictionary";
        /// <summary>
        /// Location of the brush dictionary that is loaded for the active theme.
        /// </summary>
        private static readonly Uri BrushesUri;

        /// <summary>
        /// 当前主题主题模式
        /// </summary>
        private static string currentThemeMode = ThemeModeSystem;

        /// <summary>
        /// 当前Theme模式
        /// </summary>
        private static string currentAppliedTheme = ThemeModeLight;
        /// <summary>
        /// Theme-mode switching stays disabled until this is set.
        /// </summary>
        private static bool themeModeSwitchEnable = false;

        /// <summary>
        /// 操作系统主题发生变化事件；
        /// UI线程执行
        /// </summary>
        private static EventHandler systemThemeChangeEvent;

        /// <summary>
        /// 可显示主题模式
        /// </summary>
        private static readonly IReadOnlyList<string> supportedThemeModes = new[] { ThemeModeSystem, ThemeModeLight, ThemeModeDark };

        /// <summary>
        /// 支持的主题模式集合
        /// </summary>
        private static readonly HashSet<string> supportedThemeModeSet = new HashSet<string>(supportedThemeModes, StringComparer.Ordinal);
    }
}
