/*
 * Shared enums: FileSystemObjectType tags listing entries, CopyDirection picks the branch in
 * TransferFileAsync, CopydoneIndicationMode travels in the connection parameters, and
 * DistributionMethod picks the class in RemoteFileTransfer.Create.
 */
using System.IO;
using Microsoft.Extensions.Http;

namespace CALLATIA.DataTransfer
{
    public enum FileSystemObjectType
    {
        Unknown,
        File,
        Directory,
        Link
    }
    public enum CopyDirection
    {
        None,
        GET,
        PUT
    }
    public enum CopydoneIndicationMode
    {
        None,
        CopydoneFile,
        RenameAfterCopy
    }

    public enum DistributionMethod {
        None,
        SFTP,
        FTP,
        FTPS,
        SCP,
        Facebook,
        LocalFileSystem = 10,
        RemoteFileSystem = 20
    }
}
