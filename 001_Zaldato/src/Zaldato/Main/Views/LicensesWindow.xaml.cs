/*
 * Window showing licenses; lastDevToolsCommand keeps a time and reads DateTime.MinValue until it
 * is set.
 */
using Imo.CommonHelper.IMOResources;
using Imo.Dispatcher;
using Imo.Dispatcher.CommonUserControls;
using Imo.Dispatcher.ImoTitleBar;
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;

namespace Zaldato.Main.Views;

/// <summary>
/// LicensesWindow.xaml 的交互逻辑
/// </summary>
public partial class LicensesWindow : Window
{
    private DateTime lastDevToolsCommand;

    public LicensesWindow()
    {
        InitializeComponent();
    }
}
