/*
 * Shows a file message whose link opens the file already saved on disk, or else downloads it.
 * Whenever the control is bound to a FileMessage whose LocalPath no longer exists, the message is
 * reset to not downloaded. A download asks for a save location, fetches FileUrl with WebClient,
 * and hands the bytes to FSUtils.WriteFileAsync, whose callback records the path and marks the
 * message downloaded. The downloading field is shared by the click handler and both WebClient
 * handlers to keep one download in flight at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using Microsoft.Win32;
using System.Diagnostics;
using PellaRen.Storage.Models;
using PellaRen.Helpers;
using System.IO;
using NLog;
namespace PellaRen.UI.Views.MessageTemplates
{
    /// <summary>
    /// Interaction logic for MeFileMessage.xaml
    /// </summary>
    public partial class MeFileMessage : UserControl
    {
        static readonly Logger log = LogManager.GetLogger(typeof(MeFileMessage).Name);
        /// <summary>
        /// Guards FileLinkButton_Click; it is cleared by the completion handler, or by the catch
        /// when starting the download fails.
        /// </summary>
        bool downloading = false;
        public MeFileMessage()
        {
            InitializeComponent();
            DataContextChanged += MeFileMessage_DataContextChanged;
        }

        void MeFileMessage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FileMessage message = DataContext as FileMessage;
            // A null LocalPath makes File.Exists return false, so messages that were never saved
            // also get IsDownloaded false and a null path.
            if (message != null && !File.Exists(message.LocalPath))
            {
                message.IsDownloaded = false;
                message.LocalPath = null;
            }
        }

        private void FileLinkButton_Click(object sender, RoutedEventArgs e)
        {
            if (downloading)
                return;
            FileMessage message = DataContext as FileMessage;
            if (message == null)
                return;
            // If the message is flagged as downloaded but its file has vanished, the flag is
            // cleared so the check below takes the download branch.
            if (message.IsDownloaded && !File.Exists(message.LocalPath))
            {
                message.IsDownloaded = false; //redownload
                message.LocalPath = "";
            }
            if (message.IsDownloaded && File.Exists(message.LocalPath))
            {
                try
                {
                    // Opens the file with its associated program; on failure the fallback selects
                    // it in Explorer instead, and a second failure is silently dropped.
                    Process.Start(message.LocalPath);
                }
                catch (Exception)
                {
                    try
                    {
                        Process.Start("explorer.exe", string.Format("/select,\"{0}\"", message.LocalPath));
                    }
                    catch (Exception) { }
                }
            }
            else
            {
                try
                {
                    //download
                    SaveFileDialog saveFileDlg = new SaveFileDialog();
                    saveFileDlg.FileName = message.FileName;
                    // Only an explicit OK (true) continues; cancelling returns before any
                    // WebClient is created.
                    if (saveFileDlg.ShowDialog() != true)
                    {
                        return;
                    }

                    var web = new WebClient
                    {
                        Headers =
                {
                    { "User-Agent", UserAgentHelper.GetUA() }
                }
                    };
                    web.DownloadDataCompleted += WebClient_DownloadDataCompleted;
                    web.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                    var url =  message.FileUrl;
                    log.Info("Downloading file: " + url);
                    // Raised before the async call; a throw from Uri or DownloadDataAsync lowers
                    // it again in the catch below.
                    downloading = true;
                    // The save path is the userState argument, which
                    // WebClient_DownloadDataCompleted reads back from e.UserState.
                    web.DownloadDataAsync(new Uri(url), saveFileDlg.FileName);
                }
                catch (Exception ex)
                {
                    log.Error(ex, "Error opening message file link");
                    downloading = false;
                }

            }

        }



        void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The progress text is rebuilt on every event, so a value of 75 gives "Downloading ...
            // 75%".
            headerText.Text = "Downloading ... " + e.ProgressPercentage + "%";
        }
        void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            
            string savedFileName = e.UserState as String;
            if(e.Error == null && !String.IsNullOrEmpty(savedFileName)) {
                var message = DataContext as FileMessage;
                // e.Result holds the whole file in memory; it is written to the chosen path before
                // the callback updates the message.
                FSUtils.WriteFileAsync(savedFileName, e.Result, () =>
                {
                    downloading = false;
                    if (message != null)
                    {
                        message.IsDownloaded = true;
                        message.LocalPath = savedFileName;
                        // Only the header text change is marshalled through Utils.InvokeOnUI.
                        Utils.InvokeOnUI(() =>
                        {
                            this.headerText.Text = "File Downloaded";
                        });
                    }

                });

            }else{
                //not downloaded - show message again;
                headerText.Text = "Sent a file";
                // A failure leaves the message untouched and lowers the flag so another click can
                // retry.
                downloading = false;
            }
            
        }
    }
}
