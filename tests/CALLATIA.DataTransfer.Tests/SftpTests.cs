/*
 * Each instance has a unique name for its remote directory or file and its own local temp
 * directory. The home directory is visible on this machine, so results are checked with plain file
 * calls. The static import brings in the command types nested in SFTP.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static CALLATIA.DataTransfer.SFTP;

namespace CALLATIA.DataTransfer.Tests;

/// <summary>
/// Against the SFTP server that tests/servers.sh starts; its user's home directory is on this
/// machine, where the tests check what the client did.
/// </summary>
public class SftpTests
{
	private readonly string _name = "t" + Guid.NewGuid().ToString("N");
	private readonly string _local = TestServers.NewTempDir();
	private readonly string _home = TestServers.SftpHome;

	private string Local(string name, string content)
	{
		string path = Path.Combine(_local, name);
		File.WriteAllText(path, content);
		return path;
	}

	[Fact]
	public async Task PutsListsStreamsAndGets()
	{
		var cp = TestServers.Sftp();
		// The cast gives access to ExecuteCommand for building the test's directory.
		using var sftp = (SFTP)new RemoteTransfer(cp).Handler;
		string dir = _home + "/" + _name;

		// A Create command given only a full item path must succeed and leave dir in place for the
		// PUT below.
		Assert.True(sftp.ExecuteCommand(new CommandInfo { Type = CommandType.Create, ItemName = dir + "/sub/x.txt" }));
		Assert.True(await sftp.TransferFileAsync(cp, CopyDirection.PUT, "", TestServers.Files((Local("a.txt", "payload"), dir + "/a.txt")), 0));

		Assert.Equal("a.txt", Assert.Single(await sftp.GetFileListingAsync(dir)).Name);
		var ms = new MemoryStream();
		Assert.True(await sftp.GetFileStreamAsync(cp, dir, "a.txt", ms));
		Assert.Equal("payload", System.Text.Encoding.UTF8.GetString(ms.ToArray()));

		string back = Path.Combine(_local, "back", "a.txt");
		Directory.CreateDirectory(Path.GetDirectoryName(back)!);
		// The relative name is expected to resolve in dir, the directory the listing and stream
		// calls just used, so this step depends on their order.
		Assert.True(await sftp.TransferFileAsync(cp, CopyDirection.GET, "", TestServers.Files((back, "a.txt")), 0));
		Assert.Equal("payload", File.ReadAllText(back));
		File.Delete(back);
		// The missing first file makes the result false, but the second entry is still downloaded.
		Assert.False(await sftp.TransferFileAsync(cp, CopyDirection.GET, "", TestServers.Files((back + ".none", "missing.txt"), (back, "a.txt")), 0));
		Assert.Equal("payload", File.ReadAllText(back));
	}

	[Fact]
	public async Task RenamesInTheSourceDirectory()
	{
		var cp = TestServers.Sftp();
		using var sftp = RemoteFileTransfer.Create(cp);
		Assert.True(await sftp.TransferFileAsync(cp, CopyDirection.PUT, "", TestServers.Files((Local("a.txt", "a"), _home + "/" + _name + ".txt")), 0));

		// A target with no directory is a new name in the source's own directory. A full-path
		// target moves the file into another folder, which does not exist beforehand.
		Assert.True(await sftp.MoveFileAsync(_home + "/" + _name + ".txt", _name + "-renamed.txt"));
		Assert.True(File.Exists(_home + "/" + _name + "-renamed.txt"));
		Assert.True(await sftp.MoveFileAsync(_home + "/" + _name + "-renamed.txt", _home + "/" + _name + "/moved.txt"));
		Assert.True(File.Exists(_home + "/" + _name + "/moved.txt"));
	}

	[Fact]
	public async Task ExecuteCommandCreatesMovesAndDeletes()
	{
		var cp = TestServers.Sftp();
		using var sftp = (SFTP)RemoteFileTransfer.Create(cp);
		string dir = _home + "/" + _name;

		// Create joins BaseDir and TargetDir and builds the nested in folder.
		Assert.True(sftp.ExecuteCommand(new CommandInfo { Type = CommandType.Create, BaseDir = _home, TargetDir = _name + "/in" }));
		Assert.True(Directory.Exists(dir + "/in"));
		Assert.True(await sftp.TransferFileAsync(cp, CopyDirection.PUT, "", TestServers.Files((Local("a.txt", "a"), dir + "/in/a.txt")), 0));

		// Move resolves SourceDir and TargetDir under BaseDir, creates the missing out/new folder
		// and renames a.txt to b.txt on the way.
		Assert.True(sftp.ExecuteCommand(new CommandInfo { Type = CommandType.Move, BaseDir = dir, SourceDir = "in", TargetDir = "out/new", ItemName = "a.txt", ItemNameNew = "b.txt" }));
		Assert.True(File.Exists(dir + "/out/new/b.txt"));
		Assert.False(File.Exists(dir + "/in/a.txt"));

		Assert.True(sftp.ExecuteCommand(new CommandInfo { Type = CommandType.Delete, ItemType = CommandItemType.File, ItemName = dir + "/out/new/b.txt" }));
		// A directory is deleted with its own item type, after the file inside it is gone.
		Assert.True(sftp.ExecuteCommand(new CommandInfo { Type = CommandType.Delete, ItemType = CommandItemType.Directory, ItemName = dir + "/out/new" }));
		Assert.False(Directory.Exists(dir + "/out/new"));
	}

	[Fact]
	public async Task LogsInWithAKeyFileAndNotWithAWrongPassword()
	{
		using var withKey = RemoteFileTransfer.Create(TestServers.Sftp(keyFile: Path.Combine(TestServers.State, "id_ed25519")));
		using var wrong = RemoteFileTransfer.Create(TestServers.Sftp(password: "wrong"));

		// A failed login gives an empty listing, not an exception. The key file comes from the
		// shared state directory.
		Assert.Contains(await withKey.GetFileListingAsync(_home), x => x.Name == ".profile");
		Assert.Empty(await wrong.GetFileListingAsync(_home));
	}
}
