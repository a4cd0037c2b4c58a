using FluentFTP;
using Renci.SshNet;
using Serilog;
using System;

namespace CALLATIA.DataTransfer
{
    public sealed class RemoteTransferHandler : IDisposable
    {
        private IRemoteFileTransfer Handler;

        public RemoteTransferHandler()
        {
        }

        public IRemoteFileTransfer GetRemoteTransferHandler(IConnectionParams cp)
        {
            switch (cp.Proto)
            {
                case DistributionMethod.FTP:
                case DistributionMethod.FTPS:
                    // The previous client is replaced without disposal; only the last one is
                    // released by Dispose.
                    Handler = new FTP(cp);
                    break;

                case DistributionMethod.SCP:
                case DistributionMethod.SFTP:
                    Handler = new SFTP(cp);
                    break;

                // None, Facebook and any other protocol have no client and give null; Handler keeps
                // any client from an earlier call, which Dispose releases.
                case DistributionMethod.None:
                case DistributionMethod.Facebook:
                default:
                    return null;
            }

            return Handler;
        }

        public void Dispose()
        {
            Handler?.Dispose();
        }
    }
}
