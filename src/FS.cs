/*
 * Implements IFileTransfer on the local file system: listing a directory, reading a file into a
 * MemoryStream, moving files, and copying a file list to or from a base directory. Move and copy
 * errors are logged through Serilog and returned as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Renci.SshNet;
using System.Text.RegularExpressions;
using Serilog;

namespace CALLATIA.DataTransfer;

public class FS : IFileTransfer
{
	public FS(IConnectionParams cp)
	{
	}

	public Task<List<IRemoteFileProperties>> GetFileListingAsync(string dir)
	{
		// A missing directory gives an empty list, and only files directly inside dir are listed.
		List<IRemoteFileProperties> lst = new();

		if (Directory.Exists(dir))
		{
			DirectoryInfo directoryInfo = new(dir);
			foreach (var currentFileInfo in directoryInfo.GetFiles())
			{
				RemoteFileProperties rfi = new RemoteFileProperties()
				{
					Name = currentFileInfo.Name,
					Directory = dir,
					FullName = currentFileInfo.FullName,
					Created = currentFileInfo.CreationTime,
					Modified = currentFileInfo.LastWriteTime,
					FileType = FileSystemObjectType.File,
					Size = File.Exists(currentFileInfo.FullName) ? (new FileInfo(currentFileInfo.FullName)).Length : -1
				};
				lst.Add(rfi);
			}
		}

		return Task.FromResult(lst);
	}

	public async Task<bool> GetFileStreamAsync(IConnectionParams cp, string directory, string fileName, MemoryStream ms)
	{
		// A missing file returns false; nothing is created.
		if (!File.Exists(directory + '/' + fileName)) return false;
		// After the copy, ms is positioned at its end, so callers must rewind it before reading.
		using (FileStream fileStream = new FileStream(directory + '/' + fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
		{
			await fileStream.CopyToAsync(ms);
		}
		return true;
	}

	public Task<bool> RenameFileAsync(string source, string target) { return MoveFileAsync(source, target); }

	public Task<bool> MoveFileAsync(string source, string target)
	{
		try
		{
			FileInfo fi = new FileInfo(source);
			// A missing source moves nothing, yet the method still returns true.
			if (fi.Exists) fi.MoveTo(target);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error in {Class}::{Method}: {ExMesg}", System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType?.Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name, ex.Message);
			return Task.FromResult(false);
		}
		return Task.FromResult(true);
	}

	public async Task<bool> TransferFileAsync(IConnectionParams cp, CopyDirection copyDirection, string remoteBaseDir, IList<IFileTransferFileProperties> distributionFileList, int nodeSyncDelay)
	{
		bool copyTaskSuccess = true;
		foreach (var fileInfo in distributionFileList)
		{
			try
			{
				// The joined path is the destination for PUT and the source for GET.
				string targetPath = VerifyDirectoryExists(remoteBaseDir, fileInfo.FileLocationRemote);
				if (copyDirection == CopyDirection.PUT)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
					File.Copy(fileInfo.FileLocationLocal, targetPath, true);
				}
				else if (copyDirection == CopyDirection.GET)
				{
					File.Copy(targetPath, fileInfo.FileLocationLocal, true);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error in {Class}::{Method}: {ExMesg}", System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType?.Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name, ex.Message);
				// One failed file does not stop the loop: the rest are still copied, and the
				// result becomes false.
				copyTaskSuccess = false;
			}
		}

		// The wait of nodeSyncDelay milliseconds happens on every call, even after failures.
		await Task.Delay(nodeSyncDelay);
		return copyTaskSuccess;
	}

	public string VerifyDirectoryExists(string baseDir, string targetDirRel)
	{
		// Example: "/data/" and "//in/a.txt" join to "/data///in/a.txt", which collapses to
		// "/data/in/a.txt"; any trailing slash is then trimmed.
		string tmp = Regex.Replace(baseDir + '/' + targetDirRel, "\\/+", "/");
		
		return tmp.TrimEnd(new char[] { '/' });
	}
}
