/*
 * Builds the connection parameters and file lists that the integration tests share, and makes
 * per-test temp directories. Paths are read once into static fields from environment variables
 * with fixed fallbacks. The connection builders read their variables again on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CALLATIA.DataTransfer.Tests;

/// <summary>
/// Where the servers that tests/servers.sh starts listen, and who logs in; environment variables
/// override the script's defaults.
/// </summary>
internal static class TestServers
{
	private static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

	public static readonly string State = Env("CDT_STATE_DIR", "/tmp/callatia-datatransfer-test");
	public static readonly string FtpRoot = Path.Combine(State, "ftp");
	public static readonly string SftpUser = Env("CDT_SFTP_USER", "cdtuser");
	public static readonly string SftpHome = Env("CDT_SFTP_HOME", "/home/" + SftpUser);

	public static ConnectionParams Ftp() => new()
	{
		Proto = DistributionMethod.FTP,
		Host = Env("CDT_HOST", "127.0.0.1"),
		Port = int.Parse(Env("CDT_FTP_PORT", "2121")),
		Username = Env("CDT_FTP_USER", "cdtftp"),
		Password = Env("CDT_FTP_PASSWORD", "cdtftp-pass")
	};

	/// <summary>
	/// A key file leaves Password null. Otherwise a given password overrides the configured one,
	/// which lets a test try a wrong one.
	/// </summary>
	public static ConnectionParams Sftp(string? password = null, string? keyFile = null) => new()
	{
		Proto = DistributionMethod.SFTP,
		Host = Env("CDT_HOST", "127.0.0.1"),
		Port = int.Parse(Env("CDT_SFTP_PORT", "2222")),
		Username = SftpUser,
		Password = keyFile is null ? password ?? Env("CDT_SFTP_PASSWORD", "cdtuser-pass") : null,
		IdentityKeyFilename = keyFile
	};

	public static string NewTempDir()
	{
		// The GUID suffix keeps parallel test instances from sharing a directory.
		string dir = Path.Combine(Path.GetTempPath(), "cdt-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// Pairs each local path with its remote path, in order. The two URL properties stay empty.
	/// </summary>
	public static IList<IFileTransferFileProperties> Files(params (string local, string remote)[] files)
	{
		var list = new List<IFileTransferFileProperties>();
		foreach (var (local, remote) in files)
			list.Add(new FileProperties { FileLocationLocal = local, FileLocationRemote = remote });
		return list;
	}

	/// <summary>
	/// Minimal settable implementation whose empty-string defaults keep every property non-null.
	/// </summary>
	private sealed class FileProperties : IFileTransferFileProperties
	{
		public string FileLocationLocal { get; set; } = "";
		public string FileLocationRemote { get; set; } = "";
		public string FileUrlRemote { get; set; } = "";
		public string FileDownloadUrlRemote { get; set; } = "";
	}
}
