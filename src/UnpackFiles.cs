/*
 * Extracts packed files from the installer's data streams onto disk. For an administrative
 * install, it copies every file, without decompressing, into "x64" and "x86" subfolders of the
 * selected folder. Otherwise it unpacks and decompresses only the files whose flags match the
 * chosen build, writing them into the temp path. Commit picks the stream and destination, then
 * calls UnpackFilesFromSelectedStream, which reads record headers with Packer.ReadLine and passes
 * each body to ExtractFileFromStream. Every extracted file is recorded in both m_unpackedFileList
 * and Installer.UnpackedFiles. Rollback undoes the fsManip directory work and the file list.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Setup.Core.InstallActions.Base;
using Setup.Core.InstallActions.CommonActions;

namespace Setup.Core.InstallActions
{
	public class UnpackFiles : InstallAction
	{
		/// <summary>
		/// Gets one entry per extracted file, holding its path, flags and target dir. It is saved
		/// only for an administrative install and is undone by Rollback.
		/// </summary>
		private UnpackedFileList m_unpackedFileList = new UnpackedFileList();
		/// <summary>
		/// The stream UnpackFilesFromSelectedStream reads from. Commit must assign it before each
		/// call.
		/// </summary>
		private Stream m_selectedStream;
		private FsManip fsManip = new FsManip();

		public UnpackFiles() : base(Localizer.Instance.GetText("UNPACK_FILES")) { }
		#region Override of InstallAction

		public override void Commit()
		{
			try
			{
				// The temp directory must exist even for an administrative install, because
				// ExtractFileFromStream always asks for a temp file name inside it.
				Directory.CreateDirectory(Installer.Instance.Config.TempPath);

				string installLocation;
				
				bool decompress = true;
				if (Installer.Instance.Config.InitializeAs == InstallerConfig.Initialization.AdministrativeInstall)
				{
					//Set x64
					m_selectedStream = Installer.Instance.X64Stream;
					installLocation = fsManip.CreateDir(Installer.Instance.Config.SelectedFolderNormalized, "x64");
					// decompress is not reset before the x86 pass, so both architecture folders
					// receive the stored bytes without decompression.
					decompress = false;
					UnpackFilesFromSelectedStream(installLocation, decompress);
				
					//Set x86
					m_selectedStream = Installer.Instance.X86Stream;
					installLocation = fsManip.CreateDir(Installer.Instance.Config.SelectedFolderNormalized, "x86");
				}
				else  
				{
					m_selectedStream = Installer.Instance.DataStream;
					installLocation = Installer.Instance.Config.TempPath;
				}

				// For an administrative install this second call unpacks the x86 stream. Otherwise
				// it is the only call and uses DataStream.
				UnpackFilesFromSelectedStream(installLocation, decompress);
				
				//Save list of unpacked files
				if (Installer.Instance.Config.InitializeAs == InstallerConfig.Initialization.AdministrativeInstall)
				{
					this.m_unpackedFileList.Save();
				}
			}
			catch (DirectoryNotFoundException e)
			{
				Log.Instance.Write(string.Format("{0} {1}", e.Message, e.StackTrace));
				m_lastError = Localizer.Instance.GetText("EXCP_DIRNOTFOUND");
				Installer.Instance.Installation.Fail();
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
				// Sits in finally, so it runs after success and after every handled failure, with
				// whatever m_lastError holds.
				Installer.Instance.FailUponRequest("UNPACK_FILES", ref m_lastError);
			}
		}

		public override void Rollback()
		{
			fsManip.Rollback();
			m_unpackedFileList.Rollback();
		}

		#endregion

		#region Helper functions

		private void UnpackFilesFromSelectedStream(string installLocation, bool decompress)
		{
			// Rewinds the stream so each call parses headers from the start, whatever an earlier
			// pass left behind.
			m_selectedStream.Seek(0, SeekOrigin.Begin);
			string sourceFileName;
			string fileFlags;
			string targetDir;
			int size;

			// Each header yields a name, a flag, a target dir and the body size in bytes. The loop
			// ends when ReadLine returns false.
			while (Packer.ReadLine(m_selectedStream, out sourceFileName, out fileFlags, out targetDir, out size))
			{ 
				// Skip files that are not appropriate for configuration
				if (
					Installer.Instance.Config.InitializeAs != InstallerConfig.Initialization.AdministrativeInstall &&
					!(
						fileFlags == "both" ||
						(fileFlags == "release" && !Installer.Instance.Config.InstallDebugVersion) ||
						(fileFlags == "debug" && Installer.Instance.Config.InstallDebugVersion)
					)
				)
				{  
					// Seeking past the body lands on the next header. For example, in a
					// non-administrative install with InstallDebugVersion false, a "debug" file is
					// skipped while "release" and "both" are extracted.
					m_selectedStream.Seek(size, SeekOrigin.Current);
					continue;
				}

				// Create target directory
				string targetFileName = Path.Combine(fsManip.CreateDir(installLocation, targetDir), sourceFileName);


				// Extract the file from stream
				Log.Instance.Write(string.Format("{0} {1}, {2}", decompress ? "Decompressing" : "Unpacking", sourceFileName, targetFileName));
				ExtractFileFromStream(targetFileName, size, decompress);

				// Save information to file
				m_unpackedFileList.Add(targetFileName, fileFlags, targetDir);
				Installer.Instance.UnpackedFiles.Add(new Installer.UnpackedFile { SourceFullPath = targetFileName, FileName = sourceFileName, TargetDir = targetDir });
			}
		}

		private void ExtractFileFromStream(string targetFileName, int size, bool decompress)
		{
			// A temp name is fetched on every call but only written when decompressing. The
			// compressed body goes there first, and DecompressFile then writes the real target.
			string tmpFileName = Zaltavex.ZaltavexUtils.Other.CustomPath.GetTempFileName(Installer.Instance.Config.TempPath);

			fsManip.CopyStreamPartToFile(m_selectedStream, size, decompress ? tmpFileName : targetFileName);
			
			if (decompress)
				fsManip.DecompressFile(tmpFileName, targetFileName);
		}

		#endregion
	}
}
