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

                // None and Facebook assign nothing, so Handler keeps any client from an earlier
                // call and that is returned; on a first call it stays null.
                case DistributionMethod.None:
                case DistributionMethod.Facebook:
                    break;
            }

            return Handler;
        }

        public void Dispose()
        {
            Handler?.Dispose();
        }
    }
}
