namespace PellaRen.Storage.Models
{
    /// <summary>
    /// A message that carries a file, which the user downloads and opens from the message.
    /// </summary>
    public class FileMessage : Message
    {
        public FileMessage(string buid, string fileName, string fileUrl) : base(buid)
        {
            FileName = fileName;
            FileUrl = fileUrl;
        }

        /// <summary>
        /// The file's name, offered as the name to save it under.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Where the file is downloaded from.
        /// </summary>
        public string FileUrl { get; }

        /// <summary>
        /// Set once the file has been downloaded and written to LocalPath.
        /// </summary>
        public bool IsDownloaded { get; set; }

        /// <summary>
        /// Where the downloaded file was saved; null or empty while it is not on disk.
        /// </summary>
        public string LocalPath { get; set; }
    }
}
