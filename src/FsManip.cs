/*
 * Creates folders, writes byte runs from a stream to files and unzips gzip files, recording each
 * folder tree it creates. Rollback later deletes those trees, newest first.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Setup.Core.InstallActions.CommonActions
{
	/// <summary>
	/// File system work of the unpack step; Rollback removes the folders it created.
	/// </summary>
	public class FsManip
	{
		/// <summary>
		/// Holds only the outermost folder of each new tree, with the newest on top; a folder that
		/// already existed is never pushed.
		/// </summary>
		private Stack<string> m_createdDirs = new Stack<string>();

		public string CreateDir(string parent, string name)
		{
			string path = Path.Combine(parent, name);
			// The outermost new folder holds the others.
			string outermost = null;
			// Walks up until it reaches an existing folder. For example, with /a existing and name
			// b/c, the loop visits /a/b/c and /a/b, so /a/b is recorded.
			for (string dir = path; !Directory.Exists(dir); dir = Path.GetDirectoryName(dir))
				outermost = dir;

			Directory.CreateDirectory(path);
			if (outermost != null) m_createdDirs.Push(outermost);
			return path;
		}

		public void CopyStreamPartToFile(Stream stream, int size, string file)
		{
			byte[] data = new byte[size];
			// When fewer than size bytes come back, it throws instead of writing a short file.
			if (stream.Read(data, 0, size) < size) throw new EndOfStreamException();
			File.WriteAllBytes(file, data);
		}

		public void DecompressFile(string source, string target)
		{
			using (GZipStream input = new GZipStream(File.OpenRead(source), CompressionMode.Decompress))
			using (FileStream output = File.Create(target))
				input.CopyTo(output);
			File.Delete(source);
		}

		public void Rollback()
		{
			while (m_createdDirs.Count > 0)
			{
				string dir = m_createdDirs.Pop();
				if (Directory.Exists(dir)) Directory.Delete(dir, true);
			}
		}
	}
}
