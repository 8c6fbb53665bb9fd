/*
 * Holds the state behind a developer tools view: a forward IP string, the abHttpEnable and
 * abImoEnable switches, flags that select simulated start, transcode, disk-full, general or no
 * exception, a supported-encodings string, a channel list with its selected index, and interval
 * settings held as strings.
 */
using Imo.CommonHelper;
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using Zaldato.Main.Helper;
using Zaldato.Main.Updater;
using Zaldato.Main.Views;
using Zaldato.Main.Views.DevTools;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Zaldato.Main.ViewModels
{
    /// <summary>
    /// 开发者工具
    /// </summary>
    internal class DevToolViewModel : BaseViewModel
    {
        private string forwardIp;
        private bool abHttpEnable;
        private bool abImoEnable;
        private bool simulateStartMmException;
        private bool simulateTranscodeException;
        private bool simulateDiskFullException;
        private bool simulateGeneralException;
        private bool simulateNone;
        private string wantSupportEncodings;
        private List<string> channels;
        /// <summary>
        /// An int field starts at 0, which points at the first channel once the list has entries.
        /// </summary>
        private int channelSelectedIndex;
        private string showUpdateWindowInterval;
        private bool showCallWindowSizeInfo;
        private string checkVersionInterval;
        /// <summary>
        /// The token source is created with the view model, so a token can be handed out from
        /// construction on.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
    }
}
