/*
 * Reads one record of each kind from a sample geometry file, writes it, reads that output and
 * writes it again, and then checks the fields the first read produced. Block cuts a record out of
 * the shared Lines array. RoundTrip chains Block, ReadText and RecordReadTests.Written, and it
 * requires that both writes match each other and the source block. The field tests are plain
 * methods, so the last test can call them again under a decimal-comma culture and check that
 * nothing written depends on the current culture.
 */
using System.Globalization;

namespace EvnoMex.Tests;

/// <summary>
/// Each record of data/every_record.g01 (Program Version=5.00, every optional line its class
/// reads) is read with its class, written back, read from that output and written again. The
/// file is laid out as the Write methods write, so the first write gives back the block.
/// </summary>
public class GeometryFileTests
{
    /// <summary>
    /// Passed to both the Read and the Write of the records that take a version, so the reader and
    /// the writer use the same layout for one record.
    /// </summary>
    const int Version = 500;
    static readonly string[] Upper = { "Creek", "Upper" };
    /// <summary>
    /// Static so the read lambdas can pass it by reference. Every test in the class shares this one
    /// variable, and no assertion looks at it.
    /// </summary>
    static long bytes;

    /// <summary>
    /// Loaded once for the class, from the test output folder. Line endings are changed to "\n"
    /// before the split, so no line keeps a "\r" and a blank line compares equal to "".
    /// </summary>
    static readonly string[] Lines = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "every_record.g01"))
        .ReplaceLineEndings("\n").Split('\n');

    /// <summary>The record whose first line starts with first, up to its closing blank line.</summary>
    internal static string Block(string first)
    {
        // The first line with this prefix wins. If no line matches, i is -1 and the IndexOf call
        // below throws instead of returning a block.
        int i = Array.FindIndex(Lines, l => l.StartsWith(first));
        // The range goes up to and includes the first blank line after i, and one more "\n" is
        // added. For example, the lines "A", "B", "" give "A\nB\n\n", so the record ends with its
        // blank line as the writers produce it.
        return string.Join("\n", Lines[i..(Array.IndexOf(Lines, "", i) + 1)]) + "\n";
    }

    /// <summary>read gets a reader past the first line, and that line.</summary>
    static T RoundTrip<T>(string first, Func<StreamReader, string, T> read, Func<T, StreamWriter, bool> write,
        Func<string, string> edit = null)
    {
        // The edit is applied before reading, so the edited text is also what the writer's output
        // has to match.
        string block = edit == null ? Block(first) : edit(Block(first));
        T record = ReadText(block, read);
        // Written output is normalised to "\n" line endings, which makes it comparable with the
        // block cut from Lines.
        string once = RecordReadTests.Written(w => write(record, w)).ReplaceLineEndings("\n");
        // The second write starts from a fresh read of the first write's output, not from the
        // original record.
        string twice = RecordReadTests.Written(w => write(ReadText(once, read), w)).ReplaceLineEndings("\n");
        // Checked first, so a writer whose output does not read back the same is reported before
        // any difference from the file.
        Assert.Equal(once, twice);
        Assert.Equal(block, once);
        // The record from the first read is returned, and the caller checks its fields.
        return record;
    }

    /// <summary>
    /// Reads the header line itself and passes the reader on, positioned at the next line, together
    /// with that header. This is how Block text reaches each Read method.
    /// </summary>
    static T ReadText<T>(string text, Func<StreamReader, string, T> read)
    {
        using var reader = RecordReadTests.Reader(text);
        return read(reader, reader.ReadLine());
    }

    /// <summary>
    /// Read methods return an empty string on success and a message otherwise, so a failed read
    /// shows its message in the assertion.
    /// </summary>
    static void Ok(string msg) => Assert.Equal("", msg);

    // The values of a "Type RM Length L Ch R =" line, as the file reader hands them to Read.
    static string[] Values(string s1) => s1.Substring(s1.IndexOf('=') + 1).Split(',').Select(v => v.Trim()).ToArray();

    /// <summary>
    /// Values keeps the text after '=' and splits it on commas, so " 1 ,150" gives "1" and "150".
    /// Floats parses those with the invariant culture, so the de-DE test does not change them. An
    /// empty field becomes NaN instead of throwing.
    /// </summary>
    static float[] Floats(string s1) =>
        Values(s1).Select(v => v.Length == 0 ? float.NaN : float.Parse(v, CultureInfo.InvariantCulture)).ToArray();

    [Fact]
    public void RiverReachWithBothStorageAreaLines()
    {
        // The river reach Read gets the whole header line, not the split values that the node
        // records get.
        var r = RoundTrip("River Reach=Creek           ,Upper",
            (rd, s1) => { var x = new HECRAS4p10_RiverReach(); Ok(x.Read(rd, s1, ref bytes)); return x; }, (x, w) => x.Write(w));

        Assert.Equal(Upper, r.Names);
        Assert.Equal("Pond", r.ReachUpstrSA);
        Assert.Equal("Basin", r.ReachDnstrSA);
        Assert.Equal(new[] { 0.0, 50, 110 }, r.ChainagesFromXY); // 0, (30,40) 50 on, (30,100) 60 more
        Assert.Equal(new[] { 15.0, 50 }, r.ReachTextXY);
    }

    [Fact]
    public void CrossSectionWithEveryOptionalLine()
    {
        var x = RoundTrip("Type RM Length L Ch R = 1 ,150", (rd, s1) =>
        {
            var xs = new HECRAS4p10_Xsection(Upper, 0, -1);
            // The cross-section Read is given the header both as strings and as floats, in the
            // same form Values and Floats produce.
            Ok(xs.Read(rd, Values(s1), Floats(s1), ref bytes, Version));
            return xs;
        }, (xs, w) => xs.Write(w, Version));

        Assert.Equal(new[] { 50f, 60, 70 }, x.DnLengths);
        Assert.Equal(("Upper pool", "XS Upper"), (x.Desc, x.NodeName));
        Assert.Equal((39.0, 2.0), (x.XS_GIS_CutLine[1].X, x.XS_GIS_CutLine[1].Y));
        Assert.Equal(new[] { 10f, 50 }, x.StaLevee);
        Assert.Equal(new[] { false, true }, x.PermIneff);
        Assert.Equal(new[] { 25f, 28, 100 }, new[] { x.StaBlockObs1[0], x.StaBlockObs2[0], x.ElevBlockObs[0] });
        Assert.Equal(new[] { 20f, 110, 108 }, new[] { x.StaXSLid[0], x.HighElevXSLid[0], x.LowElevXSLid[0] });
        Assert.Equal(2, x.nVert_n_Sta);
        Assert.Equal(new[] { 0f, 40 }, x.Vert_n_Sta[..2]);
        Assert.Equal(new[] { 0.03f, 0.06f }, x.Vert_n[1]);
        Assert.Equal(new[] { 99.5f, 0.5f, 100 }, x.HTab);
        Assert.Equal(new[] { 5f, 20, 5 }, x.HTabDist);
        Assert.Equal(15f, x.SkewAngle);
        Assert.Equal(new[] { 1, 98.5f, 0.035f }, x.PilotChannel);
        Assert.Equal(0.1f, x.MinorLossCoeff);
    }

    /// <summary>
    /// The culvert Read takes no version, unlike the bridge Read below. Both helpers are shared by
    /// two tests each.
    /// </summary>
    static HECRAS4p10_Culvert ReadCulvert(StreamReader rd, string s1)
    {
        var x = new HECRAS4p10_Culvert(Upper, 0, -1);
        Ok(x.Read(rd, Values(s1), Floats(s1), ref bytes));
        return x;
    }

    static HECRAS4p10_Bridge ReadBridge(StreamReader rd, string s1)
    {
        var x = new HECRAS4p10_Bridge(Upper, 0, -1);
        Ok(x.Read(rd, Values(s1), Floats(s1), ref bytes, Version));
        return x;
    }

    [Fact]
    public void CulvertWithBarrelsBanksAndUserCurves()
    {
        var c = RoundTrip("Type RM Length L Ch R = 2 ,140", ReadCulvert, (x, w) => x.Write(w));

        Assert.Equal(("Road culvert", "Culvert 1", "140"), (c.Desc, c.NodeName, c.sStation));
        Assert.Equal(new[] { 0, 0, -1, 0, 0 }, c.BridgeCulvertOptions);
        Assert.True(float.IsNaN(c.BridgeCulvertParam[6]));
        Assert.Equal(new[] { 104f, 104, 104 }, c.DnLowChord);
        Assert.Equal((1, "Box 1", 0.2f, 0.1f), (c.nCulverts, c.CulvertParam[0][13], c.CulvertBottom_Depth[0], c.CulvertBottom_Blocked[0]));
        Assert.Equal(new[] { 20f, 21, 39, 40 }, c.MultBaCulvSta[0]); // field 11: 2 barrels, 2 stations each
        Assert.Equal(new[] { 20f, 40 }, c.BrDnStaB);
        Assert.Equal(new[] { 0.04f }, c.BrUpMann);
        Assert.Equal((20, 1f), (c.BC_HTab_FreeFlow_Pts, c.BC_Use_User_HTab_Curves));
        Assert.Equal(6.5, c.BC_User_HTab_FreeFlowA[1, 1]);
        Assert.Equal(3.0, c.BC_User_HTab_Sub_CurveA[0, 1, 1]);
    }

    [Fact]
    public void BridgeWithPiersAbutmentsAndCoefficients()
    {
        // The bridge is written with Version while the culvert above is written without it,
        // matching their Read methods.
        var b = RoundTrip("Type RM Length L Ch R = 3 ,120", ReadBridge, (x, w) => x.Write(w, Version));

        Assert.Equal(("Foot bridge", "Bridge 1"), (b.Desc, b.NodeName));
        Assert.Equal(new[] { -1, 0, -1, -1, 0 }, b.BridgeCulvertOptions);
        Assert.Equal(new[] { 107f, 107, 107 }, b.UpHighChord);
        Assert.Equal(1, b.nPiers);
        Assert.Equal(new[] { 99f, 107 }, b.PierDnElev[0]);
        Assert.Equal(1, b.nAbutment);
        Assert.Equal(new[] { 107f, 100 }, b.AbutmentUpElev[0]);
        Assert.Equal((1, 1.33f, 1f), (b.nModApp, b.BRCoef[0][2], b.WSPro[0][0]));
        Assert.Equal(new[] { 0f, 60 }, b.BrDnStaE);
        Assert.Equal((20, 1, 2), (b.BC_HTab_FreeFlow_Pts, b.BC_HTab_Sub_Flow_Curves, b.BC_HTab_Sub_Flow_Pts));
        Assert.Equal(101.0, b.BC_User_HTab_Sub_CurveA[0, 1, 0]);
    }

    [Fact]
    public void BridgeAndCulvertWithHTabSubCurvesButNoUserSubCurve()
    {
        // "." does not match "\n", so the pattern removes exactly the "BC User HTab Sub Curve(D)="
        // line and the one data line after it. Because the block is edited before the comparison,
        // the writers must also leave the curve out when there is none to write.
        static string NoUserSubCurve(string block) => System.Text.RegularExpressions.Regex.Replace(
            block, @"BC User HTab Sub Curve\(D\)=.*\n.*\n", "");
        RoundTrip("Type RM Length L Ch R = 3 ,120", ReadBridge, (x, w) => x.Write(w, Version), NoUserSubCurve);
        RoundTrip("Type RM Length L Ch R = 2 ,140", ReadCulvert, (x, w) => x.Write(w), NoUserSubCurve);
    }

    [Fact]
    public void InlineStructureWithGateCulvertAndFlapGates()
    {
        var s = RoundTrip("Type RM Length L Ch R = 5 ,100", (rd, s1) =>
        {
            var x = new HECRAS4p10_InStruct(Upper, 0, -1);
            Ok(x.Read(rd, Values(s1), Floats(s1), ref bytes, Version));
            return x;
        }, (x, w) => x.Write(w, Version));

        Assert.Equal(("Gated weir", "Weir 1", 0.5f), (s.Desc, s.NodeName, s.IwPilotFlow));
        Assert.Equal(new[] { 103f, 102.5f, 103 }, s.Elev);
        Assert.True(float.IsNaN(s.WeirParam[5]));
        Assert.Equal((1, "Gate1"), (s.nGates, s.GateParam[0][0]));
        Assert.Equal(new[] { 20f, 40 }, s.GateOpeningsSta[0]); // field 13: 2 openings
        Assert.Equal((1, 0.2f, 0.1f), (s.nIWCulvs, s.IWCulvBottom_Depth[0], s.IWCulvBottom_Blocked[0]));
        Assert.Equal(new[] { 10f, 10 }, s.IWCulvSta[0]);
        Assert.Equal(1, s.nFlapGates);
    }

    [Fact]
    public void LateralStructureWithCenterlineStationsCulvertAndGate()
    {
        var s = RoundTrip("Type RM Length L Ch R = 6 ,80", (rd, s1) =>
        {
            // This record sits on reach Lower, so the names passed here differ from the Upper used
            // by the other node records.
            var x = new HECRAS4p10_LatStruct(new[] { "Creek", "Lower" }, 1, -1);
            Ok(x.Read(rd, Values(s1), Floats(s1), ref bytes, Version));
            return x;
        }, (x, w) => x.Write(w, Version));

        Assert.Equal(("Side spill", "Lat 1"), (s.Desc, s.NodeName));
        Assert.Equal(new[] { "Creek", "Lower", "50", "Basin" }, s.LW_End);
        Assert.Equal((0, 1, -1), (s.LW_Is_Ogee, s.LW_IsSharp, s.LW_WSCriteria));
        Assert.Equal(0.5f, s.LW_HagersEQN[1]);
        Assert.Equal(new[] { 104f, 104 }, s.LW_Elev);
        Assert.Equal((2, 30.0, 140.0), (s.LW_CL, s.LW_CL_XY[1].X, s.LW_CL_XY[1].Y));
        Assert.Equal(("150", 1f), (s.LW_HW_RS_StaN, s.LW_HW_RS_Sta[1]));
        Assert.Equal(("50", 0f), (s.LW_TW_RS_StaN, s.LW_TW_RS_Sta[1]));
        Assert.Equal((1, 0.2f, 0.1f), (s.nLW_Culvs, s.LW_CulvBottomDepth[0], s.LW_CulvDepthBlocked[0]));
        Assert.Equal((1, "Gate2"), (s.nGates, s.GateParam[0][0]));
        Assert.Equal(new[] { 5f }, s.GateOpeningsSta[0]);
        Assert.Equal(new[] { "0", "False", "" }, s.LW_DivRC);
    }

    [Fact]
    public void JunctionOfTwoReaches()
    {
        var j = RoundTrip("Junct Name=", (rd, s1) =>
        {
            var x = new HECRAS4p10_Junction();
            // The junction Read gets only the text after "Junct Name=", not the whole header line.
            Ok(x.Read(rd, s1.Substring("Junct Name=".Length), ref bytes));
            return x;
        }, (x, w) => x.Write(w));

        Assert.Equal(("J1", "Split"), (j.Name, j.Desc));
        Assert.Equal(new[] { 30.0, 100, 32, 102 }, j.XY.Concat(j.XYtext));
        Assert.Equal((1, 1), (j.nUpRiverReaches, j.nDnRiverReaches));
        Assert.Equal(Upper, j.UpRiverReaches[0]);
        Assert.Equal(new[] { "Creek", "Lower" }, j.DnRiverReaches[0]);
        Assert.Equal(new[] { 10f }, j.LengthAcross); // 1 up + 1 down - 1 lines
        Assert.Equal(new[] { 0f }, j.TributaryAngle);
    }

    [Fact]
    public void StorageAreaWithVolumeCurveAnd2DPoints()
    {
        var a = RoundTrip("Storage Area=",
            (rd, s1) => { var x = new HECRAS4p10_StorArea(); Ok(x.Read(rd, s1, ref bytes, Version)); return x; }, (x, w) => x.Write(w, Version));

        Assert.Equal(("Pond", 10.0, 150.0), (a.Name, a.XY[0], a.XY[1]));
        Assert.Equal(new[] { -5.0, 0, 10 }, a.XLine);
        Assert.Equal(new[] { 98f, 99, 100 }, a.Elev);
        Assert.Equal(new[] { 0f, 100, 300 }, a.Vol);
        Assert.Equal(new[] { 10f, 10, 0, 0 }, a.PointGenData);
        Assert.Equal((3, 10.0, 150.0), (a.n2DPoints, a.n2DPoints_XY[2].X, a.n2DPoints_XY[2].Y));
        Assert.Equal((0.06f, 0.02f), (a.Mann, a.FaceAreaElevationConveyanceRatio));
    }

    [Fact]
    public void ConnectionWithWeirCulvertAndGate()
    {
        var c = RoundTrip("Connection=",
            (rd, s1) => { var x = new HECRAS4p10_Connection(); Ok(x.Read(rd, s1, ref bytes, Version)); return x; }, (x, w) => x.Write(w, Version));

        Assert.Equal(("Link", "Spill link, north bank"), (c.Name, c.Desc));
        Assert.Equal(new[] { 10.0, 30 }, c.XLine);
        Assert.Equal(("Pond", "Lower", "Creek", "50"), (c.SAUp, c.ReDn, c.RiDn, c.RSDn));
        Assert.Equal((0, 1f, 0.025f), (c.CW_Is_Ogee, c.CW_Design_EG, c.SimpleSpillNegCoef));
        Assert.Equal(new[] { 0f, 20 }, c.CW_StaE);
        Assert.Equal(new[] { 150f, 0 }, c.CW_HW_RS_Sta);
        Assert.Equal((1, 0.2f, 0.1f), (c.nCW_Culvs, c.CW_CulvBottomDepth[0], c.CW_CulvDepthBlocked[0]));
        Assert.Equal((1, "Gate3"), (c.nGates, c.GateParam[0][0]));
        Assert.Equal((106f, 105f, 50f), (c.C_HTab_HWMax, c.C_HTab_TWMax, c.C_HTab_MaxFlow));
    }

    [Fact]
    public void ConnectionWithHTabBeforeItsStationsCulvertAndGate()
    {
        // As the 4.1 records hold it: the HTab lines right after the weir profile, and a station
        // line with one field.
        string[] lines = Block("Connection=").Split('\n');
        // Both indexes must be found, and the HTab lines must come after the weir HW line for the
        // reordering below to keep every line.
        int hw = Array.FindIndex(lines, l => l.StartsWith("Conn Weir HW")), htab = Array.FindIndex(lines, l => l.StartsWith("Conn HTab"));
        // A station line with a single field, as 4.1 wrote it.
        lines[hw] = "Conn Weir HW RS Station=         150";
        // Moves the three lines that start at htab so they come just before the hw line. For
        // example, with hw 10 and htab 20 the order becomes 0–9, 20–22, 10–19, then 23 to the end.
        string text = string.Join("\n", lines[..hw].Concat(lines[htab..(htab + 3)]).Concat(lines[hw..htab]).Concat(lines[(htab + 3)..]));
        using var reader = RecordReadTests.Reader(text);
        var c = new HECRAS4p10_Connection();
        // Not a round trip: the reordered text cannot come back unchanged, so the test only reads
        // it and checks the fields and one written line.
        Ok(c.Read(reader, reader.ReadLine(), ref bytes, Version));

        Assert.Equal((1, 1, 50f), (c.nCW_Culvs, c.nGates, c.C_HTab_MaxFlow));
        // The writer puts the one-field station back in the two-field form, with the value padded
        // and followed by a comma.
        Assert.Contains("Conn Weir HW RS Station=150     ,\n", RecordReadTests.Written(w => c.Write(w, Version)).ReplaceLineEndings("\n"));
    }

    [Fact]
    public void PumpStationWithGroupAndRules()
    {
        var p = RoundTrip("Pump Station=",
            (rd, s1) => { var x = new HECRAS4p10_Pump(); Ok(x.Read(rd, s1, ref bytes)); return x; }, (x, w) => x.Write(w));

        Assert.Equal(("Pump1", "HardCrnr", "Pond"), (p.Name, p.PS_Header[3], p.PS_To[4]));
        Assert.Equal(98.5f, p.TWmin);
        Assert.Equal((1, "Relative to Datum", "2"), (p.nGroup, p.PS_Group[0][3], p.PS_Group[0][4]));
        Assert.Equal((1, "1.5"), (p.nGroupP[0], p.PS_GroupP[0][0][1]));
        Assert.Equal(new[] { 99f, 100 }, p.GroupH[0]);
        Assert.Equal(new[] { 0f, 2 }, p.GroupQ[0]);
        // The quotes around the rule text are kept in the stored string.
        Assert.Equal((2, "\"Pump1 flow rate greater than\""), (p.nPumpRule, p.PumpRule[1][0]));
    }

    [Fact]
    public void StreamNodeKeepsItsFields()
    {
        var n = RoundTrip("Stream Node=",
            (rd, s1) => { var x = new HECRAS4p10_StreamNode(); Ok(x.Read(rd, s1, ref bytes)); return x; }, (x, w) => x.Write(w));

        // Empty header fields stay as empty strings, which lets the header be written back as it
        // was read.
        Assert.Equal(new[] { "N1", "30", "100", "", "" }, n.Header);
    }

    [Fact]
    public void RecordsAreWrittenWithADecimalPointOnADecimalCommaMachine()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE formats 2.5 as "2,5", so any write that depends on the current culture would no
        // longer match the file's decimal points.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // Calls the other tests directly, so each round trip and field check runs again under
            // the changed culture.
            foreach (Action roundTrip in new Action[] { RiverReachWithBothStorageAreaLines, CrossSectionWithEveryOptionalLine,
                CulvertWithBarrelsBanksAndUserCurves, BridgeWithPiersAbutmentsAndCoefficients, InlineStructureWithGateCulvertAndFlapGates,
                LateralStructureWithCenterlineStationsCulvertAndGate, JunctionOfTwoReaches, StorageAreaWithVolumeCurveAnd2DPoints,
                ConnectionWithWeirCulvertAndGate, PumpStationWithGroupAndRules, StreamNodeKeepsItsFields })
                roundTrip();

            // Imported pump levels are file text too.
            var pump = new HECRAS4p10_Pump();
            pump.ImportFromMIKE11(new MIKE11_Pump { controlParameters = new double[] { 1.5, 2.5, 1, 2 },
                PumpData_okDischarge = true, PumpData_Discharge = 1 }, 1);
            // The strings hold the second and then the first control parameter, in that order, and
            // are written with a decimal point: 2.5 becomes "2.5", not "2,5".
            Assert.Equal(new[] { "Pump #1", "2.5", "1.5" }, pump.PS_GroupP[0][0]);
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }
}
