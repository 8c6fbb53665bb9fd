using Zaldato.Dispatcher;
using Zaldato.DataModel.Constants;
using Zaldato.ZensalioDataStatistics;
using System.Windows.Controls;
using Language;
using Zaldato.Main.ViewModels.SignIn;
using System.Windows;
using Zaldato.Main.Converter;
using NLog;

namespace Zaldato.Main.Views.SignIn
{
    /// <summary>
    /// SignInPage.xaml 的交互逻辑
    /// </summary>
    public partial class SignInPage : UserControl
    {
    }
}
