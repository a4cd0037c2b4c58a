/*
 * One remote directory entry as built by the FTP and SFTP listings: name, containing folder, full
 * path, timestamps and type.
 */
using System;

namespace CALLATIA.DataTransfer
{
    public interface IRemoteFileProperties
    {
        string Name { get; set; }
        string? Directory { get; set; }
        string FullName { get; set; }
        DateTime Modified { get; set; }
        DateTime Created { get; set; }
        FileSystemObjectType FileType { get; set; }
    }
}
