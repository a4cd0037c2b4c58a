// Stand-in for the SshNet.Async package, which the package registry here does not serve.
// It holds only the one member that SFTP.cs calls and hands the work on to SSH.NET's own
// BeginListDirectory/EndListDirectory.
using System.Collections.Generic;
using System.Threading.Tasks;
using Renci.SshNet.Sftp;

namespace Renci.SshNet.Async
{
    public static class SftpClientExtensions
    {
        public static Task<IEnumerable<SftpFile>> ListDirectoryAsync(this SftpClient client, string path)
        {
            return Task.Factory.FromAsync(client.BeginListDirectory(path, null, null), client.EndListDirectory);
        }
    }
}
