using PellaRen.Managers.ZensalioDataStatistics.Attributes;

namespace PellaRen.Managers.ZensalioDataStatistics.Modules;

/// <summary>
/// 语言选择
/// </summary>
[ZensalioDataStatistic(DataId)]
public class UserLanguageSelectedModule : BaseModule
{
    /// <summary>
    /// Event id for the class attribute; it must stay const to be used as an attribute argument.
    /// </summary>
    const string DataId = "01000029";

    public UserLanguageSelectedModule()
    {
    }

    /// <summary>
    /// 操作枚举类
    /// </summary>
    public enum OperationEnum
    {
        /// <summary>
        /// 弹窗展示
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "show")]
        Show = 0,

        /// <summary>
        /// 选择
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "choose")]
        Choose,

        /// <summary>
        /// 选择使用
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "use")]
        Use,

        /// <summary>
        /// 取消使用
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "cancel")]
        Cancel
    }

    /// <summary>
    /// 场景枚举类
    /// </summary>
    public enum SceneEnum
    {
        /// <summary>
        /// 设置页面
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "setting")]
        Setting = 0,

        /// <summary>
        /// 安装弹窗
        /// </summary>
        [ZensalioDataStatistic(ContentValue = "install")]
        Install
    }

    /// <summary>
    /// Unset, these fields hold Setting and Show, the members pinned to 0.
    /// </summary>
    private SceneEnum _scene;
    private OperationEnum _operation;
    /// <summary>
    /// null! only silences the nullable-reference warning; the field still holds null until a
    /// language is assigned.
    /// </summary>
    private string _language = null!;
}
