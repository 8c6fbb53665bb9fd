/*
 * View model of the feedback form: the text content, image previews, the commands for adding and
 * removing images, cancelling and submitting, a submitting flag, and log and temporary log folders
 * under the app data path. Images are limited in count, size and extension by the constants below.
 */
using Imo.CommonHelper;
using Imo.Dispatcher;
using Imo.Dispatcher.Base;
using Zaldato.Main.Helper;
using Zaldato.Main.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;

namespace Zaldato.Main.ViewModels
{
    /// <summary>
    /// 发送反馈的ViewModel
    /// </summary>
    public class SendFeedbackViewModel : BaseViewModel
    {
        private const int MaxImageCount = 5;
        /// <summary>
        /// 5 * 1024 * 1024 is 5,242,880 bytes, which is 5 MiB.
        /// </summary>
        private const long MaxImageSizeBytes = 5 * 1024 * 1024;
        /// <summary>
        /// Entries include the leading dot, and OrdinalIgnoreCase makes an upper-case .PNG match as
        /// well.
        /// </summary>
        private static readonly HashSet<string> SupportedImageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".gif", ".jpeg", ".jpg", ".png"
        };
        private static string LogDirPath = AppHelper.AppDataPath + Path.DirectorySeparatorChar + DefaultConstants.APP_LOG_DIR;
        /// <summary>
        /// 临时文件夹
        /// </summary>
        private static string TempLogDirPath = Path.Combine(AppHelper.AppDataPath, "FeedbackLogsTemp");
        private readonly ObservableCollection<ImagePreview> imagePreviews;
        private ICommand addImageCommand;
        private ICommand removeImageCommand;
        private ICommand cancelCommand;
        private ICommand submitCommand;
        private bool isSubmitting;
        private string content;
    }
}
