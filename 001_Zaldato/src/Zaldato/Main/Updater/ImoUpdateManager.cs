using Imo.ZensalioDataStatistics;
using Imo.CommonHelper;
using Imo.Dispatcher.Base;
using NAppUpdate.Framework;
using NAppUpdate.Framework.Sources;
using System;
using System.Threading.Tasks;

namespace Zaldato.Main.Updater
{
    /// <summary>
    /// Imo的自动更新管理器
    /// </summary>
    internal class ImoUpdateManager
    {
        /// <summary>
        /// Where the downloaded update is placed.
        /// </summary>
        private static string UpdateFilePath;

        /// <summary>
        /// 下个版本信息文件名
        /// </summary>
        private static string NextVersionFileName;

        /// <summary>
        /// APP启动后 默认开始检查版本的时间间隔
        /// </summary>
        private static TimeSpan normalCheckForUpdatesInterval = TimeSpan.FromSeconds(30);

        /// <summary>
        /// APP启动后 开始检查版本之后 定时检查新版本的时间间隔，默认1小时
        /// </summary>
        private static readonly TimeSpan recurringCheckForUpdatesInterval = TimeSpan.FromHours(1);

        /// <summary>
        /// 当前应用的版本号
        /// </summary>
        private static readonly Version currentVersion = ProductInfo.Version;

        /// <summary>
        /// 是否人工检查          
        /// </summary>
        private static bool isManualCheck;

        /// <summary>
        /// 是否已检测到更新并弹出的是确认窗口
        /// </summary>
        private static bool isShowDialog;

        /// <summary>
        /// 设置一个标识，判断是否正在检测中
        /// </summary>
        private static volatile bool isCheckForUpdatesAsync = false;
        /// <summary>
        /// Initialization task. Later work may wait on it.
        /// </summary>
        private static Task taskInit;
        /// <summary>
        /// Web feed source handed to NAppUpdate.
        /// </summary>
        private static SimpleWebSource simpleWebSource;
    }
}
