/*
 * Settings read by XmlSerializer from Setup.xml, with public fields as elements.
 * SelectedFolderNormalized resolves SelectedFolder against the current directory and throws if it
 * is null.
 */
using System.IO;
using Microsoft.Win32;

namespace Setup.Core
{
	/// <summary>
	/// The settings, read from Setup.xml in the setup folder.
	/// </summary>
	public class InstallerConfig
	{
		public enum Initialization { Install, AdministrativeInstall, Update, Repair }

		public Initialization InitializeAs;
		public string TempPath;
		public string SelectedFolder;
		public bool InstallDebugVersion;
		public RegistryHive RegistryLocation;
		public bool OutlookIsX64;
		public bool RegisterInstaller;
		public bool CreateOutlookProfile;

		public string SelectedFolderNormalized
		{
			get { return Path.GetFullPath(SelectedFolder); }
		}
	}
}
