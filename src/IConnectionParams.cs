/*
 * Endpoint, credential and option values for one remote target. FTP and SFTP read the host, port
 * and credentials from it, and RemoteFileTransfer.Create picks the class from Proto.
 */
namespace CALLATIA.DataTransfer
{
    public interface IConnectionParams
    {
        string AppIdentity { get; set; }
        string AppSecret { get; set; }
        string AppToken { get; set; }
        string ClientToken { get; set; }
        CopydoneIndicationMode CopydoneIndicator { get; set; }
        string DistributionBaseDir { get; set; }
        string Host { get; set; }
        string IdentityKeyFilename { get; set; }
        string IdentityKeyPassphrase { get; set; }
        string Password { get; set; }
        /// <summary>
        /// Zero or less makes FTP and SFTP use their default ports.
        /// </summary>
        int Port { get; set; }
        DistributionMethod Proto { get; set; }
        string ResourceID { get; set; }
        string ResourceOwner { get; set; }
        string Username { get; set; }
        string WebBaseUrl { get; set; }
    }
}
