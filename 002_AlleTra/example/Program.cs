using System;
using System.IO;
using AlleTra;

// Walks the files that a project file references and prints them:
//   dotnet run --project 002_AlleTra/example -- <project file> <log file>
if (args.Length < 2)
{
    Console.WriteLine("Usage: Example <project file> <log file>");
    return 1;
}
string path = Path.GetFullPath(args[0]);
var root = new ProjectFile(path, Path.GetFileName(path), null);
root.ExtractAllChildFiles(new EvnoMex.Log(args[1]));
root.PrintAllReferences();
Console.WriteLine("Unique references: " + root.ExtractUniqueReferences().Count);
return 0;
