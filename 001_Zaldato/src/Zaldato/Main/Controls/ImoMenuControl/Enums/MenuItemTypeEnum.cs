/*
 * Lists every menu entry. Seven members carry MenuItemType, which gives their template and a pack
 * URI for an icon in Imo.CommonAssets; the other eight have no attribute.
 */
using Zaldato.Main.Controls.ImoMenuControl.Attributes;

namespace Zaldato.Main.Controls.ImoMenuControl.Enums
{
    /// <summary>
    /// 菜单项目类型
    /// </summary>
    public enum MenuItemTypeEnum
    {
        /// <summary>
        /// None is value 0 and the enum's default. Members are numbered in declaration order, so
        /// inserting one shifts the value of every member after it.
        /// </summary>
        None, //空项目
        EmailShare,
        FacebookShare,
        TwitterShare,
        /// <summary>
        /// Profile uses the Profile template with a null path, so it gets no icon URI.
        /// </summary>
        [MenuItemType(MenuItemTemplateEnum.Profile, null)]
        Profile, //显示简介
        [MenuItemType(MenuItemTemplateEnum.Normal,"pack://application:,,,/Imo.CommonAssets;component/Svgs/$Icon_action_setting_outlined.svg")]
        Setting, //设置
        [MenuItemType(MenuItemTemplateEnum.Normal, "pack://application:,,,/Imo.CommonAssets;component/Svgs/$Icon_action_feedback_outlined.svg")]
        HelpAndFeedback, //帮助与反馈
        [MenuItemType(MenuItemTemplateEnum.Normal, "pack://application:,,,/Imo.CommonAssets;component/Svgs/$Icon_action_update_outlined.svg")]
        CheckForUpdates,//检查新版本
        [MenuItemType(MenuItemTemplateEnum.Normal, "pack://application:,,,/Imo.CommonAssets;component/Svgs/$Icon_action_ban_outlined.svg")]
        BlockedUsers, //用户阻止列表
        [MenuItemType(MenuItemTemplateEnum.Normal, "pack://application:,,,/Imo.CommonAssets;component/Svgs/$Icon_action_logout_outlined.svg")]
        LogOut, //退出登录
        License, //查看许可证
        SendFeedBack, //发送反馈
        AboutImo, //关于imo
        [MenuItemType(MenuItemTemplateEnum.Normal, "pack://application:,,,/Imo.CommonAssets;component/Svgs/$Icon_user_add_outlined.svg")]
        AddUser, //添加新用户
        DevTools, //开发者工具
    }
}
