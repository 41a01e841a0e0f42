namespace EvnoMex.Tests;

/// <summary>
/// MIKE 11 objects imported into HEC-RAS records, each record then written and read back.
/// </summary>
public class ImportTests
{
    // Values of a "Type RM Length L Ch R" line, as a geometry file reader passes them to Read.
    static readonly string[] S = { "1", "9", "", "", "" };
    static readonly float[] F = { 1, 9, 0, 0, 0 };

    /// <summary>Writes a record and reads it back with read, which must give no message.</summary>
    static void WriteRead(Func<StreamWriter, bool> write, Func<StreamReader, string> read)
    {
        using var reader = RecordReadTests.Reader(RecordReadTests.Written(write));
        Assert.Equal("", read(reader));
    }

    static HECRAS4p10_Xsection XsBack(HECRAS4p10_Xsection xs)
    {
        var back = new HECRAS4p10_Xsection(new[] { "R", "r" }, 0, -1);
        WriteRead(w => xs.Write(w, 410), r => { r.ReadLine(); long b = 0; return back.Read(r, S, F, ref b, 410); });
        return back;
    }

    static MIKE11_Xsection Profile(double[] x, double[] z, double[] r, byte[] m, int resistanceType)
    {
        var xs = new MIKE11_Xsection
        {
            BranchName = "B", XsId = "X1", Chainage = 100, ProfileN = x.Length,
            ProfileC1_X = x, ProfileC2_Z = z, ProfileC3_R = r, ProfileC4_M = m,
        };
        xs.ResistanceNuOp[1] = resistanceType;
        return xs;
    }

    // Markers 1 and 3 (bits 1 and 4) at points 1 and 4, marker 2 (bit 2) at point 3.
    static MIKE11_Xsection SixPoints(int resistanceType) => Profile(new double[] { 0, 10, 20, 30, 40, 50 },
        new double[] { 5, 6, 2, 1, 6, 5 }, new[] { 0.05, 0.05, 0.03, 0.03, 0.03, 0.05 },
        new byte[] { 0, 1, 0, 2, 4, 0 }, resistanceType);

    [Fact]
    public void CrossSectionTakesProfileRoughnessBanksCutLineAndLevelTable()
    {
        var m11 = SixPoints(1);
        m11.CoordOp = 2;
        m11.coordXY = new double[] { 100, 200, 124, 232 };
        var xs = new HECRAS4p10_Xsection(new[] { "R", "r" }, 0, -1);

        Assert.Equal("", xs.ImportFromMIKE11(m11, 2, false));

        // fElev 2 doubles stations and levels; all points are kept.
        Assert.Equal(100, xs.Chainage);
        Assert.Equal(new float[] { 0, 20, 40, 60, 80, 100 }, xs.StaE);
        Assert.Equal(new float[] { 10, 12, 4, 2, 12, 10 }, xs.Elev);
        // Segment i takes n of point i+1: .05 .03 .03 .03 .05, the last point its own .05; equal
        // neighbours merge into breaks at 0, 20 and 80.
        Assert.Equal(3, xs.nStaMann);
        Assert.Equal(new float[] { 0, 20, 80 }, xs.StaM[..3]);
        Assert.Equal(new[] { 0.05f, 0.03f, 0.05f }, xs.Mann[..3]);
        // Markers 1 and 3 at points 1 and 4, both on crests (12 above 10 and 4, 12 above 2 and 10).
        Assert.Equal(new float[] { 20, 80 }, xs.StaBank);
        // Cut line (200,400)-(248,464) is 80 long, the span 100: the end moves 20 along (0.6, 0.8).
        Assert.Equal(2, xs.nXS_GIS_CutLine);
        Assert.Equal(new[] { 200, 400, 260, 480.0 }, new[] { xs.XS_GIS_CutLine[0].X, xs.XS_GIS_CutLine[0].Y,
            xs.XS_GIS_CutLine[1].X, xs.XS_GIS_CutLine[1].Y }, (a, b) => Math.Abs(a - b) < 1e-9);
        // Levels 2 to 12 over the default 50 steps of 10/50 = 0.2, starting one step above 2.
        Assert.Equal(new[] { 2.2f, 0.2f, 50 }, xs.HTab);

        var back = XsBack(xs);
        Assert.Equal(xs.StaE, back.StaE);
        Assert.Equal(xs.Elev, back.Elev);
        Assert.Equal(xs.StaM[..3], back.StaM);
        Assert.Equal(xs.Mann[..3], back.Mann);
        Assert.Equal(xs.StaBank, back.StaBank);
        Assert.Equal(xs.HTab, back.HTab);
        Assert.Equal(260, back.XS_GIS_CutLine[1].X, 1e-9);
        Assert.Equal(480, back.XS_GIS_CutLine[1].Y, 1e-9);
    }

    [Fact]
    public void CrossSectionWithOkMarkers13KeepsThePointsBetweenMarkers1And3()
    {
        // Marker 1 at point 1, no marker 3: it defaults to the last point. Resistance as M.
        var m11 = Profile(new double[] { 0, 10, 20, 30, 40 }, new double[] { 8, 6, 2, 3, 7 },
            new double[] { 20, 20, 25, 25, 50 }, new byte[] { 0, 1, 0, 0, 0 }, 2);
        m11.CoordOp = 2;
        m11.coordXY = new double[] { 0, 0, 30, 40 };
        m11.nHLevels = 100;
        var xs = new HECRAS4p10_Xsection(new[] { "R", "r" }, 0, -1);

        Assert.Equal("", xs.ImportFromMIKE11(m11, 1, true));

        Assert.Equal(new float[] { 10, 20, 30, 40 }, xs.StaE);
        Assert.Equal(new float[] { 6, 2, 3, 7 }, xs.Elev);
        // n = 1/M of points 2, 3, 4, 4: 1/25, 1/25, 1/50, 1/50.
        Assert.Equal(2, xs.nStaMann);
        Assert.Equal(new float[] { 10, 30 }, xs.StaM[..2]);
        Assert.Equal(new[] { 0.04f, 0.02f }, xs.Mann[..2]);
        Assert.Equal(new float[] { 10, 40 }, xs.StaBank);
        // The start moves 10 along (0.6, 0.8) to (6,8); the line is then 40 long for a span of 30,
        // so the end moves back 10 from (30,40).
        Assert.Equal(new[] { 6, 8, 24, 32.0 }, new[] { xs.XS_GIS_CutLine[0].X, xs.XS_GIS_CutLine[0].Y,
            xs.XS_GIS_CutLine[1].X, xs.XS_GIS_CutLine[1].Y }, (a, b) => Math.Abs(a - b) < 1e-9);
        // Levels 2 to 7 in 100 steps of 0.05.
        Assert.Equal(new[] { 2.05f, 0.05f, 100 }, xs.HTab);

        var back = XsBack(xs);
        Assert.Equal(xs.StaE, back.StaE);
        Assert.Equal(xs.Mann[..2], back.Mann);
    }

    [Fact]
    public void CrossSectionWithAnotherResistanceTypeWarnsAndLeavesRoughnessOut()
    {
        var m11 = Profile(new double[] { 0, 10, 20 }, new double[] { 5, 1, 5 }, new double[] { 30, 30, 30 },
            new byte[] { 1, 0, 0 }, 3);
        var xs = new HECRAS4p10_Xsection(new[] { "R", "r" }, 0, -1);

        string msg = xs.ImportFromMIKE11(m11, 1, false);

        Assert.Equal("Warning: Cross section of branch 'B' at chainage 100 (XsId 'X1'). Marker 2 is missing. " +
            "Marker 3 is missing. Resistance coefficient is not specified as Manning's n or M, and therefore, " +
            "it is not imported." + Environment.NewLine, msg);
        Assert.Equal(0, xs.nStaMann);
        Assert.Equal(new float[] { 0, 20 }, xs.StaBank);
        Assert.Equal(0, XsBack(xs).nStaMann);
    }

    [Fact]
    public void BridgeTakesBothFacesBetweenTheirMarkersWithDeckPierRatioAndRoughness()
    {
        var m11 = new MIKE11_Bridge
        {
            nXZResMark = 5, aXZResMarkX = new double[] { 0, 10, 20, 30, 40 },
            aXZResMarkZ = new double[] { 10, 5, 2, 5, 10 }, aXZResMarkM = new[] { 0, 1, 0, 3, 0 },
            // No marker 3 downstream: the face runs to the last point.
            nXZResMarkDown = 4, aXZResMarkDownX = new double[] { 0, 10, 20, 30 },
            aXZResMarkDownZ = new double[] { 4, 1, 1, 4 }, aXZResMarkDownM = new[] { 0, 1, 0, 0 },
            geoFHW_OneWaterLength = 12, overflowLength = 8, overflowLevelTop = 11, submergenceLevelBottom = 9,
            lossFHWA_PierBp = 0.1, lossUSBPR_PierBp = 0.2,
            lossUSBPR_ResistType = 0, lossUSBPR_ResistValue = 20, lossFHWA_ResistType = 1, lossFHWA_ResistValue = 0.03,
        };
        var bridge = new HECRAS4p10_Bridge(new[] { "R", "r" }, 0, 0);
        var up = new HECRAS4p10_Xsection(new[] { "R", "r" }, 0, -1);
        var dn = new HECRAS4p10_Xsection(new[] { "R", "r" }, 0, -1);

        string msg = bridge.ImportFromMIKE11(m11, 2, 20, up, 16, dn);

        Assert.Equal("Waterway blocked (bP) value specified in MIKE11, but no Piers/Piles included in HEC-RAS. " +
            "Waterway length=12m differs from Overflow length=8m.", msg);
        Assert.Equal(0.2f, bridge.PierBp);
        // Points 1 to 3 of each face, doubled.
        Assert.Equal(new float[] { 20, 40, 60 }, up.StaE);
        Assert.Equal(new float[] { 10, 4, 10 }, up.Elev);
        Assert.Equal(new float[] { 20, 40, 60 }, dn.StaE);
        Assert.Equal(new float[] { 2, 2, 8 }, dn.Elev);
        Assert.Equal(new float[] { 20, 60 }, up.StaBank);
        // USBPR resistance of type 0 is M: n = 1/20.
        Assert.Equal(new[] { 0.05f, 0.05f }, up.Mann);
        Assert.Equal(new[] { 0.05f, 0.05f }, dn.Mann);
        // Flow length 12*2 = 24: each side takes 12 + 0.1 = 12.1, so Xup lies 12.1 + 16 = 28.1 and
        // Xdn 16 - 12.1 = 3.9 from the next section; the deck starts 12.1 - 8 = 4.1 in, 8*2 = 16 wide.
        Assert.Equal(new[] { 28.1f, 28.1f, 28.1f }, up.DnLengths);
        Assert.Equal(new[] { 3.9f, 3.9f, 3.9f }, dn.DnLengths);
        Assert.Equal(new[] { 4.1f, 16 }, bridge.BridgeCulvertParam[..2]);
        Assert.Equal(new float[] { 20, 60 }, bridge.UpSta);
        Assert.Equal(new float[] { 22, 22 }, bridge.UpHighChord);
        Assert.Equal(new float[] { 18, 18 }, bridge.DnLowChord);

        var back = new HECRAS4p10_Bridge(new[] { "R", "r" }, 0, 0);
        WriteRead(w => bridge.Write(w, 410), r => { r.ReadLine(); long b = 0; return back.Read(r, S, F, ref b, 410); });
        Assert.Equal(bridge.BridgeCulvertParam, back.BridgeCulvertParam);
        Assert.Equal(bridge.UpSta, back.UpSta);
        Assert.Equal(bridge.UpLowChord, back.UpLowChord);
        Assert.Equal(bridge.DnSta, back.DnSta);
        Assert.Equal(bridge.DnHighChord, back.DnHighChord);
        Assert.Equal(up.Mann, XsBack(up).Mann);
    }

    [Fact]
    public void CulvertsOfEachShapeAreImportedRepackedShiftedAndFound()
    {
        var culvert = new HECRAS4p10_Culvert(new[] { "R", "r" }, 0, 0);
        var box = new MIKE11_Culvert { geometryType = 0, rectangularWidth = 2, rectangularHeight = 1.5, length = 10,
            mannings_n = 0.015, upStreamInvert = 100, dnStreamInvert = 99.5 };
        var pipes = new MIKE11_Culvert { geometryType = 1, circularDiameter = 1, length = 10, mannings_n = 0.02,
            upStreamInvert = 100, dnStreamInvert = 99.5, number = 2 };
        var other = new MIKE11_Culvert { geometryType = 2, rectangularWidth = 1, rectangularHeight = 1, length = 12,
            mannings_n = 0.02, upStreamInvert = 100, dnStreamInvert = 99.5 };

        Assert.Equal("", culvert.ImportFromMIKE11(box, 2, 50, 52, 30));
        Assert.Equal("", culvert.ImportFromMIKE11(pipes, 2, 60, 62, 30));
        Assert.Equal("Culvert of geometry type 'irregular level-width' is not converted to HEC-RAS. A circular " +
            "shape is assumed. Culvert length differs from previous; length range=[10,12]m.",
            culvert.ImportFromMIKE11(other, 2, 70, 72, 30));

        // Box (shape 2) 3 high, 4 wide, 20 long; the upstream face lies 30 - 20/2 = 20 from Xup.
        Assert.Equal("2,3,4,20,0.015,0.2,0.3,8,1,200,50,199,52,Culvert #1,,20", string.Join(",", culvert.CulvertParam[0]));
        Assert.Equal("1,2,2,24,0.02,0.2,0.3,8,1,200,70,199,72,Culvert #3,,18", string.Join(",", culvert.CulvertParam[1]));
        // Two circular barrels of span 2 centred on 60 (up) and 62 (down).
        Assert.Equal("1,2,2,20,0.02,0.2,0.3,8,1,200,199,2,Culvert #2,,20", string.Join(",", culvert.MultBaCulvParam[0]));
        Assert.Equal(new float[] { 59, 61, 61, 63 }, culvert.MultBaCulvSta[0]);
        // The first culvert sets the deck: 4 wide around 50 and 52, low chord 199 - 3, high 200 + 2*3.
        Assert.Equal(new float[] { 48, 52 }, culvert.UpSta);
        Assert.Equal(new float[] { 196, 196 }, culvert.UpLowChord);
        Assert.Equal(new float[] { 206, 206 }, culvert.DnHighChord);

        var back = new HECRAS4p10_Culvert(new[] { "R", "r" }, 0, 0);
        WriteRead(w => culvert.Write(w), r => { r.ReadLine(); long b = 0; return back.Read(r, S, F, ref b); });
        Assert.Equal(string.Join(",", culvert.CulvertParam[1]), string.Join(",", back.CulvertParam[1]));
        Assert.Equal(string.Join(",", culvert.MultBaCulvParam[0]), string.Join(",", back.MultBaCulvParam[0]));
        Assert.Equal(culvert.MultBaCulvSta[0], back.MultBaCulvSta[0]);
        Assert.Equal(culvert.BridgeCulvertParam, back.BridgeCulvertParam);
        Assert.Equal(culvert.DnSta, back.DnSta);

        // Barrels of spans 4, 2, 2, 2 with 3 gaps of 0.01: 10.03 wide around the mean centres
        // (50+70+59+61)/4 = 60 up and 62 down, so from 54.985 up and 56.985 down.
        culvert.RedefineCenterlines();
        Assert.Equal(new[] { "56.985", "58.985" }, new[] { culvert.CulvertParam[0][10], culvert.CulvertParam[0][12] });
        Assert.Equal(new[] { "59.995", "61.995" }, new[] { culvert.CulvertParam[1][10], culvert.CulvertParam[1][12] });
        Assert.Equal(new[] { 62.005f, 64.005f, 64.015f, 66.015f }, culvert.MultBaCulvSta[0],
            (a, b) => Math.Abs(a - b) < 1e-4);
        Assert.Equal(54.985f, culvert.UpSta[0], 1e-4);
        Assert.Equal(67.015f, culvert.DnSta[1], 1e-4);

        culvert.addUpstreamDistance(5);
        Assert.Equal(25, culvert.BridgeCulvertParam[0]);
        Assert.Equal(new[] { "25", "23", "25" },
            new[] { culvert.CulvertParam[0][15], culvert.CulvertParam[1][15], culvert.MultBaCulvParam[0][14] });

        var near = new HECRAS4p10_Culvert(new[] { "r", "x" }, 0, 0) { Chainage = 100.05 };
        var far = new HECRAS4p10_Culvert(new[] { "R", "x" }, 0, 0) { Chainage = 101 };
        var otherRiver = new HECRAS4p10_Culvert(new[] { "S", "x" }, 0, 0) { Chainage = 100 };
        culvert.Chainage = 100;
        var all = new[] { culvert, near, far, otherRiver };
        // The last one of river R (any case) within 0.1 of 100.
        Assert.Equal(1, HECRAS4p10_Culvert.GetIndexUpM11chain("R", 100, 0.1, all, 4));
        Assert.Equal(-1, HECRAS4p10_Culvert.GetIndexUpM11chain("R", 102, 0.1, all, 4));
    }

    static HECRAS4p10_InStruct InStructBack(HECRAS4p10_InStruct s)
    {
        var back = new HECRAS4p10_InStruct(new[] { "R", "r" }, 0, 0);
        WriteRead(w => s.Write(w, 410), r => { r.ReadLine(); long b = 0; return back.Read(r, S, F, ref b, 410); });
        return back;
    }

    [Fact]
    public void WeirProfileComesFromLevelsAndWidthsACrossSectionOrItsFormula()
    {
        var table = new MIKE11_Weir { type = 0, geometryType = 0, geometryDatum = 10,
            geometryLevels = new double[] { 0, 1, 2 }, geometryWidths = new double[] { 0, 4, 8 } };
        var fromTable = new HECRAS4p10_InStruct(new[] { "R", "r" }, 0, 0);

        Assert.Equal("", fromTable.ImportFromMIKE11(table, null, 2));

        // Levels 10, 11, 12 of widths 0, 4, 8 make a symmetric V, doubled by fElev 2.
        Assert.Equal(new float[] { -8, -4, 0, 4, 8 }, fromTable.StaE);
        Assert.Equal(new float[] { 24, 22, 20, 22, 24 }, fromTable.Elev);
        // One foot, 0.3048 m, in units of fElev 2.
        Assert.Equal(0.6096f, fromTable.WeirParam[1]);
        var back = InStructBack(fromTable);
        Assert.Equal(fromTable.StaE, back.StaE);
        Assert.Equal(fromTable.Elev, back.Elev);
        Assert.Equal(fromTable.WeirParam, back.WeirParam);

        // The cross section's points from marker 1 (point 1) to marker 3 (point 3).
        var xs = Profile(new double[] { 0, 5, 10, 15, 20 }, new double[] { 9, 6, 4, 6, 9 }, new double[5],
            new byte[] { 0, 1, 2, 4, 0 }, 1);
        xs.Check();
        var fromXs = new HECRAS4p10_InStruct(new[] { "R", "r" }, 0, 0);
        Assert.Equal("", fromXs.ImportFromMIKE11(new MIKE11_Weir { type = 1, geometryType = 1 }, xs, 2));
        Assert.Equal(new float[] { 10, 20, 30 }, fromXs.StaE);
        Assert.Equal(new float[] { 12, 8, 12 }, fromXs.Elev);

        var noXs = new HECRAS4p10_InStruct(new[] { "R", "r" }, 0, 0);
        Assert.Equal("Profile from Cross Section DB, which is not provided => dummy weir profile created",
            noXs.ImportFromMIKE11(new MIKE11_Weir { type = 1, geometryType = 1 }, null, 2));
        Assert.Equal(new float[] { 0, 10 }, noXs.StaE);

        // Type 2: length 10, width 1, coefficient 1.7, height 2, all lengths doubled once.
        var formula = new MIKE11_Weir { type = 2, weirFormulaParam = new double[] { 10, 1, 1.7, 0, 2 } };
        var fromFormula = new HECRAS4p10_InStruct(new[] { "R", "r" }, 0, 0);
        Assert.Equal("", fromFormula.ImportFromMIKE11(formula, null, 2));
        Assert.Equal(new float[] { 0, 0, 20, 20 }, fromFormula.StaE);
        Assert.Equal(new float[] { 6, 4, 4, 6 }, fromFormula.Elev);
        Assert.Equal(1.7f, fromFormula.WeirParam[2]);
    }

    [Fact]
    public void ControlStructuresBecomeGatesExceptTheDischargeType()
    {
        var s = new HECRAS4p10_InStruct(new[] { "R", "r" }, 0, 0);
        // Overflow: no gate height, so max 12 - sill 10 = 2.
        var overflow = new MIKE11_ControlStructure { Param_GateType = 0, Param_NoGates = 2, Param_GateWidth = 4,
            Param_SillLevel = 10, Param_MaxValue = 12 };
        var underflow = new MIKE11_ControlStructure { Param_GateType = 1, Param_GateWidth = 3,
            Param_GateHeight = 1.5, Param_SillLevel = 9 };

        Assert.Equal("", s.ImportFromMIKE11(overflow, 1, 50));
        Assert.Equal("", s.ImportFromMIKE11(underflow, 1, 62));
        Assert.Equal("Discharge-type of MIKE11 Control Structure can not be converted",
            s.ImportFromMIKE11(new MIKE11_ControlStructure { Param_GateType = 2 }, 1, 70));

        Assert.Equal(2, s.nGates);
        Assert.Equal("Gate #1,4,2,10,0.6,0.2,0.7,0.7,3,3,-1,0,0,2,0,0.8", string.Join(",", s.GateParam[0]));
        Assert.Equal("Gate #2,3,1.5,9,0.6,0.2,0.7,0.7,0,3,-1,0,0,1,0,0.8", string.Join(",", s.GateParam[1]));
        // Two openings 4 wide centred on 50.
        Assert.Equal(new float[] { 48, 52 }, s.GateOpeningsSta[0]);
        Assert.Equal(new float[] { 62 }, s.GateOpeningsSta[1]);
        Assert.Equal(0.3048f, s.WeirParam[1]);

        var back = InStructBack(s);
        Assert.Equal(2, back.nGates);
        Assert.Equal(s.GateParam[1], back.GateParam[1][..16]);
        Assert.Equal(s.GateOpeningsSta[0], back.GateOpeningsSta[0]);

        // Mean station (48+52+62)/3 = 54, widths 4+4+3 = 11, so the row starts at 48.5; each
        // opening is followed by a 0.01 gap.
        s.RedefineCenterlines();
        Assert.Equal(new[] { 50.5f, 54.51f }, s.GateOpeningsSta[0], (a, b) => Math.Abs(a - b) < 1e-4);
        Assert.Equal(58.02f, s.GateOpeningsSta[1][0], 1e-4);

        s.Chainage = 100;
        var near = new HECRAS4p10_InStruct(new[] { "r", "x" }, 0, 0) { Chainage = 100.05 };
        var otherRiver = new HECRAS4p10_InStruct(new[] { "S", "x" }, 0, 0) { Chainage = 100 };
        var all = new[] { s, near, otherRiver };
        Assert.Equal(1, HECRAS4p10_InStruct.GetIndexUpM11chain("R", 100, 0.1, all, 3));
        Assert.Equal(-1, HECRAS4p10_InStruct.GetIndexUpM11chain("R", 99, 0.1, all, 3));
    }

    [Fact]
    public void PumpTakesItsHeadDischargeTableAndControlLevels()
    {
        // Stop at 1.5, start at 2.5, times 1 and 2 minutes; the head -1 is left out.
        var table = new MIKE11_Pump { controlParameters = new double[] { 1.5, 2.5, 1, 2 }, nQDH = 3,
            dH = new double[] { -1, 0.5, 1 }, q = new double[] { 4, 3, 2 } };
        var second = new MIKE11_Pump { controlParameters = new double[] { 2, 4, 1, 2 },
            PumpData_okDischarge = true, PumpData_Discharge = 1.5 };
        var pump = new HECRAS4p10_Pump();

        Assert.Equal("", pump.ImportFromMIKE11(table, 2));
        Assert.Equal("", pump.ImportFromMIKE11(second, 2));

        Assert.Equal(1, pump.nGroup);
        Assert.Equal(new[] { "Group #1", "False", "60", "120" }, pump.PS_Group[0]);
        // Heads doubled, discharges times 2^3 = 8; head 0 takes the Q of the first head kept.
        Assert.Equal(3, pump.nGroupHQ[0]);
        Assert.Equal(new float[] { 0, 1, 2 }, pump.GroupH[0][..3]);
        Assert.Equal(new float[] { 24, 24, 16 }, pump.GroupQ[0][..3]);
        // Each pump joins the one group, with its start and stop levels doubled.
        Assert.Equal(2, pump.nGroupP[0]);
        Assert.Equal(new[] { "Pump #1", "5", "3" }, pump.PS_GroupP[0][0]);
        Assert.Equal(new[] { "Pump #1", "8", "4" }, pump.PS_GroupP[0][1]);

        var back = new HECRAS4p10_Pump();
        WriteRead(w => pump.Write(w), r => { long b = 0; return back.Read(r, r.ReadLine(), ref b); });
        Assert.Equal(pump.PS_Group[0].Append(""), back.PS_Group[0]); // a group line holds five fields
        Assert.Equal(pump.PS_GroupP[0][1], back.PS_GroupP[0][1]);
        Assert.Equal(pump.GroupH[0][..3], back.GroupH[0]);
        Assert.Equal(pump.GroupQ[0][..3], back.GroupQ[0]);

        // A constant discharge of 1.5 * 8 = 12 is a flat table from head 0 to 1000.
        var constant = new HECRAS4p10_Pump();
        constant.ImportFromMIKE11(second, 2);
        Assert.Equal(new float[] { 0, 1000 }, constant.GroupH[0]);
        Assert.Equal(new float[] { 12, 12 }, constant.GroupQ[0]);
    }
}
