/*
 * Each test instance gets a unique remote directory name and its own local temp directory. It
 * builds the client through the factory from the same connection parameters it then passes to each
 * transfer.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CALLATIA.DataTransfer.Tests;

/// <summary>
/// Against the FTP server that tests/servers.sh starts; its root is a local directory, which the
/// tests fill and read directly.
/// </summary>
public class FtpTests
{
	private readonly string _name = "t" + Guid.NewGuid().ToString("N");
	private readonly string _local = TestServers.NewTempDir();

	/// <summary>
	/// Writes straight into the server root, creating parent folders, and returns the path for
	/// later checks.
	/// </summary>
	private string Seed(string relativePath, string content)
	{
		string path = Path.Combine(TestServers.FtpRoot, relativePath);
		Directory.CreateDirectory(Path.GetDirectoryName(path)!);
		File.WriteAllText(path, content);
		return path;
	}

	[Fact]
	public async Task PutsTwoFilesIntoANewBaseDirectoryAndListsFilesOnly()
	{
		File.WriteAllText(Path.Combine(_local, "orders.csv"), "o");
		File.WriteAllText(Path.Combine(_local, "stock.csv"), "s");
		var cp = TestServers.Ftp();
		using var ftp = RemoteFileTransfer.Create(cp);

		// For PUT, the base directory does not exist yet, so the transfer is expected to create it
		// and store each file under its remote name.
		Assert.True(await ftp.TransferFileAsync(cp, CopyDirection.PUT, _name,
			TestServers.Files((Path.Combine(_local, "orders.csv"), "orders.csv"), (Path.Combine(_local, "stock.csv"), "stock.csv")), 0));
		// The subdirectory makes the listing prove that directories are left out.
		Directory.CreateDirectory(Path.Combine(TestServers.FtpRoot, _name, "sub"));

		var listing = await ftp.GetFileListingAsync("/" + _name);
		Assert.Equal(new[] { "orders.csv", "stock.csv" }, listing.Select(x => x.Name).OrderBy(x => x));
		Assert.Equal("s", File.ReadAllText(Path.Combine(TestServers.FtpRoot, _name, "stock.csv")));
	}

	[Fact]
	public async Task GetsToTheLocalPathAsGiven()
	{
		Seed(_name + "/in.csv", "remote");
		string target = Path.Combine(_local, "out", "in.csv");
		var cp = TestServers.Ftp();
		using var ftp = RemoteFileTransfer.Create(cp);

		// With an empty base, the remote path is used as given. The local out folder does not
		// exist yet, and no .tmp file may remain beside the result.
		Assert.True(await ftp.TransferFileAsync(cp, CopyDirection.GET, "", TestServers.Files((target, "/" + _name + "/in.csv")), 0));
		Assert.Equal("remote", File.ReadAllText(target));
		Assert.False(File.Exists(target + ".tmp"));
	}

	[Fact]
	public async Task GetsEachFileAfterAFailedOneAndJoinsTheRemoteFilesListed()
	{
		Seed(_name + "/head.csv", "h;");
		Seed(_name + "/rows.csv", "r");
		string joined = Path.Combine(_local, "joined.csv");
		var cp = TestServers.Ftp();
		using var ftp = RemoteFileTransfer.Create(cp);

		// The missing first file makes the overall result false, yet the second entry is still
		// downloaded. Its comma-separated remote list is concatenated in order into one local
		// file, so head then rows gives h;r.
		Assert.False(await ftp.TransferFileAsync(cp, CopyDirection.GET, "", TestServers.Files(
			(Path.Combine(_local, "missing.csv"), "/" + _name + "/missing.csv"),
			(joined, "/" + _name + "/head.csv,/" + _name + "/rows.csv")), 0));
		Assert.Equal("h;r", File.ReadAllText(joined));
		Assert.False(File.Exists(joined + ".tmp"));
	}

	[Fact]
	public async Task StreamsAFileFromTheDirectoryGiven()
	{
		Seed(_name + "/data.txt", "streamed");
		var cp = TestServers.Ftp();
		using var ftp = RemoteFileTransfer.Create(cp);
		var ms = new MemoryStream();

		Assert.True(await ftp.GetFileStreamAsync(cp, "/" + _name, "data.txt", ms));
		Assert.Equal("streamed", System.Text.Encoding.UTF8.GetString(ms.ToArray()));
	}

	[Fact]
	public async Task MovesARemoteFile()
	{
		string source = Seed(_name + "/a.txt", "a");
		using var ftp = RemoteFileTransfer.Create(TestServers.Ftp());

		Assert.True(await ftp.MoveFileAsync("/" + _name + "/a.txt", "/" + _name + "/b.txt"));
		Assert.False(File.Exists(source));
		Assert.True(File.Exists(Path.Combine(TestServers.FtpRoot, _name, "b.txt")));
	}
}
