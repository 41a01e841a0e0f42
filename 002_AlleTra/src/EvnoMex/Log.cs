using System;
using System.IO;
namespace EvnoMex
{
	/// <summary>
	/// A text log. Each line is appended to the file at once (open, append, close), so nothing is
	/// lost if the program stops; an existing file is extended, not replaced.
	/// </summary>
	public class Log
	{
		private string sFileName;
		public Log(string fn)
		{
			sFileName = fn;
		}
		public void WriteLine(string s)
		{
			File.AppendAllText(sFileName, s + Environment.NewLine);
		}
	}
}
