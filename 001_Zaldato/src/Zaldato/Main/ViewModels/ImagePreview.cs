/*
 * Model for one attached image: name, path, upload and failure flags, and a preview image whose
 * decode size is PreviewDecodePixelSize.
 */
using Imo.DataModel.Models;
using System.Windows.Media;
using System.Windows;
using System.Runtime.CompilerServices;

namespace Zaldato.Main.ViewModels
{
    /// <summary>
    /// 图片预览模型
    /// </summary>
    public class ImagePreview : BaseModel
    {
        /// <summary>
        /// 预解码尺寸
        /// </summary>
        private const int PreviewDecodePixelSize = 200;
        private string _fileName;
        private string _filePath;
        private bool isUploading;
        private bool isUploadFailed;
        private ImageSource _previewImage;
    }
}
