/*
 * Code-behind for a phone-input control: the constructor only builds its XAML UI. The fields keep
 * the ComboBox text typed so far, the time of the last keystroke, and an input-changed handler.
 */
using Zaldato.Main.ViewModels.SignIn;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Zaldato.Main.Views.SignIn
{
    /// <summary>
    /// PhoneInputView.xaml 的交互逻辑
    /// </summary>
    public partial class PhoneInputView : UserControl
    {
        private string comboBoxInputString = string.Empty;
        private DateTime lastComboBoxInputTimestamp = DateTime.Now;
        private const int COMBOBOX_INPUT_TIMEOUT = 2000; // 2秒无操作则重置
        private EventHandler<EventArgs> inputChanged;

        public PhoneInputView()
        {
            InitializeComponent();
        }
    }
}
