/*
 * Wraps a FluentFTP client behind the remote file transfer contract: listing a folder's files,
 * renaming or moving, downloading or uploading a batch of files, and reading one file into memory.
 * The constructor builds one FtpClient, and every method shares it. Each operation first calls
 * TryToConnectIfDisconnected, so the connection opens on first use and reopens if it dropped.
 * Failures are logged through Serilog. Rename and connect turn them into false, while listing,
 * transfer and streaming let client exceptions reach the caller. Dispose disconnects and releases
 * the client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using FluentFTP;
using Serilog;

namespace CALLATIA.DataTransfer
{
    /// <summary>
    /// Calls on one instance share its connection and its working directory, which the PUT path
    /// changes.
    /// </summary>
    public class FTP : IRemoteFileTransfer, IDisposable
    {
        /// <summary>
        /// Used when the configured port is zero or negative.
        /// </summary>
        private const int DefaultPort = 21;
        private FtpClient Client;
        private string Host;

        public FTP(IConnectionParams cp)
        {
            Host = cp.Host;
            // No connection is made here, so a wrong host or password only shows on first use.
            Client = new FtpClient(Host,
                cp.Port > 0 ? cp.Port : DefaultPort,
                cp.Username,
                cp.Password
            );
        }

        /// <summary>
        /// Returns true after a fresh connect, false when connecting threw (the exception is
        /// logged, not rethrown), and null when already connected. Callers here ignore the value,
        /// so a failed connect surfaces as an error from the next client call.
        /// </summary>
        private async Task<bool?> TryToConnectIfDisconnected()
        {
            try
            {
                if (!Client.IsConnected)
                {
                    Log.Debug("FTP: Trying to connect to {Host}", Host);
                    await Client.ConnectAsync();
                    Log.Debug("...OK.\n\tServer: {0}\n\tServer version: {1}",
                        Host, Client.ServerType);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex,
                    "Error in {Class}::{Method}: {ExType}: {ExMesg}",
                    MethodBase.GetCurrentMethod()?.DeclaringType?.Name,
                    MethodBase.GetCurrentMethod()?.Name,
                    ex.GetType().ToString(),
                    ex.Message
                );
                return false;
            }

            return null;
        }

        /// <summary>
        /// Moves or renames on the server, and FtpRemoteExists.Overwrite replaces any existing
        /// target. Any exception from the move is logged and turned into false, so true only means
        /// nothing threw.
        /// </summary>
        private async Task<bool> RenameFileOrDirectoryAsync(string source, string target, bool isDirectory = false)
        {
            try
            {
                await TryToConnectIfDisconnected();
                if (isDirectory)
                {
                    Client.MoveDirectory(source, target, FtpRemoteExists.Overwrite);
                }
                else
                {
                    Client.MoveFile(source, target, FtpRemoteExists.Overwrite);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex,
                    "Error in {Class}::{Method}: {ExType}: {ExMesg}",
                    MethodBase.GetCurrentMethod()?.DeclaringType?.Name,
                    MethodBase.GetCurrentMethod()?.Name,
                    ex.GetType().ToString(),
                    ex.Message
                );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Renaming and moving are one server operation, so this forwards to MoveFileAsync, which
        /// passes isDirectory false.
        /// </summary>
        public Task<bool> RenameFileAsync(string source, string target)
        {
            return MoveFileAsync(source, target);
        }

        public Task<bool> MoveFileAsync(string source, string target)
        {
            return RenameFileOrDirectoryAsync(source, target);
        }

        /// <summary>
        /// Keeps only plain files, so directories and links are dropped. Directory is the dir
        /// argument as given, and exceptions from the listing reach the caller.
        /// </summary>
        public async Task<List<IRemoteFileProperties>> GetFileListingAsync(string dir)
        {
            var result = new List<IRemoteFileProperties>();
            await TryToConnectIfDisconnected();
            var items = await Client.GetListingAsync(dir);
            foreach (var item in items)
            {
                if (item.Type == FtpFileSystemObjectType.File)
                {
                    var remoteFile = new RemoteFileProperties()
                    {
                        Name = item.Name,
                        Directory = dir,
                        FullName = item.FullName,
                        Created = item.Created,
                        Modified = item.Modified,
                        FileType = item.Type == FtpFileSystemObjectType.File ? FileSystemObjectType.File :
                            item.Type == FtpFileSystemObjectType.Directory ? FileSystemObjectType.Directory :
                            item.Type == FtpFileSystemObjectType.Link ? FileSystemObjectType.Link : FileSystemObjectType.Unknown,
                        Size = item.Size
                    };
                    result.Add(remoteFile);
                }
            }

            return result;
        }

        /// <summary>
        /// Handles each entry in list order in one direction and returns false if any entry failed.
        /// After the whole list it waits nodeSyncDelay milliseconds. Directions other than GET and
        /// PUT skip every entry.
        /// </summary>
        public async Task<bool> TransferFileAsync(IConnectionParams cp,
            CopyDirection copyDirection,
            string remoteBaseDir,
            IList<IFileTransferFileProperties> distributionFileList,
            int nodeSyncDelay
        )
        {
            var copyTaskSuccess = true;
            await TryToConnectIfDisconnected();
            foreach (var fileInfo in distributionFileList)
            {
                var localFileName = fileInfo?.FileLocationLocal ?? "";
                if (copyDirection == CopyDirection.GET)
                {
                    var fileSuccess = true;
                    // The remote files listed are written one after another into the one .tmp file.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localFileName + ".tmp"))!);
                    // File.Create truncates any .tmp left by an earlier run. Example:
                    // FileLocationRemote "a.csv,b.csv" with local "out/x.csv" writes a.csv and
                    // then b.csv into out/x.csv.tmp.
                    using (var tmpFile = File.Create(localFileName + ".tmp"))
                    {
                        foreach (var remoteFileName in fileInfo.FileLocationRemote.Split(','))
                        {
                            // &= keeps false once any download fails, but the later names are
                            // still downloaded.
                            fileSuccess &= await Client.DownloadAsync(tmpFile, remoteFileName);
                        }
                    }

                    // We did not have error do the rename after .tmp
                    if (fileSuccess &&
                        fileInfo != null &&
                        File.Exists(localFileName + ".tmp")
                    )
                    {
                        // The old file is removed first, because File.Move without an overwrite
                        // flag throws when the destination exists.
                        if (File.Exists(localFileName))
                        {
                            File.Delete(localFileName);
                        }
                        File.Move(localFileName + ".tmp", localFileName);
                    }
                    else
                    {
                        // On failure the .tmp file stays in place and the entry counts as failed,
                        // while later entries still run.
                        Log.Error(
                            "FTP copy task failed: Could not rename temporary local file {File}.tmp to final name copyTaskSuccess: {Success} FileName: {FileName}",
                            localFileName, fileSuccess, fileInfo?.FileLocationRemote);
                        copyTaskSuccess = false;
                    }
                }
                else if (copyDirection == CopyDirection.PUT)
                {
                    // Example: "/data/out/" becomes "data/out". A null or blank value becomes "",
                    // which the lines below turn into the root "/".
                    var sanitizedRemoteBaseDir = ("/" + remoteBaseDir?.Trim('/')?.Trim()).Trim().Trim('/');
                    var ftpTargetDir = sanitizedRemoteBaseDir == "/" ? "." : sanitizedRemoteBaseDir;
                    Log.Debug("ftp:put directory = " + ftpTargetDir);
                    // Creates the folder when missing and makes it the working directory for each
                    // entry, so the remote name is resolved inside it.
                    if (!Client.DirectoryExists("/" + ftpTargetDir))
                    {
                        await Client.CreateDirectoryAsync("/" + ftpTargetDir);
                    }
                    Client.SetWorkingDirectory("/" + ftpTargetDir);

                    // FtpRemoteExists.Append adds to the end of an existing remote file instead of
                    // replacing it. Only FtpStatus.Success counts as success.
                    var success = await Client.UploadFileAsync(
                        fileInfo?.FileLocationLocal,
                        fileInfo?.FileLocationRemote,
                        FtpRemoteExists.Append
                    );
                    copyTaskSuccess &= success == FtpStatus.Success;
                }
            }

            // Task.Delay takes milliseconds, so 2000 waits two seconds.
            await Task.Delay(nodeSyncDelay);
            return copyTaskSuccess;
        }

        /// <summary>
        /// Downloads directory and fileName joined by Utils.UrlPathCombine into ms, so "out/" and
        /// "a.csv" give "out/a.csv". It returns FluentFTP's result, and exceptions reach the
        /// caller.
        /// </summary>
        public async Task<bool> GetFileStreamAsync(IConnectionParams cp, string directory, string fileName, MemoryStream ms)
        {
            await TryToConnectIfDisconnected();
            var success = await Client.DownloadAsync(ms, Utils.UrlPathCombine(new[] { directory, fileName }));
            return success;
        }

        /// <summary>
        /// Closes an open session before disposing the client.
        /// </summary>
        public void Dispose()
        {
            if (Client != null)
            {
                if (Client.IsConnected)
                {
                    Client.Disconnect();
                }

                Client.Dispose();
            }
        }
    }
}
