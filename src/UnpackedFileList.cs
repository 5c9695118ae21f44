/*
 * Tracks unpacked file paths alongside their "flags|dir|file" lines. Save writes the lines to
 * UnpackedFiles.txt in the normalized selected folder, and Rollback deletes the files and, once
 * saved, that list.
 */
using System.Collections.Generic;
using System.IO;

namespace Setup.Core.InstallActions.CommonActions
{
	/// <summary>
	/// The unpacked files, saved as "fileFlags|targetDir|file" lines.
	/// </summary>
	public class UnpackedFileList
	{
		private List<string> m_files = new List<string>();
		private List<string> m_lines = new List<string>();
		private string m_savedTo;

		public void Add(string file, string flags, string targetDir)
		{
			m_files.Add(file);
			m_lines.Add(string.Format("{0}|{1}|{2}", flags, targetDir, file));
		}

		public void Save()
		{
			m_savedTo = Path.Combine(Installer.Instance.Config.SelectedFolderNormalized, "UnpackedFiles.txt");
			File.WriteAllLines(m_savedTo, m_lines);
		}

		public void Rollback()
		{
			// The list file is added only if Save ran, and files already gone are skipped.
			if (m_savedTo != null) m_files.Add(m_savedTo);
			foreach (string file in m_files)
				if (File.Exists(file)) File.Delete(file);
		}
	}
}
