/*
 * Code-behind for a user control that only loads its XAML-defined content and adds no behavior of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace PellaRen.UI.Views.MessageTemplates
{
    /// <summary>
    /// Interaction logic for MessageMeControl.xaml
    /// </summary>
    public partial class MessageMeControl : UserControl
    {
        public MessageMeControl()
        {
            InitializeComponent();
        }
    }
}
