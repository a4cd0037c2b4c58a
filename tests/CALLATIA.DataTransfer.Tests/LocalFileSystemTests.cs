/*
 * Tests the local file system client, the local transfer client and the protocol factories without
 * any server, using a fresh temp directory per test instance. The FS checks cover listing,
 * streaming, moving, transfers into new directories and path joining. The closing theory checks
 * that three entry points pick the same client type for each protocol.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CALLATIA.DataTransfer.Tests;

public class LocalFileSystemTests
{
	private readonly string _dir = TestServers.NewTempDir();
	/// <summary>
	/// Only the protocol is set, because local access needs no host or login.
	/// </summary>
	private readonly ConnectionParams _cp = new() { Proto = DistributionMethod.LocalFileSystem };

	[Fact]
	public async Task FsListsFilesOnlyAndNothingForAMissingDirectory()
	{
		File.WriteAllText(Path.Combine(_dir, "a.txt"), "a");
		Directory.CreateDirectory(Path.Combine(_dir, "sub"));
		IFileTransfer fs = new FS(_cp);

		var listing = await fs.GetFileListingAsync(_dir);

		Assert.Equal("a.txt", Assert.Single(listing).Name);
		// A missing directory gives an empty listing rather than an exception.
		Assert.Empty(await fs.GetFileListingAsync(Path.Combine(_dir, "missing")));
	}

	[Fact]
	public async Task FsReadsAFileIntoAStream()
	{
		File.WriteAllText(Path.Combine(_dir, "a.txt"), "content");
		var ms = new MemoryStream();

		Assert.True(await new FS(_cp).GetFileStreamAsync(_cp, _dir, "a.txt", ms));
		Assert.Equal("content", System.Text.Encoding.UTF8.GetString(ms.ToArray()));
		Assert.False(await new FS(_cp).GetFileStreamAsync(_cp, _dir, "missing.txt", new MemoryStream()));
		// A failed read must not leave an empty file behind.
		Assert.False(File.Exists(Path.Combine(_dir, "missing.txt")));
	}

	[Fact]
	public async Task FsMovesAFileAndGivesFalseWhenTheTargetExists()
	{
		string source = Path.Combine(_dir, "a.txt"), target = Path.Combine(_dir, "b.txt");
		File.WriteAllText(source, "a");
		IFileTransfer fs = new FS(_cp);

		Assert.True(await fs.MoveFileAsync(source, target));
		Assert.False(File.Exists(source));
		File.WriteAllText(source, "again");
		// The move will not overwrite an existing target and returns false instead of throwing.
		Assert.False(await fs.MoveFileAsync(source, target));
	}

	[Fact]
	public async Task FsTransferPutsIntoANewDirectoryAndGetsBack()
	{
		string local = Path.Combine(_dir, "a.txt"), back = Path.Combine(_dir, "back.txt");
		File.WriteAllText(local, "payload");
		IFileTransfer fs = new FS(_cp);

		// The leading and doubled slashes in the remote path collapse under the base, giving
		// out/new/sub/a.txt, and the missing folders are created.
		Assert.True(await fs.TransferFileAsync(_cp, CopyDirection.PUT, _dir + "/out/", TestServers.Files((local, "/new//sub/a.txt")), 0));
		Assert.Equal("payload", File.ReadAllText(Path.Combine(_dir, "out/new/sub/a.txt")));
		Assert.True(await fs.TransferFileAsync(_cp, CopyDirection.GET, _dir + "/out", TestServers.Files((back, "new/sub/a.txt")), 0));
		Assert.Equal("payload", File.ReadAllText(back));
		Assert.False(await fs.TransferFileAsync(_cp, CopyDirection.GET, _dir + "/out", TestServers.Files((back, "missing.txt")), 0));
	}

	[Fact]
	public void FsVerifyDirectoryExistsJoinsAndCollapsesSlashes()
	{
		// Example: "/data/" plus "/in//x/" joins to "/data/in/x", with slashes collapsed and no
		// trailing slash.
		Assert.Equal("/data/in/x", new FS(_cp).VerifyDirectoryExists("/data/", "/in//x/"));
	}

	[Fact]
	public async Task LocalFileTransferListsAndStreamsThroughItsOwnMembers()
	{
		File.WriteAllText(Path.Combine(_dir, "a.txt"), "content");
		Directory.CreateDirectory(Path.Combine(_dir, "sub"));
		IFileTransfer local = new LocalFileTransfer(_cp);
		var ms = new MemoryStream();

		Assert.Equal(new[] { "a.txt" }, (await local.GetFileListingAsync(_dir)).Select(x => x.Name));
		// The file is held open for writing with ReadWrite sharing, so the read must open it with
		// sharing that tolerates a concurrent writer.
		using (new FileStream(Path.Combine(_dir, "a.txt"), FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
			Assert.True(await local.GetFileStreamAsync(_cp, _dir, "a.txt", ms));
		Assert.Equal("content", System.Text.Encoding.UTF8.GetString(ms.ToArray()));
		Assert.False(await local.GetFileStreamAsync(_cp, _dir, "missing.txt", new MemoryStream()));
		Assert.False(File.Exists(Path.Combine(_dir, "missing.txt")));
	}

	[Theory]
	[InlineData(DistributionMethod.FTP, typeof(FTP))]
	[InlineData(DistributionMethod.FTPS, typeof(FTP))]
	[InlineData(DistributionMethod.SFTP, typeof(SFTP))]
	[InlineData(DistributionMethod.SCP, typeof(SFTP))]
	[InlineData(DistributionMethod.None, null)]
	[InlineData(DistributionMethod.LocalFileSystem, null)]
	public void FactoriesPickTheClientForTheProtocol(DistributionMethod proto, System.Type? expected)
	{
		var cp = new ConnectionParams { Proto = proto, Host = "127.0.0.1", Username = "u", Password = "p" };
		using var transfer = new RemoteTransfer(cp);
		using var handler = new RemoteTransferHandler();
		// The handler is first asked for an FTP client, so the later call checks that a second
		// request with another protocol returns that protocol's type.
		handler.GetRemoteTransferHandler(new ConnectionParams { Proto = DistributionMethod.FTP, Host = "127.0.0.1" });

		// None and LocalFileSystem give null from every entry point. FTPS shares the FTP client,
		// and SCP shares the SFTP client.
		Assert.Equal(expected, RemoteFileTransfer.Create(cp)?.GetType());
		Assert.Equal(expected, transfer.Handler?.GetType());
		Assert.Equal(expected, handler.GetRemoteTransferHandler(cp)?.GetType());
	}
}
