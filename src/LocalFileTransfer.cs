/*
 * Exposes a local directory through the file-transfer interface, so the same calls used for remote
 * sources work on local disk. Callers list a directory's files, copy one file into a memory stream
 * they supply, and build normalized forward-slash paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CALLATIA.DataTransfer
{
    public class LocalFileTransfer : FS, IFileTransfer
    {

           public LocalFileTransfer(IConnectionParams cp) : base(cp)
        {
            
        }

        /// <summary>
        /// Only files directly inside dir are listed, not subfolders; a missing directory yields an
        /// empty list, and the task is already complete when returned.
        /// </summary>
        public Task<List<IRemoteFileProperties>> GetFileListingAsync(string dir)
        {
            List<IRemoteFileProperties> props = new List<IRemoteFileProperties>();

            if (Directory.Exists(dir))
            {

                DirectoryInfo localDirInfo = new DirectoryInfo(dir);
                foreach (FileInfo fileInfo in localDirInfo.GetFiles())
                {
                    // Size falls back to -1 if the file disappears between enumeration and the
                    // existence check.
                    RemoteFileProperties theseProps = new RemoteFileProperties()
                    {
                        Name = fileInfo.Name,
                        Directory = dir,
                        FullName = fileInfo.FullName,
                        Created = fileInfo.CreationTime,
                        Modified = fileInfo.LastWriteTime,
                        FileType = FileSystemObjectType.File,
                        Size = File.Exists(fileInfo.FullName) ? new FileInfo(fileInfo.FullName).Length : -1
                    };
               props.Add(theseProps);
                }
            }
            return Task.FromResult(props);
        }

        /// <summary>
        /// Returns false without touching ms when the file is missing; otherwise bytes are written
        /// at ms's current position, so callers must rewind before reading.
        /// </summary>
        public async Task<bool> GetFileStreamAsync(IConnectionParams cp, string directory, string fileName, MemoryStream ms)
        {
            if (File.Exists(System.IO.Path.Combine(directory, fileName)))
            {
                // FileShare.ReadWrite lets the read proceed while another process holds the file
                // open for writing.
                using (FileStream fs = File.Open(System.IO.Path.Combine(directory, fileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    await fs.CopyToAsync(ms);
                }
            }

            else
            {
                return false;
            }

            return true;

        }

        public string VerifyDirectoryExists(string baseDir, string targetDirRel)
        {
            // Runs of slashes collapse to one, e.g. "C:/data/" and "in//" join to "C:/data/in/";
            // backslashes are left as they are.
            string targetDirFormatted = System.Text.RegularExpressions.Regex.Replace(baseDir + "/" + targetDirRel, "\\/+", "/");
            return targetDirFormatted.TrimEnd('/'); //remove trailing / 
        }




    }
}
