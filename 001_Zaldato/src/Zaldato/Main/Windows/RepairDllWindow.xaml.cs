/*
 * Window code-behind that keeps a typed reference to the view model held in its DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zaldato.Main.Windows
{
    /// <summary>
    /// RepairDllWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RepairDllWindow : Window
    {
        #region Constructor

        public RepairDllWindow()
        {
            InitializeComponent();
            // DataContext is read only after InitializeComponent has loaded the XAML. The cast
            // throws if it holds another type and yields null if it is empty.
            viewModel = (RepairDllWindowViewModel)DataContext;
        }

        #endregion

        #region Class Members

        RepairDllWindowViewModel viewModel;

        #endregion
    }
}
