/*
 * View model of the settings window, holding themes, the selected tab, a data download URL and its
 * state, and language info.
 */
using Imo.CommonHelper;
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using Zaldato.Main.Search;
using Zaldato.Main.Views;
using System.Collections.Generic;
using System.Management;
using System.IO.Pipes;
using Zaldato.Main.Controls.ImoMenuControl.Attributes;
using Imo.DataModel.Models;

namespace Zaldato.Main.ViewModels
{
    /// <summary>
    /// 软件设置的ViewModel
    /// </summary>
    public class SettingViewModel : BaseViewModel
    {
        private readonly IReadOnlyList<ThemeModel> themes;
        private int currentSettingTabIndex;
        private string dataUrl;
        private string downloadStateContent;
        private DownloadDataState downloadState;
        private bool isRestoreSelectLanguage;
        private string languageInfo;
    }

    /// <summary>
    /// 下载数据状态
    /// </summary>
    public enum DownloadDataState
    {
        /// <summary>
        /// None is 0, the default; a download moves from Downloading to Finish.
        /// </summary>
        None,
        Downloading,
        Finish
    }
}
