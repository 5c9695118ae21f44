// Stand-in for the maker's utility library, which can't be had: the one member Setup calls.
using System;
using System.IO;

namespace Zaltavex.ZaltavexUtils.Other
{
	public static class CustomPath
	{
		// Creates a new, uniquely named empty file in the folder.
		public static string GetTempFileName(string folder)
		{
			string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".tmp");
			File.Create(path).Dispose();
			return path;
		}
	}
}
