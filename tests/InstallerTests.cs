/*
 * Drives Chat80Installer as an installer host would, passing command-line arguments through an
 * InstallContext. With vdir and dir given, install must write four .url shortcuts into the menu
 * folder and make the data folder, database file and log folder writable by all. Install without
 * vdir must fail with a fixed message, and uninstall must empty the menu folder.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Threading;
using Chat80CustomInstaller;
using Mono.Unix;
using Xunit;

public class InstallerTests
{
	// Mono's SpecialFolder.Programs is empty: the program menu folder is this one in the working folder; the setup makes it.
	static readonly string menu=Directory.CreateDirectory(@"\Chat80 Advanced Edition").FullName;

	static Chat80Installer Installer(params string[] commandLine)
	{
		Chat80Installer installer=new Chat80Installer();
		installer.Context=new InstallContext(null,commandLine);
		return installer;
	}

	static bool WritableByAll(string path)
	{
		// OtherWrite is the bit that grants write access to users outside the file's owner and
		// group.
		return new UnixFileInfo(path).FileAccessPermissions.HasFlag(FileAccessPermissions.OtherWrite);
	}

	[Fact]
	public void InstallWritesShortcutsAndGrantsRights()
	{
		// A new GUID-named folder under the temp path keeps each run's files apart.
		string web=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString());
		string[] granted={ web + "/data", web + "/data/ch80db.mdb", web + "/log" };
		Directory.CreateDirectory(granted[0]);
		Directory.CreateDirectory(granted[2]);
		File.WriteAllText(granted[1],"");
		// Putting the stubs folder, four levels up from the test binaries, first on PATH makes the
		// cacls the installer starts resolve to the stub there.
		Environment.SetEnvironmentVariable("PATH",Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"../../../../stubs")) + ":" + Environment.GetEnvironmentVariable("PATH"));

		Installer("vdir=chat80","dir=" + web).Install(new Hashtable());

		Assert.EndsWith("URL=http://localhost/chat80/client.aspx",File.ReadAllText(menu + "/Start Chat80.url"));
		Assert.EndsWith("URL=http://localhost/chat80/ca/default.aspx",File.ReadAllText(menu + "/Chat80 Administration.url"));
		Assert.EndsWith("URL=http://localhost/chat80/InstallationNotes.htm",File.ReadAllText(menu + "/Installation notes.url"));
		Assert.EndsWith("URL=http://www.vendor.example",File.ReadAllText(menu + "/Chat80 Web Site.url"));
		// cacls runs in its own process: wait for its effect, for a bounded time.
		for (int i=0; i<100 && !Array.TrueForAll(granted,WritableByAll); i++) Thread.Sleep(100);
		Assert.All(granted,path => Assert.True(WritableByAll(path),path));
	}

	[Fact]
	public void InstallWithoutVdirFails()
	{
		InstallException e=Assert.Throws<InstallException>(() => Installer("dir=/srv/chat80").Install(new Hashtable()));
		Assert.Equal("Virtual directory path not specified",e.Message);
	}

	[Fact]
	public void UninstallDeletesShortcuts()
	{
		foreach (string name in new[] { "Start Chat80.url", "Chat80 Administration.url", "Installation notes.url", "Chat80 Web Site.url" })
			File.WriteAllText(Path.Combine(menu,name),"");

		Installer("/u").Uninstall(new Hashtable());

		// The menu folder is shared through the static field, so any other file left in it would
		// also make this assertion fail.
		Assert.Empty(Directory.GetFiles(menu));
	}
}
