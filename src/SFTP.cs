/*
 * Wraps an SSH.NET SftpClient behind the remote file transfer contract and adds a small command
 * runner for create, rename, move and delete. The constructor builds one client with password
 * and/or key authentication and logging hooks. Every operation then calls
 * TryToConnectIfDisconnected, so the connection opens on first use. The client's working directory
 * is shared state: the listing, the upload path and CreateDirectoryIfNotExists change it, and the
 * download path and relative names resolve against wherever it was left. Rename and move run
 * SanitizeCommandInfo, then CreateDirectoryIfNotExists, then one server rename.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Renci.SshNet;
using Renci.SshNet.Async;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using Serilog;

namespace CALLATIA.DataTransfer
{
    public class SFTP : IRemoteFileTransfer, IDisposable
    {
        /// <summary>
        /// Used when the configured port is zero or negative.
        /// </summary>
        private const int DefaultPort = 22;
        private SftpClient Client;
        private string Host;

        public SFTP(IConnectionParams cp)
        {
            Host = cp.Host;
            var authenticationMethods = new List<AuthenticationMethod>();
            // Password authentication is added only when both username and password are non-empty.
            // Key authentication is added whenever a key file name is set, so both methods can be
            // offered, password first. PrivateKeyFile reads the key file right here, so an
            // unreadable key throws from the constructor.
            if (!string.IsNullOrEmpty(cp.Username) && !string.IsNullOrEmpty(cp.Password))
            {
                authenticationMethods.Add(new PasswordAuthenticationMethod(cp.Username, cp.Password));
            }
            if (cp.IdentityKeyFilename != null)
            {
                authenticationMethods.Add(new PrivateKeyAuthenticationMethod(cp.Username,
                    new PrivateKeyFile(cp.IdentityKeyFilename, cp.IdentityKeyPassphrase)));
            }
            var connInfo = new ConnectionInfo(Host,
                cp.Port > 0 ? cp.Port : DefaultPort,
                cp.Username,
                authenticationMethods.ToArray()
            );
            // Nothing connects yet, because the session opens on the first operation.
            Client = new SftpClient(connInfo);

            // Logs errors that the client reports through its ErrorOccurred event.
            Client.ErrorOccurred += (sender, e) =>
            {
                Log.Error(e.Exception,
                    "Error in {Class}::{Method}: {ExType}: {ExMesg}",
                    MethodBase.GetCurrentMethod()?.DeclaringType?.Name,
                    MethodBase.GetCurrentMethod()?.Name,
                    e.GetType().ToString(),
                    e.Exception.Message
                );
            };
            // Logs the server host key fingerprint received during connect.
            Client.HostKeyReceived += (sender, e) => { Log.Debug("Key received: {Fingerprint}", e.FingerPrint); };

        }

        /// <summary>
        /// Returns true after a fresh connect, false when connecting threw and was logged, and null
        /// when already connected. Callers in this class ignore the value, so a failed connect
        /// surfaces as an exception from the next client call.
        /// </summary>
        private bool? TryToConnectIfDisconnected()
        {
            try
            {
                if (!Client.IsConnected)
                {
                    Log.Debug("SFTP: Trying to connect to {Host}", Host);
                    Client.Connect();
                    Log.Debug("...OK.\n\tServer: {0}\n\tServer version: {1}\n\tProtocol version: {2}\n\tBuffer size: {3}\n\tWorking directory: {4}\n\tTimeout: {5}",
                            Host,
                            Client.ConnectionInfo.ServerVersion,
                            Client.ProtocolVersion,
                            Client.BufferSize,
                            Client.WorkingDirectory,
                            Client.ConnectionInfo.Timeout
                    );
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
        /// Changes the client's working directory to dir and lists ".", so the directory stays
        /// changed after the call. Keeping only regular files also drops the "." and ".." entries.
        /// Any failure, a missing dir included, is logged and yields an empty or partial list.
        /// </summary>
        public async Task<List<IRemoteFileProperties>> GetFileListingAsync(string dir)
        {
            var result = new List<IRemoteFileProperties>();
            try
            {
                TryToConnectIfDisconnected();
                Client.ChangeDirectory(dir);
                var items = await Client.ListDirectoryAsync(".");
                foreach (var item in items)
                {
                    if (item.IsRegularFile)
                    {
                        var remoteFile = new RemoteFileProperties()
                        {
                            Name = item.Name,
                            Directory = dir,
                            FullName = item.FullName,
                            Modified = item.LastWriteTime,
                            FileType = item.IsRegularFile ? FileSystemObjectType.File :
                                item.IsDirectory ? FileSystemObjectType.Directory :
                                item.IsSymbolicLink ? FileSystemObjectType.Link : FileSystemObjectType.Unknown,
                            Size = item.Attributes.Size
                        };
                        result.Add(remoteFile);
                    }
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
            }

            return result;
        }

        /// <summary>
        /// Returns false when any step throws (the exception is logged) and true otherwise. A
        /// command of type None does nothing and returns true.
        /// </summary>
        public bool ExecuteCommand(CommandInfo commandInfo)
        {
            try
            {
                TryToConnectIfDisconnected();
                switch (commandInfo.Type)
                {
                    case CommandType.Create:
                        // commandInfo is a by-value copy, so the sanitized fields live only for
                        // this call.
                        SanitizeCommandInfo(ref commandInfo);
                        CreateDirectoryIfNotExists(commandInfo.BaseDir, commandInfo.TargetDir);
                        break;
                    case CommandType.Rename:
                    case CommandType.Move:
                        SanitizeCommandInfo(ref commandInfo);
                        CreateDirectoryIfNotExists(commandInfo.BaseDir, commandInfo.TargetDir);
                        // Joins the non-empty parts with single slashes. Example: BaseDir "/srv/",
                        // SourceDir "in" and ItemName "a.txt" give "/srv/in/a.txt", while ItemName
                        // "/in/a.txt" alone stays "/in/a.txt".
                        var oldPath = string.Join("/", new[]
                            {
                                commandInfo.BaseDir?.TrimEnd('/'),
                                commandInfo.SourceDir?.TrimEnd('/'),
                                commandInfo.ItemName
                            }
                            .Where(x => !string.IsNullOrEmpty(x))
                        );
                        // Example from MoveFileAsync("/in/a.txt", "/out/b.txt"): sanitizing sets
                        // TargetDir "/out" and ItemNameNew "b.txt", so newPath is "/out/b.txt". A
                        // TargetDir of "/" trims to empty and drops out, which leaves a relative
                        // name.
                        var newPath = string.Join("/", new[]
                            {
                                commandInfo.BaseDir?.TrimEnd('/'),
                                commandInfo.TargetDir?.TrimEnd('/'),
                                commandInfo.ItemNameNew
                            }
                            .Where(x => !string.IsNullOrEmpty(x))
                        );
                        // Relative names resolve against the working directory, which
                        // CreateDirectoryIfNotExists has just set.
                        Client.RenameFile(oldPath, newPath);
                        break;
                    case CommandType.Delete:
                        // Delete skips sanitizing and folder creation and uses ItemName as given,
                        // so a relative name resolves against the current working directory.
                        if (commandInfo.ItemType == CommandItemType.Directory)
                        {
                            Client.DeleteDirectory(commandInfo.ItemName);
                        }
                        else
                        {
                            Client.DeleteFile(commandInfo.ItemName);
                        }
                        break;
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
        /// Fills in TargetDir only when BaseDir and TargetDir are both empty; otherwise it leaves
        /// the command unchanged. It takes the command by ref because CommandInfo is a struct, and
        /// the changes must reach ExecuteCommand's copy.
        /// </summary>
        private void SanitizeCommandInfo(ref CommandInfo commandInfo)
        {
            if (string.IsNullOrEmpty(commandInfo.BaseDir) && string.IsNullOrEmpty(commandInfo.TargetDir))
            {
                if (string.IsNullOrEmpty(commandInfo.ItemName))
                {
                    // With no folders and no item name there is nothing to derive a path from.
                    // ExecuteCommand catches this and returns false.
                    throw new Exception("ExecuteCommand::Create: BaseDir and targetDir not specified and no file name given for connetion to " + Host);
                }
                // A new name that is a path gives the target directory; a bare one stays in the item's.
                var targetIsPath = commandInfo.ItemNameNew?.Contains('/') == true;
                var dirs = (targetIsPath ? commandInfo.ItemNameNew : commandInfo.ItemName).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (dirs.Length > 0)
                {
                    // A single segment maps to the root, so "a.txt" gives "/". More segments drop
                    // the last one, so "in/sub/a.txt" gives "/in/sub".
                    commandInfo.TargetDir = dirs.Length == 1 ? "/" : "/" + string.Join("/", dirs.Take(dirs.Length - 1));
                    // A path-shaped new name is cut to its last segment, since its folders now sit
                    // in TargetDir.
                    if (targetIsPath) commandInfo.ItemNameNew = dirs.Last();
                }
            }
        }

        /// <summary>
        /// Names may be bare or slash-separated paths, and SanitizeCommandInfo splits them when no
        /// folders are given.
        /// </summary>
        public struct CommandInfo
        {
            public CommandType Type;
            public CommandItemType ItemType;
            public string BaseDir;
            public string SourceDir;
            public string TargetDir;
            public string ItemName;
            public string ItemNameNew;
        }

        public enum CommandType
        {
            None,
            Create,
            Rename,
            Move,
            Delete
        }

        public enum CommandItemType
        {
            None,
            Directory = 1,
            File = 4
        }

        public Task<bool> RenameFileAsync(string source, string target)
        {
            return MoveFileAsync(source, target);
        }

        /// <summary>
        /// Runs the command synchronously on the caller's thread and wraps its bool in a completed
        /// task. A target with a slash moves the file into that folder and creates the folder if
        /// needed. A bare target renames the file inside the source's folder.
        /// </summary>
        public Task<bool> MoveFileAsync(string source, string target)
        {
            var success = ExecuteCommand(new CommandInfo()
            {
                Type = CommandType.Rename,
                ItemName = source,
                ItemNameNew = target
            });
            return Task.FromResult(success);
        }

        /// <summary>
        /// Downloads or uploads each entry in order, then waits nodeSyncDelay milliseconds. Any
        /// direction other than GET, None included, uploads.
        /// </summary>
        public async Task<bool> TransferFileAsync(IConnectionParams cp,
            CopyDirection copyDirection,
            string remoteBaseDir,
            IList<IFileTransferFileProperties> distributionFileList,
            int nodeSyncDelay
        )
        {
            var copyTaskSuccess = true;
            TryToConnectIfDisconnected();
            foreach (var fileInfo in distributionFileList)
            {
                if (copyDirection == CopyDirection.GET)
                {
                    #region Get file from remote host (source of truth)
                    var localFilePath = fileInfo?.FileLocationLocal;

                    var remoteFileName = fileInfo?.FileLocationRemote;
                    // The remote file is matched by exact, case-sensitive name in the current
                    // working directory, not by path, so it relies on an earlier call having
                    // changed to the right folder. A FileLocationRemote that contains folders
                    // matches no entry.
                    var fileSpec = Client.ListDirectory(".")?.FirstOrDefault(x => x.Name.Equals(remoteFileName));
                    var fileContent = (fileSpec == null)
                        ? Array.Empty<byte>()
                        : Client.ReadAllBytes(fileSpec.FullName);
                    #endregion

                    #region remove existing local file, if any
                    // The local file is deleted before the content is checked, so a missing remote
                    // file leaves no local copy.
                    if (File.Exists(localFilePath))
                    {
                        Log.Debug("Deleting destination file: {1}", localFilePath);
                        File.Delete(localFilePath);
                    }
                    #endregion

                    #region Then if we got the file back, write it to the cache
                    // A zero-byte remote file counts as a failure, the same as a missing one.
                    if (!fileContent.Any())
                    {
                        copyTaskSuccess = false;
                    }
                    else
                    {
                        // WriteAllBytes creates no folders, so the local parent folder must exist.
                        File.WriteAllBytes(localFilePath, fileContent);
                        copyTaskSuccess &= File.Exists(localFilePath);
                    }
                    #endregion
                }
                else
                {
                    #region Send file to remote host
                    Log.Debug("Uploading file to {File}", fileInfo.FileLocationRemote);
                    using (var fileStream = File.OpenRead(fileInfo.FileLocationLocal))
                    {
                        // Example: "out/a.txt" becomes "/out/a.txt", splits into ["out", "a.txt"]
                        // and gives "/out", while a bare "a.txt" gives "/". The folder must
                        // already exist, because ChangeDirectory does not create it.
                        var remoteFileLocation = (fileInfo.FileLocationRemote.StartsWith("/") ? "" : "/") + fileInfo.FileLocationRemote;
                        var allDirs = remoteFileLocation.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                        var remoteDir =
                            allDirs.Length == 1 ?
                                "/" :
                                "/" + string.Join("/", allDirs, 0, allDirs.Length - 1);
                        Client.ChangeDirectory(remoteDir);
                        // The upload keeps the remote file name inside that folder, and true lets
                        // it overwrite an existing remote file.
                        Client.UploadFile(fileStream, Path.GetFileName(fileInfo.FileLocationRemote), true);
                        copyTaskSuccess = true;
                    }
                    #endregion
                }
            }

            await Task.Delay(nodeSyncDelay);
            return copyTaskSuccess;
        }

        /// <summary>
        /// Task.Yield hands control back to the caller before the blocking listing and read. The
        /// file is matched by exact name within directory, read whole and written to ms at its
        /// current position; a null ms is skipped. Returns true only when at least one byte was
        /// read.
        /// </summary>
        public async Task<bool> GetFileStreamAsync(IConnectionParams cp, string directory, string fileName, MemoryStream ms)
        {
            TryToConnectIfDisconnected();
            await Task.Yield();

            var fileSpec = Client.ListDirectory(directory)?.FirstOrDefault(x => x.Name.Equals(fileName));
            var fileContent = (fileSpec == null) ? Array.Empty<byte>() : Client.ReadAllBytes(fileSpec.FullName);
            ms?.Write(fileContent, 0, fileContent.Length);
            return fileContent.Any();
        }

        /// <summary>
        /// Ensures that baseDir/path exists, creates missing folders one level at a time and
        /// returns the combined path. It also leaves the working directory at that folder. Example:
        /// baseDir "/srv" and path "a/b" give "/srv/a/b", and both empty give "/".
        /// </summary>
        private string CreateDirectoryIfNotExists(string baseDir, string path)
        {
            var relativePath = $"{baseDir?.TrimEnd('/')}/{path?.Trim('/')}".TrimEnd('/');
            var workingDir = string.IsNullOrWhiteSpace(relativePath) ? "/" : relativePath;
            if (!Client.Exists(workingDir))
            {
                var dirs = path?.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                // guard against dir creation run away during testing and unintentional errors
                if (dirs != null && dirs.Length < 10)
                {
                    // A path of ten or more segments skips this block, so nothing is created and
                    // no error is raised. Otherwise the walk starts by changing into baseDir (the
                    // root when it is empty), so baseDir must exist.
                    var sbPath = new StringBuilder(baseDir);
                    Client.ChangeDirectory(string.IsNullOrEmpty(baseDir) ? "/" : baseDir);
                    foreach (var directory in dirs)
                    {
                        sbPath.Append($"/{directory}");
                        var tmpPath = sbPath.ToString();
                        if (!Client.Exists(tmpPath))
                        {
                            Log.Information("File transfer: Creating {Directory} --> {Host}:{Port}",
                                tmpPath, Client.ConnectionInfo.Host, Client.ConnectionInfo.Port);
                            // Created relative to the working directory, which is the parent set
                            // in the previous step.
                            Client.CreateDirectory(directory);
                        }

                        Client.ChangeDirectory(tmpPath);
                    }
                }
            }
            else
            {
                Client.ChangeDirectory(workingDir);
            }

            return workingDir;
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

    public static class Utils
    {
        /// <summary>
        /// Joins the parts with exactly one slash at each seam, so ["out/", "/a.csv"] gives
        /// "out/a.csv". A single part comes back unchanged, and an empty array makes Aggregate
        /// throw InvalidOperationException.
        /// </summary>
        public static string UrlPathCombine(string[] paths)
        {
            return paths.Aggregate((current, path) => current.TrimEnd('/') + "/" + path.TrimStart('/'));
        }

        /// <summary>
        /// A null or empty list gives an empty string; otherwise the items are joined by their
        /// ToString using the given separator.
        /// </summary>
        public static string ListToCommaDelimitedString<T>(List<T> list, string separator)
        {
            if (list == null || list?.Count <= 0)
                return string.Empty;
            else
                return string.Join(separator, list);
        }
    }
}
