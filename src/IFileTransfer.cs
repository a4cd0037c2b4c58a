/*
 * Declares remote file operations and the per-file records they exchange: local and remote
 * locations, remote URLs, and optionally inline content with an item count.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CALLATIA.DataTransfer
{
    public interface IFileTransfer
    {
        Task<List<IRemoteFileProperties>> GetFileListingAsync(string currentDirectory);
        Task<bool> GetFileStreamAsync(
            IConnectionParams cp,
            string directory,
            string fileName,
            MemoryStream ms
        );
        /// <summary>
        /// copyDirection picks download or upload for the whole list, and nodeSyncDelay is a wait
        /// in milliseconds after it.
        /// </summary>
        Task<bool> TransferFileAsync(
            IConnectionParams cp,
            CopyDirection copyDirection,
            string remoteBaseDir,
            IList<IFileTransferFileProperties> distributionFileList,
            int nodeSyncDelay
        );
        Task<bool> RenameFileAsync(string source, string target);
        Task<bool> MoveFileAsync(string source, string target);
    }

    public interface IFileTransferFileContentProperties : IFileTransferFileProperties
    {
        int FileItemsCount { get; set; }
        string FileContent { get; set; }
    }

    /// <summary>
    /// On the FTP download path, FileLocationRemote may hold several comma-separated remote names,
    /// and they are joined into one local file.
    /// </summary>
    public interface IFileTransferFileProperties
    {
        string FileLocationLocal { get; set; }
        string FileLocationRemote { get; set; }
        string FileUrlRemote { get; set; }
        string FileDownloadUrlRemote { get; set; }
    }
}
