/*
 * Registers the add-in and the installer in the registry at the configured location, and removes
 * both registrations on rollback. Commit runs its steps in a fixed order. It fixes preferred CLR
 * values for update or repair, registers the add-in, writes installer and install values,
 * re-enables the add-in, and registers free/busy only when the free/busy argument, profile
 * creation and the install-sequence argument are all set. Exceptions are logged and mapped to
 * localized messages.
 */
using System;
using System.IO;

using Setup.Core.InstallActions.Base;

namespace Setup.Core.InstallActions
{
	public class UpdateRegistry : InstallAction
	{
		public UpdateRegistry() : base(Localizer.Instance.GetText("UPDATE_REGISTRY")) { }
		#region Override of InstallAction

		public override void Commit()
		{
			try
			{
				if (Installer.Instance.Config.InitializeAs == InstallerConfig.Initialization.Update ||
					Installer.Instance.Config.InitializeAs == InstallerConfig.Initialization.Repair)
				{
					//Set preferred Clr versions if not exists
					RegistryOperations.FixPreferredClr(Installer.Instance.Config.RegistryLocation);
				}

				//Register Zaltavex Add-In
				if (!RegistryOperations.RegisterOutlookAddIn(Installer.Instance.Config.RegistryLocation))
				{
					Installer.Instance.Installation.Fail();
					// Unlike the catch blocks, this error text is not localized. The early return
					// still passes through finally, so FailUponRequest sees it.
					m_lastError = "Unable to register install key";
					return;
				}

				Log.Instance.Write(string.Format("Writing install values: {0}", Installer.Instance.Config.RegistryLocation));

				Log.Instance.Write(string.Format("Registering installer values"));
				// The third argument is the negation of the RegisterInstaller config flag.
				RegistryOperations.RegisterInstaller(Installer.Instance.Config.OutlookIsX64, Installer.Instance.Config.RegistryLocation, !Installer.Instance.Config.RegisterInstaller);

				Log.Instance.Write(string.Format("Writing install values"));
				RegistryOperations.RegisterInstallValues(Installer.Instance.Config.RegistryLocation);

				//Re-enable Zaltavex Add-In
				RegistryOperations.ReenableOutlookAddIn();

				//Register freebusy
				if (Installer.Instance.Arguments.ArgFreeBusy)
					if (Installer.Instance.Config.CreateOutlookProfile && Installer.Instance.Arguments.ArgInstallSequence)
						RegistryOperations.RegisterFreeBusy();
			}
			catch (IOException e)
			{
				Log.Instance.Write(string.Format("{0} {1}", e.Message, e.StackTrace));
				m_lastError = Localizer.Instance.GetText("EXCP_IOPROBLEM");
				Installer.Instance.Installation.Fail();
			}
			catch (NotSupportedException e)
			{
				Log.Instance.Write(string.Format("{0} {1}", e.Message, e.StackTrace));
				m_lastError = Localizer.Instance.GetText("EXCP_NOTSUPPORTED");
				Installer.Instance.Installation.Fail();
			}
			catch (UnauthorizedAccessException e)
			{
				Log.Instance.Write(string.Format("{0} {1}", e.Message, e.StackTrace));
				m_lastError = Localizer.Instance.GetText("EXCP_UNAUTHORIZED");
				Installer.Instance.Installation.Fail();
			}
			catch (Exception e)
			{
				Log.Instance.Write(string.Format("{0} {1}", e.Message, e.StackTrace));
				m_lastError = Localizer.Instance.GetText("EXCP_GENERAL");
				Installer.Instance.Installation.Fail();
			}
			finally
			{
				Installer.Instance.FailUponRequest("UPDATE_REGISTRY", ref m_lastError);
			}
		}

		public override void Rollback()
		{
			// A repair leaves existing registrations in place, so nothing is removed.
			if (Installer.Instance.Config.InitializeAs == InstallerConfig.Initialization.Repair) return;

			try
			{
				RegistryOperations.DeregisterOutlookAddIn(Installer.Instance.Config.RegistryLocation);
			}
			catch (Exception e)
			{
				Log.Instance.Write(string.Format("{0} {1}", e.Message, e.StackTrace));
			}

			// A separate try lets installer deregistration run even if add-in deregistration
			// threw. Failures in either are only logged, so Rollback itself never throws from
			// these calls.
			try
			{
				RegistryOperations.DeregisterInstaller(Installer.Instance.Config.RegistryLocation);
			}
			catch (Exception e)
			{
				Log.Instance.Write(string.Format("{0} {1}", e.Message, e.StackTrace));
			}
		}

		#endregion
	}
}
