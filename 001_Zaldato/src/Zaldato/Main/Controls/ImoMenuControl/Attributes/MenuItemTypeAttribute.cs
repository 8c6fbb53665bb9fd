/*
 * Attribute that pairs a menu item template value with an optional icon path, both held in private
 * fields set once by its constructor.
 */
using Zaldato.Main.Controls.ImoMenuControl.Enums;
using System;

namespace Zaldato.Main.Controls.ImoMenuControl.Attributes
{
    public class MenuItemTypeAttribute : Attribute
    {
        private MenuItemTemplateEnum _menuTemplate;
        private Uri _svgPath;

        public MenuItemTypeAttribute(MenuItemTemplateEnum menuTemplate, string svgPath)
        {
            _menuTemplate = menuTemplate;
            // A null path leaves the icon unset; any other string must be an absolute URI, or the
            // Uri constructor throws.
            _svgPath = svgPath == null ? null : new Uri(svgPath);
        }
    }
}
