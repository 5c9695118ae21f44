using System.IO;
using System.Text;

namespace Setup.Core.InstallActions.CommonActions
{
	/// <summary>
	/// Reads a payload: entries of a UTF-8 line "fileName|fileFlags|targetDir|size\n" and size bytes.
	/// </summary>
	public static class Packer
	{
		public static bool ReadLine(Stream stream, out string fileName, out string fileFlags, out string targetDir, out int size)
		{
			fileName = fileFlags = targetDir = null;
			size = 0;

			// Byte by byte, so that nothing past the '\n' is taken from the stream.
			MemoryStream line = new MemoryStream();
			int b;
			while ((b = stream.ReadByte()) != -1 && b != '\n')
				line.WriteByte((byte)b);
			if (b == -1 && line.Length == 0) return false;

			string[] fields = Encoding.UTF8.GetString(line.ToArray()).Split('|');
			fileName = fields[0];
			fileFlags = fields[1];
			targetDir = fields[2];
			size = int.Parse(fields[3]);
			return true;
		}
	}
}
