/*
 * One shared logger that writes each message as a console line.
 */
using System;

namespace Setup.Core
{
	public class Log
	{
		public static readonly Log Instance = new Log();

		public void Write(string text)
		{
			Console.WriteLine(text);
		}
	}
}
