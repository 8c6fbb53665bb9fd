namespace Zaldato.Main.Controls.ImoMenuControl.Enums
{
    /// <summary>
    /// 菜单模板项
    /// </summary>
    public enum MenuItemTemplateEnum
    {
        /// <summary>
        /// Icon-and-text menu item.
        /// </summary>
        Normal,//普通菜单项
        /// <summary>
        /// Menu item that shows user information.
        /// </summary>
        Profile,//用户配置菜单项
    }
}
