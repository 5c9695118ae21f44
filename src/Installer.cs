/*
 * Parses the switches, loads InstallerConfig from Setup.xml and opens the payload files, while
 * Installation runs the queued steps. The constructor publishes the object as the static Instance,
 * which other classes read for Config. Steps report through FailUponRequest, which can force a
 * failure by step name and records the error that Main logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Setup.Core.InstallActions.Base;

namespace Setup.Core
{
	/// <summary>
	/// The installer: its settings, switches, payloads and steps.
	/// </summary>
	public class Installer
	{
		public class UnpackedFile { public string SourceFullPath, FileName, TargetDir; }
		public class CommandLine { public bool ArgFreeBusy, ArgInstallSequence; public string FailAt; }

		private string m_setupFolder = AppDomain.CurrentDomain.BaseDirectory;

		public static Installer Instance;
		public InstallerConfig Config;
		public CommandLine Arguments = new CommandLine();
		public List<UnpackedFile> UnpackedFiles = new List<UnpackedFile>();
		public Installation Installation = new Installation();
		public string LastError;

		public Installer(string[] args)
		{
			// This is set before Setup.xml is read, so later code reaching Installer.Instance gets
			// this object.
			Instance = this;
			foreach (string arg in args)
			{
				// "/failat:" is eight characters long, so "/failat:UPDATE_REGISTRY" gives FailAt
				// "UPDATE_REGISTRY". Any other argument becomes the setup folder, and the last
				// such argument wins.
				if (arg == "/freebusy") Arguments.ArgFreeBusy = true;
				else if (arg == "/installsequence") Arguments.ArgInstallSequence = true;
				else if (arg.StartsWith("/failat:")) Arguments.FailAt = arg.Substring(8);
				else m_setupFolder = arg;
			}
			using (Stream xml = File.OpenRead(Path.Combine(m_setupFolder, "Setup.xml")))
				Config = (InstallerConfig)new XmlSerializer(typeof(InstallerConfig)).Deserialize(xml);
		}

		/// <summary>
		/// Each access reads the whole file again into a new MemoryStream at position 0, and a
		/// missing file throws.
		/// </summary>
		public Stream DataStream { get { return OpenPayload("data.pak"); } }
		public Stream X64Stream { get { return OpenPayload("x64.pak"); } }
		public Stream X86Stream { get { return OpenPayload("x86.pak"); } }

		private Stream OpenPayload(string name)
		{
			return new MemoryStream(File.ReadAllBytes(Path.Combine(m_setupFolder, name)));
		}

		/// <summary>
		/// FailAt is null when the switch is absent, so no step name matches then. Any non-empty
		/// lastError, forced or not, is copied to LastError.
		/// </summary>
		public void FailUponRequest(string stepName, ref string lastError)
		{
			if (stepName == Arguments.FailAt)
			{
				lastError = "Failed upon request at " + stepName;
				Installation.Fail();
			}
			if (!string.IsNullOrEmpty(lastError)) LastError = lastError;
		}
	}

	/// <summary>
	/// The steps, committed in order; once one fails, those started are rolled back, newest first.
	/// </summary>
	public class Installation
	{
		private bool m_failed;
		public List<InstallAction> Steps = new List<InstallAction>();

		public void Fail()
		{
			m_failed = true;
		}

		public bool Run()
		{
			int started = 0;
			// A step fails by calling Fail during its Commit, and the loop stops before the next
			// step.
			while (!m_failed && started < Steps.Count)
			{
				Log.Instance.Write(Steps[started].Name);
				Steps[started++].Commit();
			}
			// started already counts the failing step. With two steps and the second failing,
			// started is 2, so step 1 and then step 0 roll back.
			if (m_failed)
				for (int i = started - 1; i >= 0; i--)
					Steps[i].Rollback();
			return !m_failed;
		}
	}
}
