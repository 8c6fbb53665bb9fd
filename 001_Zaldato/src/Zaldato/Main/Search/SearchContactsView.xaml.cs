/*
 * User control for contact search. Its GetFocused attached property shares its name with the one
 * in VerifyCodeView, but the owner types differ, so the two registrations do not clash.
 */
using Imo.Dispatcher.Base;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Zaldato.Main.Search
{
    /// <summary>
    /// SearchContactsView.xaml 的交互逻辑
    /// </summary>
    public partial class SearchContactsView : UserControl
    {
        public static readonly System.Windows.DependencyProperty GetFocusedProperty =
            System.Windows.DependencyProperty.RegisterAttached("GetFocused", typeof(bool), typeof(SearchContactsView));        

        private BaseViewModel currentVM;

        public SearchContactsView()
        {
            InitializeComponent();
        }
    }
}
