/*
 * Compares two text files and calls them equal only when their file names and every line match.
 */
using System.IO;
namespace EvnoMex
{
	public class MSHE_File
	{
		private string sFileName;
		public MSHE_File()
		{
			sFileName = "";
		}
		public MSHE_File(string fn)
		{
			sFileName = fn;
		}
		public string GetFileName()
		{
			return (sFileName);
		}
		/// <summary>
		/// ReadLine drops line endings, so files differing only in CRLF versus LF, or in a final
		/// newline, compare equal.
		/// </summary>
		public bool Compare(MSHE_File comp){
			string comp_path = comp.GetFileName();
			if (!Path.GetFileName(sFileName).Equals(Path.GetFileName(comp_path)))
				return false;
			
			using (StreamReader sorc = new StreamReader(sFileName))
			using (StreamReader inputFile = new StreamReader(comp_path))
			{
				string line;
				while((line = sorc.ReadLine())!=null){
					string compline = inputFile.ReadLine();
					if(compline == null)
						return false;
					if(!line.Equals(compline))
						return false;
				}
				// The source ran out first; equal only if the other file has no lines left.
				return inputFile.ReadLine() == null;
			}
		}
		/// <summary>
		/// Compares file fn in folder path1 with the file of the same name in path2.
		/// </summary>
		public static bool Compare(string fn,string path1,string path2){
			MSHE_File sorc = new MSHE_File(Path.Combine(path1,fn));
			MSHE_File inputFile = new MSHE_File(Path.Combine(path2,fn));
			return sorc.Compare(inputFile);
		}
	}
}
