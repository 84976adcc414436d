using System.Collections;
using System.Configuration.Install;
using Chat80CustomInstaller;

namespace InstallExample
{
	// The installer host's part, as InstallUtil plays it: "vdir=chat80 dir=/srv/chat80" installs, "/u" uninstalls.
	class Program
	{
		static void Main(string[] args)
		{
			Chat80Installer installer=new Chat80Installer();
			// InstallContext turns each key=value argument into Parameters, where Install reads
			// vdir and dir.
			installer.Context=new InstallContext(null,args);
			if (args.Length>0 && args[0]=="/u")
				installer.Uninstall(new Hashtable());
			else
				installer.Install(new Hashtable());
		}
	}
}
