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
	static readonly string[] shortcuts={ "Start Chat80.url", "Chat80 Administration.url", "Installation notes.url", "Chat80 Web Site.url" };

	static Chat80Installer Installer(params string[] commandLine)
	{
		Chat80Installer installer=new Chat80Installer();
		installer.Context=new InstallContext(null,commandLine);
		return installer;
	}

	static bool WritableByAll(string path)
	{
		return new UnixFileInfo(path).FileAccessPermissions.HasFlag(FileAccessPermissions.OtherWrite);
	}

	[Fact]
	public void InstallWritesShortcutsAndGrantsRights()
	{
		string web=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString());
		string data=Directory.CreateDirectory(Path.Combine(web,"data")).FullName;
		string log=Directory.CreateDirectory(Path.Combine(web,"log")).FullName;
		File.WriteAllText(Path.Combine(data,"ch80db.mdb"),"");
		string stubs=Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"../../../../stubs"));
		Environment.SetEnvironmentVariable("PATH",stubs + ":" + Environment.GetEnvironmentVariable("PATH"));

		Installer("vdir=chat80","dir=" + web).Install(new Hashtable());

		Assert.EndsWith("URL=http://localhost/chat80/client.aspx",File.ReadAllText(Path.Combine(menu,"Start Chat80.url")));
		Assert.EndsWith("URL=http://localhost/chat80/ca/default.aspx",File.ReadAllText(Path.Combine(menu,"Chat80 Administration.url")));
		Assert.EndsWith("URL=http://localhost/chat80/InstallationNotes.htm",File.ReadAllText(Path.Combine(menu,"Installation notes.url")));
		Assert.EndsWith("URL=http://www.vendor.example",File.ReadAllText(Path.Combine(menu,"Chat80 Web Site.url")));
		string[] granted={ data, Path.Combine(data,"ch80db.mdb"), log };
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
		foreach (string name in shortcuts) File.WriteAllText(Path.Combine(menu,name),"[InternetShortcut ]");

		Installer("/u").Uninstall(new Hashtable());

		Assert.Empty(Directory.GetFiles(menu));
	}
}
