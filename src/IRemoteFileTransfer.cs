/*
 * Joins the file transfer contract with IDisposable, so callers can wrap clients in using.
 */
using System;

namespace CALLATIA.DataTransfer
{
    public interface IRemoteFileTransfer : IFileTransfer, IDisposable
    {
    }
}
