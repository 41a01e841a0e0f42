using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EvnoMex;

// Reads a HEC-RAS geometry file record by record, writes every record back with its own class
// (other lines are copied as they are), then links reaches and junctions and converts each
// cross-section that read without a message to MIKE 11:
//   dotnet run --project 001_EvnoMex/example -- <in.g01> <out.g01>
if (args.Length < 2)
{
    Console.WriteLine("Usage: Example <in.g01> <out.g01>");
    return 1;
}
var reader = new LineReader(args[0]);
var writer = new StreamWriter(args[1]);
int version = 410;
long bytes = 0;
var reaches = new List<HECRAS4p10_RiverReach>();
var junctions = new List<HECRAS4p10_Junction>();
var sections = new List<HECRAS4p10_Xsection>();
var counts = new Dictionary<string, int>();
string line;
bool dropBlank = false;
while ((line = reader.ReadLine()) != null)
{
    // Each Write ends its record with a blank line: the one in the file is dropped unless the
    // Read already took it.
    if (dropBlank && line.Length == 0)
    {
        dropBlank = false;
        continue;
    }
    dropBlank = false;
    string type = null, msg = "";
    Func<bool> write = null;
    string[] names = reaches.Count > 0 ? reaches[^1].Names : new[] { "", "" };
    int k = reaches.Count - 1;
    if (line.StartsWith("Program Version="))
        version = (int)Math.Round(float.Parse(line.Substring(16), CultureInfo.InvariantCulture) * 100);
    if (line.StartsWith("River Reach="))
    {
        var r = new HECRAS4p10_RiverReach();
        msg = r.Read(reader, line, ref bytes);
        reaches.Add(r);
        (type, write) = ("River reach", () => r.Write(writer));
    }
    else if (line.StartsWith("Type RM Length L Ch R ="))
    {
        // The values after '=': type, station and the three downstream lengths.
        string[] s = line.Substring(line.IndexOf('=') + 1).Split(',').Select(v => v.Trim()).ToArray();
        float[] f = s.Select(v => v.Length == 0 ? float.NaN : float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        switch (s[0])
        {
            case "1":
                var x = new HECRAS4p10_Xsection(names, k, -1);
                msg = x.Read(reader, s, f, ref bytes, version);
                if (msg.Length == 0)
                    sections.Add(x);
                (type, write) = ("Cross-section", () => x.Write(writer, version));
                break;
            case "2":
                var c = new HECRAS4p10_Culvert(names, k, -1);
                msg = c.Read(reader, s, f, ref bytes);
                (type, write) = ("Culvert", () => c.Write(writer));
                break;
            case "3":
                var b = new HECRAS4p10_Bridge(names, k, -1);
                msg = b.Read(reader, s, f, ref bytes, version);
                (type, write) = ("Bridge", () => b.Write(writer, version));
                break;
            case "5":
                var i = new HECRAS4p10_InStruct(names, k, -1);
                msg = i.Read(reader, s, f, ref bytes, version);
                (type, write) = ("Inline structure", () => i.Write(writer, version));
                break;
            case "6":
                var l = new HECRAS4p10_LatStruct(names, k, -1);
                msg = l.Read(reader, s, f, ref bytes, version);
                (type, write) = ("Lateral structure", () => l.Write(writer, version));
                break;
        }
    }
    else if (line.StartsWith("Junct Name="))
    {
        var j = new HECRAS4p10_Junction();
        msg = j.Read(reader, line.Substring(11), ref bytes);
        junctions.Add(j);
        (type, write) = ("Junction", () => j.Write(writer));
    }
    else if (line.StartsWith("Storage Area="))
    {
        var a = new HECRAS4p10_StorArea();
        msg = a.Read(reader, line, ref bytes, version);
        (type, write) = ("Storage area", () => a.Write(writer, version));
    }
    else if (line.StartsWith("Connection="))
    {
        var c = new HECRAS4p10_Connection();
        msg = c.Read(reader, line, ref bytes, version);
        (type, write) = ("Connection", () => c.Write(writer, version));
    }
    else if (line.StartsWith("Pump Station="))
    {
        var p = new HECRAS4p10_Pump();
        msg = p.Read(reader, line, ref bytes);
        (type, write) = ("Pump station", () => p.Write(writer));
    }
    else if (line.StartsWith("Stream Node="))
    {
        var n = new HECRAS4p10_StreamNode();
        msg = n.Read(reader, line, ref bytes);
        (type, write) = ("Stream node", () => n.Write(writer));
    }
    if (type == null)
    {
        writer.WriteLine(line);
        continue;
    }
    if (msg.Length > 0)
        Console.WriteLine(type + " '" + line + "':" + msg);
    write();
    counts[type] = counts.GetValueOrDefault(type) + 1;
    dropBlank = !string.IsNullOrEmpty(reader.Last);
}
writer.Close();
reader.Close();
foreach (var count in counts)
    Console.WriteLine(count.Key + ": " + count.Value);

// Reaches and junctions find each other by name.
var rr = reaches.ToArray();
foreach (var j in junctions)
{
    Console.Write(HECRAS4p10_Junction.FindRiversReachesIndexes(j.UpRiverReaches, j.nUpRiverReaches, rr, out j.UpRiverReachesIndex));
    Console.Write(HECRAS4p10_Junction.FindRiversReachesIndexes(j.DnRiverReaches, j.nDnRiverReaches, rr, out j.DnRiverReachesIndex));
}
Console.Write(HECRAS4p10_RiverReach.FindJunctionIndexes(rr, junctions.ToArray()));
foreach (var r in reaches)
    Console.WriteLine("Reach " + r.Names[0] + "," + r.Names[1] + ": junctions " + r.kJunctions[0] + " and " + r.kJunctions[1]);

// Each cross-section takes its chainage from where its cut line crosses its reach.
foreach (var x in sections)
{
    x.EvaluateChainageFromGIS_CutLine(reaches[x.kRiverReaches], 0.01);
    x.Chainage = x.ChainageFromGIS_CutLine;
    string msg = x.Convert2MIKE11("", "", 1, 1, 3, 4, 0.01f, 0.0001f);
    Console.WriteLine("MIKE 11 " + x.Xs.BranchName + " " + x.Xs.Chainage.ToString(CultureInfo.InvariantCulture) +
        ": " + x.Xs.ProfileN + " points" + msg);
}
return 0;

/// <summary>
/// Keeps the last line read, which tells whether a record's Read took the blank line that ends
/// it.
/// </summary>
class LineReader : StreamReader
{
    public string Last = "";

    public LineReader(string path) : base(path) { }

    public override string ReadLine() => Last = base.ReadLine();
}
