/*
 * Builds the installer from the arguments, queues UnpackFiles and, except for an administrative
 * install, UpdateRegistry, then runs the steps.
 */
using Setup.Core;
using Setup.Core.InstallActions;

namespace Setup
{
	public static class Program
	{
		// mono Setup.exe [FOLDER] [/freebusy] [/installsequence] [/failat:NAME]
		public static int Main(string[] args)
		{
			Installer installer = new Installer(args);
			installer.Installation.Steps.Add(new UnpackFiles());
			if (installer.Config.InitializeAs != InstallerConfig.Initialization.AdministrativeInstall)
				installer.Installation.Steps.Add(new UpdateRegistry());

			// The exit code is 0 on success; otherwise it is 1, after the last error is logged.
			if (installer.Installation.Run()) return 0;
			Log.Instance.Write(installer.LastError);
			return 1;
		}
	}
}
