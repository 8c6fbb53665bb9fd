/*
 * Declares the app start statistics module tagged 01000101, with one enum for the source a launch
 * came from and one for cold or warm starts; every member carries a string label in the
 * attribute's third argument.
 */
using PellaRen.Managers.ZensalioDataStatistics.Attributes;

namespace PellaRen.Managers.ZensalioDataStatistics.Modules
{
    [ZensalioDataStatistic("01000101")]
    public class AppStartModule : BaseModule
    {
        //模块01000101
        //启动
        public enum StartFromEnum
        {

            /// <summary>
            /// The first two attribute arguments stay null on members; only the module class itself
            /// sets the first one.
            /// </summary>
            [ZensalioDataStatistic(null, null, "launcher")]
            Launcher = 0,
            [ZensalioDataStatistic(null, null, "recents")]
            RecentsApp = 1,
            [ZensalioDataStatistic(null, null, "came_from_notifications")]
            SystemNotifications = 2,
            [ZensalioDataStatistic(null, null, "notification")]
            Notification = 3,
            [ZensalioDataStatistic(null, null, "came_from_shortcut")]
            ShortCut = 4,
            [ZensalioDataStatistic(null, null, "receive_call")]
            ReceiveCall = 5,
            [ZensalioDataStatistic(null, null, "app_notification")]
            AppNotification = 6,
            [ZensalioDataStatistic(null, null, "tray_icon")]
            TrayIcon = 7,
        }

        public enum StartTypeEnum
        {
            [ZensalioDataStatistic(null, null, "cold")]
            Cold = 0,
            [ZensalioDataStatistic(null, null, "warm")]
            Warm = 1,
        }


        /// <summary>
        /// Until assigned these default to Launcher and Cold, the zero-valued members.
        /// </summary>
        private StartFromEnum startFrom;
        private StartTypeEnum startType;
    }
}
