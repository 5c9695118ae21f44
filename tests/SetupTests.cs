/*
 * Runs Program.Main end to end against a scratch folder under the temp path and the live registry.
 * Each test edits m_config and writes payloads with Pak. Run serializes the config to Setup.xml,
 * then calls Main with the folder as the last argument. The constructor and Dispose both remove
 * the folder and the touched keys in both hives.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using Setup.Core;
using Xunit;
using static Setup.Core.InstallerConfig;
using static Setup.Core.RegistryOperations;

namespace Setup.Tests
{
	public class SetupTests : IDisposable
	{
		private static string s_folder = Path.Combine(Path.GetTempPath(), "SetupTests");
		private InstallerConfig m_config = new InstallerConfig { TempPath = s_folder + "/temp", SelectedFolder = s_folder + "/admin", RegistryLocation = RegistryHive.CurrentUser };

		public SetupTests()
		{
			// Clears leftovers of an earlier run, then recreates the admin folder that
			// SelectedFolder points to.
			Dispose();
			Directory.CreateDirectory(s_folder + "/admin");
		}

		public void Dispose()
		{
			if (Directory.Exists(s_folder)) Directory.Delete(s_folder, true);
			foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
				foreach (string key in new[] { @"Software\Microsoft\Office", UninstallKey, ProductKey })
					hive.DeleteSubKeyTree(key, false);
		}

		private int Run(params string[] switches)
		{
			using (Stream xml = File.Create(s_folder + "/Setup.xml"))
				new XmlSerializer(typeof(InstallerConfig)).Serialize(xml, m_config);
			// The folder comes last because Installer treats any unrecognized argument as the
			// setup folder.
			return Program.Main(switches.Concat(new[] { s_folder }).ToArray());
		}

		// Writes a payload of "fileName|fileFlags|targetDir|content" entries, compressed in data.pak.
		private static void Pak(string name, params string[] entries)
		{
			using (BinaryWriter pak = new BinaryWriter(File.Create(s_folder + "/" + name)))
				foreach (string[] fields in entries.Select(e => e.Split('|')))
				{
					MemoryStream data = new MemoryStream();
					// For data.pak the content is gzipped; other payloads stay raw. The header's
					// size is the stored byte count, which ToArray still returns after the using
					// closes data.
					using (Stream content = name == "data.pak" ? new GZipStream(data, CompressionMode.Compress) : (Stream)data)
						new BinaryWriter(content).Write(fields[3].ToCharArray());
					pak.Write((string.Join("|", fields.Take(3)) + "|" + data.ToArray().Length + "\n").ToCharArray());
					pak.Write(data.ToArray());
				}
		}

		private static string Text(string file)
		{
			// Returning null for a missing file lets tests assert absence with Assert.Null.
			return File.Exists(s_folder + file) ? File.ReadAllText(s_folder + file) : null;
		}

		private static object Value(string key, string name, RegistryHive hive = RegistryHive.CurrentUser)
		{
			return RegistryKey.OpenBaseKey(hive, RegistryView.Default).OpenSubKey(key)?.GetValue(name);
		}

		[Theory]
		[InlineData(false, "r", "d")]
		[InlineData(true, "d", "r")]
		public void InstallDecompressesTheEntriesOfTheChosenBuild(bool debug, string taken, string skipped)
		{
			m_config.InstallDebugVersion = debug;
			Pak("data.pak", "r|release|sub|r", "d|debug|sub|d", "z|both||Z");
			Assert.Equal(0, Run());
			Assert.Equal(taken, Text("/temp/sub/" + taken));
			Assert.Null(Text("/temp/sub/" + skipped));
			Assert.Equal("Z", Text("/temp/z"));
			Assert.Equal(2, Directory.GetFileSystemEntries(m_config.TempPath).Length);
		}

		[Fact]
		public void AdministrativeInstallCopiesBothPayloadsAsStoredAndSavesTheList()
		{
			m_config.InitializeAs = Initialization.AdministrativeInstall;
			Pak("x64.pak", "a|release||64");
			Pak("x86.pak", "a|debug|lib|86");
			// Expects both payloads copied raw whatever their flags, into x64 and x86 under the
			// admin folder, with one list line per file.
			Assert.Equal(0, Run());
			Assert.Equal("64", Text("/admin/x64/a"));
			Assert.Equal("86", Text("/admin/x86/lib/a"));
			Assert.Equal(2, File.ReadAllLines(s_folder + "/admin/UnpackedFiles.txt").Length);
		}

		[Fact]
		public void FailedAdministrativeInstallRemovesFilesListAndCreatedFolders()
		{
			m_config.InitializeAs = Initialization.AdministrativeInstall;
			Pak("x64.pak", "a|both|lib|64");
			Pak("x86.pak", "a|both||86");
			// The forced failure at the unpack step must leave the pre-existing admin folder
			// empty.
			Assert.Equal(1, Run("/failat:UNPACK_FILES"));
			Assert.Empty(Directory.GetFileSystemEntries(m_config.SelectedFolder));
		}

		[Fact]
		public void UnreadablePayloadEndsInTheIoErrorBeforeTheRegistryStep()
		{
			// A repair's rollback keeps registry entries.
			m_config.InitializeAs = Initialization.Repair;
			// The header promises 9 bytes but only "xy" follows, so reading the entry comes up
			// short.
			File.WriteAllText(s_folder + "/data.pak", "b|both||9\nxy");
			Assert.Equal(1, Run());
			Assert.Equal(Localizer.Instance.GetText("EXCP_IOPROBLEM"), Installer.Instance.LastError);
			// Because a repair rollback keeps keys, a missing value shows the registry step never
			// ran.
			Assert.Null(Value(AddInKey, "LoadBehavior"));
		}

		[Fact]
		public void InstallRegistersAddInInstallerAndValues()
		{
			m_config.RegistryLocation = RegistryHive.LocalMachine;
			// The current-user LoadBehavior of 2 must be reset to 3, while the add-in, uninstall
			// and product entries go to LocalMachine.
			Registry.CurrentUser.CreateSubKey(AddInKey).SetValue("LoadBehavior", 2);
			Pak("data.pak");
			Assert.Equal(0, Run());
			Assert.Equal(3, Value(AddInKey, "LoadBehavior"));
			Assert.Equal(3, Value(AddInKey, "LoadBehavior", RegistryHive.LocalMachine));
			Assert.Equal(1, Value(UninstallKey, "SystemComponent", RegistryHive.LocalMachine));
			Assert.Equal(m_config.TempPath, Value(ProductKey, "InstallPath", RegistryHive.LocalMachine));
		}

		[Theory]
		[InlineData(true, 1)]
		[InlineData(false, null)]
		public void FreeBusyIsRegisteredOnlyWithBothSwitchesAndAProfile(bool profile, object smtp)
		{
			m_config.CreateOutlookProfile = profile;
			// An Outlook key under a version subkey gives RegisterFreeBusy a place to write.
			Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Outlook");
			Pak("data.pak");
			Assert.Equal(0, Run("/freebusy", "/installsequence"));
			Assert.Equal(smtp, Value(@"Software\Microsoft\Office\16.0\Outlook\SchedulingInformation\FreeBusySupport", "SMTP"));
		}

		[Fact]
		public void FailedRegistryStepRollsBackBothSteps()
		{
			Pak("data.pak", "a|both||A");
			// Failing in the second step must undo the first step's file and all three keys.
			Assert.Equal(1, Run("/failat:UPDATE_REGISTRY"));
			Assert.Null(Text("/temp/a"));
			foreach (string key in new[] { AddInKey, UninstallKey, ProductKey })
				Assert.Null(Registry.CurrentUser.OpenSubKey(key));
		}

		[Fact]
		public void UpdateAddsPreferredClrAndRepairKeepsItAndItsKeysOnRollback()
		{
			Pak("data.pak");
			m_config.InitializeAs = Initialization.Update;
			Assert.Equal(0, Run());
			Assert.Equal("v4.0.30319", Value(ProductKey, "PreferredClr"));
			// Overwritten between runs so the failed repair shows that an existing value is kept,
			// not reset.
			Registry.CurrentUser.CreateSubKey(ProductKey).SetValue("PreferredClr", "v2.0.50727");
			m_config.InitializeAs = Initialization.Repair;
			Assert.Equal(1, Run("/failat:UPDATE_REGISTRY"));
			Assert.Equal("v2.0.50727", Value(ProductKey, "PreferredClr"));
			Assert.NotNull(Value(AddInKey, "LoadBehavior"));
		}
	}
}
