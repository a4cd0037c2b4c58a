/*
 * Chooses a remote transfer handler from the connection's protocol when constructed and exposes it
 * as Handler; disposing this object disposes that handler.
 */
using System;

namespace CALLATIA.DataTransfer
{
    public sealed class RemoteTransfer : IDisposable
    {
        public IRemoteFileTransfer Handler { get; private set; }

        public RemoteTransfer(IConnectionParams cp)
        {
            Handler = SetRemoteTransferHandler(cp);
        }


        private IRemoteFileTransfer SetRemoteTransferHandler(IConnectionParams cp)
        {
            switch (cp.Proto)
            {
                case DistributionMethod.FTP:
                case DistributionMethod.FTPS:
                    return new FTP(cp);

                case DistributionMethod.SFTP:
                case DistributionMethod.SCP:
                    return new SFTP(cp);

                // Any other protocol leaves Handler null, so callers must check it before use.
                default:
                    return null;
            }
        }


        /// <summary>
        /// The null check covers unsupported protocols, where no handler was created.
        /// </summary>
        public void Dispose() => Handler?.Dispose();
    }
}
