/*
 * Main developer tools window; its constructor runs InitializeComponent, which must come before
 * any named element is used.
 */
using Imo.CommonHelper;
using Imo.DataModel.Models;
using Imo.Dispatcher;
using Imo.Dispatcher.ImoTitleBar;
using Zaldato.Main.Helper;
using Zaldato.Main.Updater;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;

namespace Zaldato.Main.Views.DevTools;

/// <summary>
/// DevToolWindow.xaml 的交互逻辑
/// </summary>
public partial class DevToolWindow : Window
{
    public DevToolWindow()
    {
        InitializeComponent();
    }
}
