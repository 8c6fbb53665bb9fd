/*
 * Profile menu item whose config model extends the base model with a flag for showing the user id.
 */
using Zaldato.Main.Controls.ImoMenuControl.Enums;

namespace Zaldato.Main.Controls.ImoMenuControl
{
    /// <summary>
    /// 用户配置菜单项目
    /// </summary>
    internal class ImoProfileMenuItem : ImoMenuItem
    {
        /// <summary>
        /// 用户配置
        /// </summary>
        public class ProfileConfigModel : MenuItemConfigModel
        {
            private bool _showUserId;
        }
    }
}
