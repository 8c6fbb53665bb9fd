using System;
using PellaRen.Managers.ZensalioDataStatistics.Attributes;

namespace PellaRen.Managers.ZensalioDataStatistics.Modules;

/// <summary>
/// 动态页
/// </summary>
[ZensalioDataStatistic(DataId)]
public class StoriesModule : BaseModule
{
    /// <summary>
    /// Marked obsolete, so any use raises a compiler warning. StoryTypeEnum drops group and image
    /// and adds feature_world_card. Its order also differs, so numbers don't carry across: Photo is
    /// 4 here and 0 there.
    /// </summary>
    [Obsolete]
    public enum ContentTypeEnum
    {
        /// <summary>
        /// 群组
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "group")]
        Group,

        /// <summary>
        /// 图片
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "image")]
        Image,

        /// <summary>
        /// 链接
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "link")]
        Link,

        /// <summary>
        /// 音频
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "music")]
        Music,

        /// <summary>
        /// 照片
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "photo")]
        Photo,

        /// <summary>
        /// 视频
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "video")]
        Video,
    }

    /// <summary>
    /// 来源枚举
    /// </summary>
    public enum SourceEnum
    {
        /// <summary>
        /// 最近聊天入口
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "recent_chat")]
        RecentChat,

        /// <summary>
        /// 聊天详情入口
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "chat")]
        Chat,
    }

    /// <summary>
    /// 动态类型
    /// </summary>
    public enum StoryTypeEnum
    {
        /// <summary>
        /// 照片
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "photo")]
        Photo,

        /// <summary>
        /// 视频
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "video")]
        Video,

        /// <summary>
        /// 链接
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "link")]
        Link,

        /// <summary>
        /// 音频
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "music")]
        Music,

        /// <summary>
        /// Underlying values follow declaration order, Photo 0 through FeatureWorldCard 4. New
        /// members added after this one leave existing numbers unchanged.
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "feature_world_card")]
        FeatureWorldCard
    }

    /// <summary>
    /// 自定义属性枚举
    /// </summary>
    public enum TimingEnum
    {
        /// <summary>
        /// 无
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "none")]
        None,

        /// <summary>
        /// 进入动态编辑界面
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "choose")]
        Choose,

        /// <summary>
        /// 用户点击分享
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "use")]
        Use,

        /// <summary>
        /// 退出动态编辑界面
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "cancel")]
        Cancel
    }

    /// <summary>
    /// 查看页面枚举
    /// </summary>
    public enum ViewPageEnum
    {
        /// <summary>
        /// 朋友动态
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "friend")]
        Friend,

        /// <summary>
        /// 我的动态
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "owner")]
        owner,

        /// <summary>
        /// 群组动态
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "group")]
        Group,

        /// <summary>
        /// F2F动态
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "fof")]
        fof,

        /// <summary>
        /// 发现动态
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "explore")]
        Explore
    }


    private bool _isShowComment = false;
    private bool _isContentGroup = false;

    /// <summary>
    /// Event id read through the class attribute, so it must remain a compile-time constant, and
    /// the string form keeps the leading zero. Each module declares its own private DataId, so the
    /// same name holds a different id in each class.
    /// </summary>
    const string DataId = "01501002";

    /// <summary>
    /// 主贴ID
    /// </summary>
    private string _mainStoryId;

    /// <summary>
    /// 评论ID
    /// </summary>
    private string _replyStoryId;

    /// <summary>
    /// 为评论时用，主贴发布timestamp
    /// </summary>
    private ulong _mainStoryTimestamp;

    /// <summary>
    /// 具体内容来源，目前包含互动内容的来源、TA人动态，其他待补充
    /// </summary>
    private SourceEnum _source = SourceEnum.RecentChat;

    /// <summary>
    /// 查看页面
    /// </summary>
    private ViewPageEnum _viewPage = ViewPageEnum.Friend;

    /// <summary>
    /// 主贴id，与replyStoeyId配合使用
    /// </summary>
    private string _showMainStoryId = String.Empty;

    /// <summary>
    /// 对象ID
    /// </summary>
    private string _destStoryUid = String.Empty;

    /// <summary>
    /// 动态类型
    /// </summary>
    private StoryTypeEnum _storyType = StoryTypeEnum.Photo;
}
