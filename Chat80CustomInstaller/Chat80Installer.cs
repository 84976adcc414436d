/*
 * Writes Internet shortcut files into a shared Start Menu folder, each pointing at a page under
 * the chosen localhost virtual directory, and runs cacls so the Users group can change the data
 * folder, its database file and the log folder. Install reads the "vdir" and "dir" parameters, and
 * Uninstall deletes the same four shortcuts. Each helper catches and prints its own exceptions, so
 * a failed step does not stop the rest.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace Chat80CustomInstaller
{
	[System.ComponentModel.RunInstallerAttribute(true)]
	public class Chat80Installer : Installer
	{
		/// <summary>
		/// Set once in the constructor and used by both the create and delete helpers, so they act
		/// on the same folder.
		/// </summary>
		private string startMenuFolder=string.Empty;

		public Chat80Installer()
		{
			startMenuFolder=Environment.GetFolderPath(Environment.SpecialFolder.Programs) + @"\Chat80 Advanced Edition";
			// Replacing the current user name with "All Users" turns the per-user Programs path
			// into the shared one.
			startMenuFolder=startMenuFolder.Replace(Environment.UserName,"All Users");
		}

		public override void Install(IDictionary stateSaver)
		{
			base.Install (stateSaver);

			string vdir=string.Empty;
			string webPhysicalDir=string.Empty;

			if (this.Context.Parameters["vdir"]==null||
				this.Context.Parameters["vdir"]==string.Empty)
			{
				// Every shortcut URL is built from vdir, so a missing or empty value stops the
				// install here.
				throw new InstallException("Virtual directory path not specified");
			}
			
			vdir=this.Context.Parameters["vdir"];
			webPhysicalDir=this.Context.Parameters["dir"];

			string dataDir=Path.Combine(webPhysicalDir,"data");

			createWebShortcut("Start Chat80.url",@"http://localhost/" + vdir + "/client.aspx");
			createWebShortcut("Chat80 Administration.url",@"http://localhost/" + vdir + "/ca/default.aspx");
			createWebShortcut("Installation notes.url",@"http://localhost/" + vdir + "/InstallationNotes.htm");

			dodijeliDozvole(dataDir,"Users","C");
			dodijeliDozvole(Path.Combine(dataDir,"ch80db.mdb"),"Users","C");
			
			createWebShortcut("Chat80 Web Site.url",@"http://www.vendor.example");

			dodijeliDozvole(Path.Combine(webPhysicalDir,"log"),"Users","C");
		}

		public override void Uninstall(IDictionary savedState)
		{
			obrisiShortcut("Chat80 Web Site.url");
			obrisiShortcut("Start Chat80.url");
			obrisiShortcut("Installation notes.url");
			obrisiShortcut("Chat80 Administration.url");
			base.Uninstall (savedState);

			
		}

		private void dodijeliDozvole(string direktoriji,string korisnik,string dozvola)
		{
			try
			{

				// /E edits the existing access list instead of replacing it, and /G grants the
				// group the given right; the call does not wait for cacls to finish.
				Process.Start("cacls.exe","\"" + direktoriji + "\"" + " /E /G " + korisnik + ":" + dozvola);
			}
			catch(Exception x)
			{
				Console.WriteLine(x.ToString());
			}	
		}

		private void obrisiShortcut(string name)
		{
			try
			{
				File.Delete(Path.Combine(startMenuFolder,name));
			}
			catch(Exception x)
			{
				Console.WriteLine(x.ToString());
			}
		}

		private void createWebShortcut(string name,string url)
		{
			StreamWriter pisac=null;

			try
			{
				pisac=new StreamWriter(Path.Combine(startMenuFolder,name),false,Encoding.Default);
				string sadrzaj="[InternetShortcut ]\r\nURL=" + url;
				pisac.Write(sadrzaj);
				pisac.Flush();
				pisac.Close();
			}
			catch (Exception x)
			{
				Console.WriteLine(x.ToString());
			}
			finally
			{
				// Closes the writer when Write or Flush threw before the Close in the try; after a
				// normal run, the second Close does nothing.
				if (pisac!=null)pisac.Close();
			}

		}
	}
}
