/*
 * Picks the transfer class from cp.Proto: FTP and FTPS give FTP, SFTP and SCP give SFTP, and every
 * other method gives null, so callers must check the result.
 */
namespace CALLATIA.DataTransfer
{
    public sealed class RemoteFileTransfer
    {
        public static IRemoteFileTransfer Create(IConnectionParams cp)
        {
            switch (cp.Proto)
            {
                case DistributionMethod.FTP:
                case DistributionMethod.FTPS:
                    return new FTP(cp);
                case DistributionMethod.SFTP:
                case DistributionMethod.SCP:
                    return new SFTP(cp);
                default:
                    return null;
            }
        }
    }
}
