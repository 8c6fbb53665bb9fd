/*
 * Shows a file message with a link that either opens the saved file or downloads it, and navigates
 * to the author's conversation when the alias is clicked. When the bound FileMessage changes and
 * its local file is gone, the message is reset to not downloaded. A download asks for a save path,
 * fetches FileUrl with WebClient, and writes the bytes through FSUtils.WriteFileAsync, whose
 * callback records LocalPath and marks the message downloaded. The downloading field is shared by
 * the click and completion handlers, so only one download runs at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
    /// Interaction logic for BuddyFileMessage.xaml
    /// </summary>
    public partial class BuddyFileMessage : UserControl
    {
        static readonly Logger log = LogManager.GetLogger(typeof(BuddyFileMessage).Name);
        /// <summary>
        /// Set when a download starts and cleared on failure or after the file is written; while it
        /// is set, clicks on the file link do nothing.
        /// </summary>
        bool downloading = false;
        public BuddyFileMessage()
        {
            InitializeComponent();
            DataContextChanged += BuddyFileMessage_DataContextChanged;
        }

        void BuddyFileMessage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FileMessage message = DataContext as FileMessage;
            // File.Exists returns false for a null or empty path, so a message with no LocalPath
            // is also reset here.
            if (message != null && !File.Exists(message.LocalPath))
            {
                message.IsDownloaded = false;
                message.LocalPath = null;
            }
        }
        void AuthorAlias_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The bound Message of the clicked element supplies its Buid as the conversation to
            // open.
            string cid = ((Message)(((FrameworkElement)sender).DataContext)).Buid;
            NavigationManager.NavigateToConversation(cid, true, false);
        }

        private void FileLinkButton_Click(object sender, RoutedEventArgs e)
        {
            if (downloading)
                return;
            FileMessage message = DataContext as FileMessage;
            if (message == null)
                return;
            // A message marked downloaded whose file has since been deleted falls through to the
            // download branch below.
            if (message.IsDownloaded && !File.Exists(message.LocalPath))
            {
                message.IsDownloaded = false; //redownload
                message.LocalPath = "";
            }
            if (message.IsDownloaded && File.Exists(message.LocalPath))
            {
                try
                {
                    Process.Start(message.LocalPath);
                }
                catch (Exception)
                {
                    // If the file can't be opened directly, Explorer is asked to show it selected
                    // in its folder; any failure there is ignored.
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
                    // ShowDialog returns a nullable bool, so both cancel (false) and null end the
                    // click without downloading.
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
                    // Set before the async call; if that call throws, the catch below clears it
                    // again.
                    downloading = true;
                    // The chosen save path is passed as the user state and comes back in the
                    // completion handler as e.UserState.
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
            // With a ProgressPercentage of 42, the header reads "Downloading ... 42%".
            headerText.Text = "Downloading ... " + e.ProgressPercentage + "%";
        }
        void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            string savedFileName = e.UserState as String;
            if (e.Error == null && !String.IsNullOrEmpty(savedFileName))
            {
                // The message is read from DataContext when the download completes, not when it
                // was started.
                var message = DataContext as FileMessage;
                FSUtils.WriteFileAsync(savedFileName, e.Result, () =>
                {
                    // The flag stays set until the bytes are on disk, so clicks made during the
                    // write are ignored too.
                    downloading = false;
                    if(message != null) {
                        message.IsDownloaded = true;
                        message.LocalPath = savedFileName;
                        Utils.InvokeOnUI(() => {
                            this.headerText.Text = "File Downloaded";
                        });
                    }
                     
                });
                
            }
            else
            {
                //not downloaded - show message again;
                headerText.Text = "Sent a file";
                // When there is an error or no save path, the header and flag are reset so the
                // user can click again.
                downloading = false;
            }

        }


    }
}
