/*
 * Mutable record of one remote entry, filled by the FTP and SFTP listings.
 */
using System;

namespace CALLATIA.DataTransfer
{
    public sealed class RemoteFileProperties : IRemoteFileProperties
    {
        public FileSystemObjectType FileType { get; set; }
        public string Name { get; set; }
        public string? Directory { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue when a listing gives no value, and the SFTP listing never sets
        /// Created.
        /// </summary>
        public DateTime Modified { get; set; } = DateTime.MinValue;
        public DateTime Created { get; set; } = DateTime.MinValue;
        public long? Size { get; set; }
        public string? Hash { get; set; }
    }
}
