/*
 * Builds a tree of the files that one root file depends on, following references written inside
 * text files. ExtractAllChildFiles walks the tree depth-first. Each node first reads its own file
 * through ExtractChildFilePaths, which fills References keyed by path, and the walk then recurses
 * into the children only while subFilesSearch is still true. Some file types get sibling files
 * added by name instead of being read, and others are not read at all. Missing or unreadable files
 * are logged with their parent chain and get okCopy set to false. ExtractUniqueReferences then
 * flattens the tree into one set of paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace AlleTra
{
    public class ProjectFile
    {
        /// <summary>
        /// Path of the file this node stands for; the walk reads it and compares it with ancestors
        /// to stop cycles.
        /// </summary>
        public string fileName;
        /// <summary>
        /// Children keyed by path, so a path added twice under one node is kept once.
        /// </summary>
        public Dictionary<string, ProjectFile> References;
        /// <summary>
        /// Folder of fileName; relative references read from the file are resolved against it.
        /// </summary>
        public DirectoryInfo directory;
        /// <summary>
        /// Path as written in the referencing file, or "." plus separator plus name for sibling
        /// files; the missing-file log prints it.
        /// </summary>
        public string relativePath;
        /// <summary>
        /// Whether this node's file may still be read and its children walked; cleared for
        /// directories, missing files and data types.
        /// </summary>
        public bool subFilesSearch;
        /// <summary>
        /// Cleared when the file is missing or cannot be read.
        /// </summary>
        public bool okCopy;
        public ProjectFile Parent;
        /// <summary>
        /// Passing false for sub makes the node a leaf that ExtractChildFilePaths returns from at
        /// once.
        /// </summary>
        public ProjectFile(string s, string r, bool sub, ProjectFile p):this(s, r, p)
        {
            subFilesSearch = sub;
        }
        public ProjectFile(string s, string r, ProjectFile p)
        {
            fileName = s;
            References = new Dictionary<string, ProjectFile>();
            directory = new DirectoryInfo(Path.GetDirectoryName(fileName));
            // A node whose folder does not exist starts with searching off, so it is neither
            // checked nor walked.
            subFilesSearch = directory.Exists;
            okCopy = true;
            relativePath = r;
            Parent = p;
        }
        /// <summary>
        /// Reads one file and fills References; ExtractAllChildFiles passes fileName as ffp. Each
        /// branch that stops the walk below this node clears subFilesSearch.
        /// </summary>
        public void ExtractChildFilePaths(string ffp, EvnoMex.Log _logfile)
        {
            if (subFilesSearch == false)
                return;
            bool fileFound = File.Exists(ffp);
            bool potentialDirFound = Directory.Exists(ffp);
            // A directory is logged and becomes a leaf without being marked as failed.
            if (potentialDirFound)
            {
                FileAttributes attr = File.GetAttributes(ffp);
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    // It's a directory
                    _logfile.WriteLine("Directory Found: " + ffp);
                    subFilesSearch = false;
                    return;
                }
            }
            if (!fileFound)
            {
                okCopy = false;
                subFilesSearch = false;
                _logfile.WriteLine("..Skipping. Cannot Find File: " + ffp);
                // Logs the chain from this node up to the root, using the paths as written in each
                // referencing file.
                ProjectFile p = this;
                do
                {
                    _logfile.WriteLine("    Parent: " + p.relativePath);
                    p = p.Parent;
                }
                while (p != null);
            }
            else
            {
                // These types are not read for references; Equals is case-sensitive, so the
                // upper-case spellings are listed too.
                string[] unckeckedTypes = {".dfs2",".dfs0", ".xns11",".dfs3", ".frf", ".fif", ".hot", ".DFS2",".DFS0",".DFS3"}; 
                foreach (string s in unckeckedTypes)
                    if (Path.GetExtension(ffp).Equals(s))
                    {
                        subFilesSearch = false;
                        return;
                    }
                if (Path.GetExtension(ffp).Equals(".shp") && subFilesSearch)
                {
                    // For a shapefile, siblings with the same base name and one of these
                    // extensions are added as leaves; e.g. roads.shp adds roads.dbf and roads.prj
                    // if they exist.
                    var tfs = Directory.GetFiles(Path.GetDirectoryName(ffp), Path.GetFileNameWithoutExtension(ffp) + ".*", SearchOption.TopDirectoryOnly).Where(s => s.EndsWith(".shx") || s.EndsWith(".dbf") || s.EndsWith(".sbn") || s.EndsWith(".sbx") || s.EndsWith(".fbn") || s.EndsWith(".fbx") || s.EndsWith(".ain") || s.EndsWith(".aih") || s.EndsWith(".atx") || s.EndsWith(".ixs") || s.EndsWith(".mxs") || s.EndsWith(".prj") || s.EndsWith(".xml") || s.EndsWith(".cpg"));
                    foreach (string s in tfs)
                        References.Add(s, new ProjectFile(s, "." + Path.DirectorySeparatorChar + Path.GetFileName(s), false, this));
                }
                else if ((Path.GetExtension(ffp).Equals(".res11") || Path.GetExtension(ffp).Equals(".res1d")) && subFilesSearch)
                {
                    // Adds the sibling named after the result file plus HDAdd.res11, e.g.
                    // run.res11 gives runHDAdd.res11.
                    string[] tfs = Directory.GetFiles(Path.GetDirectoryName(ffp), Path.GetFileNameWithoutExtension(ffp) + "HDAdd.res11", SearchOption.TopDirectoryOnly);
                    foreach (string s in tfs)
                        References.Add(s, new ProjectFile(s, "." + Path.DirectorySeparatorChar + Path.GetFileName(s), false, this));
                    if (Path.GetExtension(ffp).Equals(".res1d"))
                    {
                        // A .res1d also brings run.ADDOUT.res1d for run.res1d, from the same
                        // folder.
                        tfs = Directory.GetFiles(Path.GetDirectoryName(ffp), Path.GetFileNameWithoutExtension(ffp) + ".ADDOUT.res1d", SearchOption.TopDirectoryOnly);
                        foreach (string s in tfs)
                            References.Add(s, new ProjectFile(s, "." + Path.DirectorySeparatorChar + Path.GetFileName(s), false, this));
                    }
                }
                else
                {
                    if (Path.GetExtension(ffp).Equals(".sim11") && subFilesSearch)
                    {
                        // A .sim11 also pulls in Mike11.ini from its own folder, then is still
                        // scanned as text below.
                        string[] tfs = Directory.GetFiles(Path.GetDirectoryName(ffp), "Mike11.ini", SearchOption.TopDirectoryOnly);
                        foreach (string s in tfs)
                            References.Add(s, new ProjectFile(s, "." + Path.DirectorySeparatorChar + Path.GetFileName(s), false, this));
                    }
                    try
                    {
                        using (StreamReader r = new StreamReader(ffp))
                        {
                            string line;
                            string[] strSeparator = new string[3];
                            char[] charSeparators = new char[] { '|' };
                            while ((line = r.ReadLine()) != null)
                            {
                                // A reference sits in the second '|'-separated field; e.g.
                                // "x|..\data\a.txt|" yields ..\data\a.txt, resolved against this
                                // file's folder.
                                if (line.Contains('|'))
                                {
                                    strSeparator = line.Split(charSeparators);
                                    if (strSeparator[1].Length > 0)
                                    {
                                        string abs_path = convertRelativeToFullFilePath(directory, strSeparator[1]);
                                        try
                                        {
                                            // Children read from the file keep searching on if
                                            // their folder exists, so the walk reads them in turn.
                                            References.Add(abs_path, new ProjectFile(abs_path, strSeparator[1], this));
                                        }
                                        catch (ArgumentException)
                                        {
                                            //Just continue and use one reference;
                                        }
                                    }
                                }

                            }

                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception while opening or reading is logged with the file names up
                        // to but not including the root, and the node is marked not copyable.
                        _logfile.WriteLine("File Couldn't be read.");
                        _logfile.WriteLine("    " + e.Message);
                        ProjectFile p = this;
                        while (p.Parent != null)
                        {
                            _logfile.WriteLine("    Parent: " + p.fileName);
                            p = p.Parent;
                        }
                        okCopy = false;
                    }
                }
            }
        }
        /// <summary>
        /// Depth-first walk: reads this file, then recurses into each child if reading left
        /// searching on.
        /// </summary>
        public void ExtractAllChildFiles(EvnoMex.Log _logfile)
        {
            // A file that one of its parents already stands for is not walked again.
            for (ProjectFile p = Parent; p != null; p = p.Parent)
                if (p.fileName == fileName)
                    return;
            ExtractChildFilePaths(fileName, _logfile);
            if (subFilesSearch)
            {
                foreach (KeyValuePair<string, ProjectFile> x in References)
                    x.Value.ExtractAllChildFiles(_logfile);
            }
        }
        /// <summary>
        /// Builds an absolute path from a path relative to D: "." stays at D, each ".." climbs one
        /// parent, other segments are appended. E.g. D=C:\m\a and "..\b\x.txt" give C:\m\b\x.txt. A
        /// leading segment with ':' starts a drive path and, with no "." or "..", is returned as
        /// is; any other leading name starts at D, as "." does.
        /// </summary>
        public string convertRelativeToFullFilePath(DirectoryInfo D, string relPath)
        {

            DirectoryInfo MoveBack = null;
            string drive = "";
            // Splits only on the platform separator, so the other slash stays inside one segment.
            string[] collection = relPath.Split(Path.DirectorySeparatorChar);
            for (int i = 0; i < collection.Length; i++)
            {
                if (collection[i].Equals("."))
                    MoveBack = D;//Stay
                else if (collection[i].Equals("..") && MoveBack == null)
                    MoveBack = D.Parent;
                else if (collection[i].Equals("..") && MoveBack != null)
                    MoveBack = (MoveBack.Parent);
                else
                {
                    // E.g. "C:\data\x" gives drive "C:" then "\data\x" with MoveBack null, so the
                    // result is the path unchanged.
                    if (i == 0 && collection[i].Contains(":"))
                        drive += collection[i];
                    else
                    {
                        // With D=C:\m, "x\y.txt" sets MoveBack to C:\m and drive to \x\y.txt,
                        // giving C:\m\x\y.txt.
                        if (i == 0 && collection[i].Length > 0)
                            MoveBack = D;
                        drive += Path.DirectorySeparatorChar + collection[i];
                    }
                }
            }
            // A path starting with a separator gets no base folder. The trimming keeps a root such
            // as "C:\" from doubling the separator.
            return (MoveBack == null ? "" : (MoveBack.FullName.Last().Equals((drive.FirstOrDefault())) ? MoveBack.FullName.Substring(0, MoveBack.FullName.Length - 1) : MoveBack.FullName)) + drive;
        }
        /// <summary>
        /// Writes every key of the tree to the console depth-first, with no indentation; a file
        /// reached through several parents is printed each time.
        /// </summary>
        public void PrintAllReferences()
        {
            if (References != null)
            {
                foreach (KeyValuePair<string, ProjectFile> x in References)
                {
                    Console.WriteLine(x.Key);
                    x.Value.PrintAllReferences();
                }
            }
        }
        /// <summary>
        /// Collects every reference key in the tree into one set, so shared files appear once; the
        /// root's own fileName is not included.
        /// </summary>
        public HashSet<string> ExtractUniqueReferences()
        {
            HashSet<string> uniqueFiles = new HashSet<string>();
            if (this.References != null)
            {
                foreach (KeyValuePair<string, ProjectFile> x in this.References)
                {
                    uniqueFiles.Add(x.Key);
                    x.Value.ExtractUniqueReferences(uniqueFiles);
                }

            }
            return uniqueFiles;
        }
        /// <summary>
        /// Overload used by the recursion, adding into the caller's set.
        /// </summary>
        public void ExtractUniqueReferences(HashSet<string> uniqueFiles)
        {
            if (References != null)
            {
                foreach (KeyValuePair<string, ProjectFile> x in References)
                {
                    uniqueFiles.Add(x.Key);
                    x.Value.ExtractUniqueReferences(uniqueFiles);
                }
            }

        }

    }
}
