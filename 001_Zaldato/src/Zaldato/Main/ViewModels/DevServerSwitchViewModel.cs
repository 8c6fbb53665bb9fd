/*
 * View model of the developer server switch, holding the selected indexes of the channel list and
 * the ab list.
 */
using Imo.CommonHelper;
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using Zaldato.Main.Views;
using System.Windows.Controls;
using System.Security.Cryptography;

namespace Zaldato.Main.ViewModels
{
    /// <summary>
    /// 切换实验DLL vieModel
    /// </summary>
    internal class DevServerSwitchViewModel : BaseViewModel
    {
        private int channelSelectedIndex;
        private int abSelectedIndex;
    }
}
