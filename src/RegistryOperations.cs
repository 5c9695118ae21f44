/*
 * Writes and deletes the add-in, uninstall and product keys under a chosen hive, plus per-user
 * free/busy and add-in load values. Only the uninstall key follows the 64- or 32-bit view picked
 * from the Outlook flag; the other keys use the default view. The delete methods mirror this so
 * they remove what registration wrote.
 */
using System.Reflection;
using Microsoft.Win32;

namespace Setup.Core
{
	/// <summary>
	/// The registry entries of the add-in and its installer.
	/// </summary>
	public static class RegistryOperations
	{
		public const string ProgId = "Zaltavex.AddIn";
		public const string Product = "Zaltavex Add-In";
		public const string AddInKey = @"Software\Microsoft\Office\Outlook\Addins\" + ProgId;
		public const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + Product;
		public const string ProductKey = @"Software\Zaltavex\" + Product;
		/// <summary>
		/// The version of the running assembly, stored as both DisplayVersion and Version.
		/// </summary>
		private static readonly string s_version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

		public static bool RegisterOutlookAddIn(RegistryHive hive)
		{
			using (RegistryKey key = Open(hive).CreateSubKey(AddInKey))
			{
				if (key == null) return false;
				key.SetValue("FriendlyName", Product);
				key.SetValue("Description", Product);
				key.SetValue("LoadBehavior", 3);
				return true;
			}
		}

		public static void RegisterInstaller(bool outlookIsX64, RegistryHive hive, bool systemComponent)
		{
			using (RegistryKey key = Open(hive, outlookIsX64).CreateSubKey(UninstallKey))
			{
				key.SetValue("DisplayName", Product);
				key.SetValue("DisplayVersion", s_version);
				if (systemComponent) key.SetValue("SystemComponent", 1);
			}
		}

		public static void RegisterInstallValues(RegistryHive hive)
		{
			using (RegistryKey key = Open(hive).CreateSubKey(ProductKey))
			{
				key.SetValue("Version", s_version);
				key.SetValue("InstallPath", Installer.Instance.Config.TempPath);
			}
		}

		/// <summary>
		/// Writes only when the value is absent, so an existing PreferredClr survives; the repair
		/// test relies on this.
		/// </summary>
		public static void FixPreferredClr(RegistryHive hive)
		{
			using (RegistryKey key = Open(hive).CreateSubKey(ProductKey))
				if (key.GetValue("PreferredClr") == null) key.SetValue("PreferredClr", "v4.0.30319");
		}

		public static void ReenableOutlookAddIn()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddInKey, true))
			{
				object loadBehavior = key?.GetValue("LoadBehavior");
				// Always works on the current user, whatever the hive. A missing key or value
				// changes nothing. Equals compares with a boxed int, so any value other than int
				// 3, even the string "3", is rewritten.
				if (loadBehavior != null && !loadBehavior.Equals(3))
					key.SetValue("LoadBehavior", 3);
			}
		}

		public static void RegisterFreeBusy()
		{
			using (RegistryKey office = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office"))
			{
				if (office == null) return;
				// Each version subkey that has an Outlook subkey gets SMTP set to 1; versions
				// without one are skipped.
				foreach (string version in office.GetSubKeyNames())
					using (RegistryKey outlook = office.OpenSubKey(version + @"\Outlook", true))
						if (outlook != null)
							using (RegistryKey key = outlook.CreateSubKey(@"SchedulingInformation\FreeBusySupport"))
								key.SetValue("SMTP", 1);
			}
		}

		public static void DeregisterOutlookAddIn(RegistryHive hive)
		{
			// Passing false makes a missing key a no-op instead of an exception.
			Open(hive).DeleteSubKeyTree(AddInKey, false);
		}

		public static void DeregisterInstaller(RegistryHive hive)
		{
			Open(hive, Installer.Instance.Config.OutlookIsX64).DeleteSubKeyTree(UninstallKey, false);
			Open(hive).DeleteSubKeyTree(ProductKey, false);
		}

		/// <summary>
		/// null selects the default view, true Registry64 and false Registry32.
		/// </summary>
		private static RegistryKey Open(RegistryHive hive, bool? x64 = null)
		{
			return RegistryKey.OpenBaseKey(hive, x64 == null ? RegistryView.Default : x64.Value ? RegistryView.Registry64 : RegistryView.Registry32);
		}
	}
}
