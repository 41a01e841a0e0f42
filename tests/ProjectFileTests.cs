/*
 * Builds a folder tree in a fresh temp folder and walks a root ProjectFile's references through
 * it. ExtractAllChildFiles reads paths written between '|' characters, resolves them against the
 * file's folder and keys each child by its full path. It then goes on into files it finds, logging
 * missing files and found directories. Some children come from the folder instead of the text:
 * shapefile companions, a result's HDAdd file and a simulation's Mike11.ini. Other tests resolve
 * relative paths directly and compare text files line by line. Each test deletes its tree in a
 * finally block.
 */
using AlleTra;

namespace EvnoMex.Tests;

/// <summary>
/// Walks a project file's references over a folder tree made in a temp folder, and compares text files.
/// </summary>
public class ProjectFileTests
{
    static readonly char S = Path.DirectorySeparatorChar;

    // Joins path segments with this machine's separator, as the project files hold them.
    static string P(params string[] parts) => string.Join(S, parts);

    /// <summary>
    /// The GUID in "N" format gives each call a folder of its own.
    /// </summary>
    static string MakeTemp()
    {
        string t = Path.Combine(Path.GetTempPath(), "alle_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(t);
        return t;
    }

    /// <summary>
    /// Missing parent folders are created, and the text always ends with "\n", so every written
    /// line is terminated.
    /// </summary>
    static void Put(string t, string rel, string text)
    {
        string f = Path.Combine(t, rel);
        Directory.CreateDirectory(Path.GetDirectoryName(f));
        File.WriteAllText(f, text + "\n");
    }

    [Fact]
    public void Walk_FollowsReferencesDownTheTree()
    {
        string t = MakeTemp();
        try
        {
            // proj and data are siblings, so the "..", "data" references in main.sh leave the
            // project folder.
            string proj = Path.Combine(t, "proj"), data = Path.Combine(t, "data");
            // Ref3 names a missing file, Ref4 a folder, and Ref8 repeats Ref1.
            Put(proj, "main.she", "[Setup]\n" +
                "  Ref1 = |" + P(".", "sub", "deep", "a.txt") + "|\n" +
                "  Ref2 = |" + P("..", "data", "rain.dfs0") + "|\n" +
                "  Ref3 = |" + P(".", "gone.txt") + "|\n" +
                "  Ref4 = |" + P(".", "sub") + "|\n" +
                "  Ref5 = |" + P("..", "data", "river.shp") + "|\n" +
                "  Ref6 = |" + P(".", "res", "run.res11") + "|\n" +
                "  Ref7 = |" + P(".", "m11", "model.sim11") + "|\n" +
                "  Ref8 = |" + P(".", "sub", "deep", "a.txt") + "|\n" +
                "EndSect");
            // deep -> sub -> proj: both a.txt and the .sim11 name proj/shared.txt
            Put(proj, P("sub", "deep", "a.txt"), "x = |" + P("..", "..", "shared.txt") + "|");
            Put(proj, P("m11", "model.sim11"), "y = |" + P("..", "shared.txt") + "|");
            // Mike11.ini is named in no file's text, yet it turns up as a child of model.sim11.
            Put(proj, P("m11", "Mike11.ini"), "ini");
            Put(proj, "shared.txt", "end");
            Put(data, "rain.dfs0", "z = |" + P(".", "nothere.txt") + "|");
            // river.txt shares the stem but must not be taken as a companion.
            foreach (string e in new[] { "shp", "shx", "dbf", "prj", "txt" })
                Put(data, "river." + e, e);
            Put(proj, P("res", "run.res11"), "r");
            // runHDAdd.res11 is expected as the child of run.res11 beside it.
            Put(proj, P("res", "runHDAdd.res11"), "r");

            string main = Path.Combine(proj, "main.she"), log = Path.Combine(t, "walk.log");
            // The root gets its full path, the name it is written under, and no parent.
            var root = new ProjectFile(main, "main.she", null);
            root.ExtractAllChildFiles(new Log(log));

            // A builds the expected full paths from a folder and its parts.
            string A(string dir, params string[] rel) => Path.Combine(dir, Path.Combine(rel));
            // Eight reference lines give seven keys: the repeated a.txt is kept once.
            Assert.Equal(new[] {
                A(proj, "sub", "deep", "a.txt"), A(data, "rain.dfs0"), A(proj, "gone.txt"), A(proj, "sub"),
                A(data, "river.shp"), A(proj, "res", "run.res11"), A(proj, "m11", "model.sim11") },
                root.References.Keys);
            var R = root.References;
            Assert.Equal(new[] { A(proj, "shared.txt") }, R[A(proj, "sub", "deep", "a.txt")].References.Keys);
            Assert.Empty(R[A(data, "rain.dfs0")].References);   // not opened: nothere.txt is not listed
            Assert.Empty(R[A(proj, "sub")].References);
            // Companions of the shapefile; river.txt is not one.
            Assert.Equal(new[] { "river.dbf", "river.prj", "river.shx" },
                R[A(data, "river.shp")].References.Keys.Select(Path.GetFileName).Order());
            Assert.Equal(new[] { A(proj, "res", "runHDAdd.res11") }, R[A(proj, "res", "run.res11")].References.Keys);
            Assert.Equal(new[] { A(proj, "m11", "Mike11.ini"), A(proj, "shared.txt") },
                R[A(proj, "m11", "model.sim11")].References.Keys);

            // okCopy is false only for the reference that could not be found.
            Assert.False(R[A(proj, "gone.txt")].okCopy);
            Assert.True(root.okCopy);
            Assert.True(R[A(proj, "sub", "deep", "a.txt")].okCopy);
            // The log holds only the missing file, followed by the names its ancestors wrote it
            // under, and the folder that was found.
            Assert.Equal(new[] {
                "..Skipping. Cannot Find File: " + A(proj, "gone.txt"),
                "    Parent: " + P(".", "gone.txt"),
                "    Parent: main.she",
                "Directory Found: " + A(proj, "sub") }, File.ReadAllLines(log));
            // 7 on the root + shared.txt + 3 companions + runHDAdd + Mike11.ini; shared.txt counted once.
            Assert.Equal(13, root.ExtractUniqueReferences().Count);
        }
        finally { Directory.Delete(t, true); }
    }

    [Fact]
    public void Walk_StopsAtAFileThatReferencesItsParent()
    {
        string t = MakeTemp();
        try
        {
            // b.txt points back at a.she, which would loop without a stop.
            Put(t, "a.she", "r = |" + P(".", "b.txt") + "|");
            Put(t, "b.txt", "back = |" + P(".", "a.she") + "|");
            string a = Path.Combine(t, "a.she"), b = Path.Combine(t, "b.txt");
            var root = new ProjectFile(a, "a.she", null);
            root.ExtractAllChildFiles(new Log(Path.Combine(t, "walk.log")));
            // a.she is listed under b.txt but not walked a second time.
            Assert.Empty(root.References[b].References[a].References);
        }
        finally { Directory.Delete(t, true); }
    }

    [Fact]
    public void ConvertRelativeToFullFilePath_DotParentAndDrive()
    {
        // The ProjectFile is needed only to call the method, so x.she need not exist.
        var pf = new ProjectFile(Path.Combine(Path.GetTempPath(), "x.she"), "x.she", null);
        var d = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "m", "a"));
        string m = Path.Combine(Path.GetTempPath(), "m");
        // "." resolves to d itself, and each ".." moves up one folder, whether or not the folders
        // exist.
        Assert.Equal(Path.Combine(m, "a", "x.txt"), pf.convertRelativeToFullFilePath(d, P(".", "x.txt")));
        Assert.Equal(Path.Combine(m, "b", "x.txt"), pf.convertRelativeToFullFilePath(d, P("..", "b", "x.txt")));
        Assert.Equal(Path.Combine(Path.GetTempPath(), "x.txt"), pf.convertRelativeToFullFilePath(d, P("..", "..", "x.txt")));
        // A first segment with ':' is kept as the start of the path.
        Assert.Equal(P("C:", "m", "x.txt"), pf.convertRelativeToFullFilePath(d, P("C:", "m", "x.txt")));
        // At a root folder, whose name ends with the separator, it is not doubled.
        var root = new DirectoryInfo(Path.GetPathRoot(Path.GetTempPath()));
        Assert.Equal(root.FullName + "x.txt", pf.convertRelativeToFullFilePath(root, P(".", "x.txt")));
    }

    [Fact]
    public void Compare_SameNameAndLines()
    {
        string t = MakeTemp();
        try
        {
            Put(t, P("a", "f.txt"), "one\ntwo");
            Put(t, P("b", "f.txt"), "one\ntwo");
            // This copy differs from a only in the case of its second line.
            Put(t, P("c", "f.txt"), "one\nTWO");
            Put(t, P("d", "f.txt"), "one\ntwo\nthree");
            Put(t, P("e", "f.txt"), "one");
            Put(t, P("b", "g.txt"), "one\ntwo");
            MSHE_File F(string rel) => new MSHE_File(Path.Combine(t, rel));
            var a = F(P("a", "f.txt"));
            // Comparison needs the same file name and the same lines in the same order, with case
            // counted.
            Assert.False(a.Compare(F(P("c", "f.txt"))));    // second line differs
            Assert.False(a.Compare(F(P("d", "f.txt"))));    // second file longer
            Assert.False(a.Compare(F(P("e", "f.txt"))));    // second file shorter
            Assert.False(a.Compare(F(P("b", "g.txt"))));    // same lines, other name
            // The static form compares the files of one name in two folders.
            Assert.True(MSHE_File.Compare("f.txt", Path.Combine(t, "a"), Path.Combine(t, "b")));
        }
        finally { Directory.Delete(t, true); }
    }
}
