using PellaRen.Managers.ZensalioDataStatistics.Attributes;

namespace PellaRen.Managers.ZensalioDataStatistics.Modules;

/// <summary>
/// 点击导航栏统计
/// </summary>
[ZensalioDataStatistic(DataId)]
public class MainWindowOpreationModule : BaseModule
{
    /// <summary>
    /// 点击入口枚举
    /// </summary>
    public enum ClickContentEnum
    {
        /// <summary>
        /// 聊天标签页聊天
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "click_chat")]
        ChatTab,

        /// <summary>
        /// 联系人标签页
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "click_contact")]
        ContactTab,

        /// <summary>
        /// 创建群组
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "create_group")]
        CreateGroup,

        /// <summary>
        /// 进入设置
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "setting")]
        Setting,

        /// <summary>
        /// 动态标签页
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "click_story")]
        Story,

        /// <summary>
        /// 点击搜索
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "search")]
        Search,

        /// <summary>
        /// 点击邀请
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "invite_friend")]
        InviteFriend,
    }


    /// <summary>
    /// 自定义属性枚举
    /// </summary>
    public enum ShowTypeEnum
    {
        /// <summary>
        /// 无
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "")] None,

        /// <summary>
        /// 有数字的时候上报
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "nums")] Number,

        /// <summary>
        /// 有被踢的群提示的时候上报
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "red")] RedPoint
    }


    /// <summary>
    /// Event id read through the class attribute. It must stay const because attribute arguments
    /// have to be compile-time constants. It is kept as a string so the leading zero survives.
    /// </summary>
    const string DataId = "01000112";

    //埋点字段
    private string EntryInfo;
    /// <summary>
    /// Unset, these fields hold their zero members, None and ChatTab. A forgotten ClickContent
    /// therefore reads the same as a real chat tab click.
    /// </summary>
    private ShowTypeEnum ShowType;
    private ClickContentEnum ClickContent;
};
