/*
 * Popup that hosts the menu and exposes its entries as a MenuItems dependency property holding
 * ImoMenuItem objects.
 */
using Zaldato.Main.Controls.ImoMenuControl.Enums;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WPFUI.Controls;

namespace Zaldato.Main.Controls.ImoMenuControl
{
    /// <summary>
    /// ImoMenu.xaml 的交互逻辑
    /// </summary>
    public partial class ImoMenu : Popup
    {
        /// <summary>
        /// The default collection is created once in the metadata and shared by every ImoMenu that
        /// never assigns its own.
        /// </summary>
        public static readonly DependencyProperty MenuItemsProperty = DependencyProperty.Register(
            "MenuItems", typeof(ObservableCollection<ImoMenuItem>), typeof(ImoMenu), new PropertyMetadata(new ObservableCollection<ImoMenuItem>()));

        public ImoMenu()
        {
            InitializeComponent();
        }
    }
}
