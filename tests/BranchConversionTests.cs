namespace EvnoMex.Tests;

/// <summary>
/// Turns storage areas, connections, lateral structures and pump stations read from geometry text
/// into MIKE 11 branches and cross-sections.
/// </summary>
public class BranchConversionTests
{
    // Left, right, top, bottom.
    static readonly double[] View = { 0, 100, 80, 20 };

    // Elevation-volume curve in ac-ft: 2 * (0.1 - 0) / (102 - 100) * 43560 = 4356 ft2 = 66 squared.
    static string Pond(string curve = "3\n     100       0     101   0.025     102     0.1") => $"""
        Storage Area=Pond            ,100.5,200.5
        Storage Area Surface Line= 4
                       0               1
                       2               0
                       4               0
                       6               1
        Storage Area Type= 1
        Storage Area Area=0
        Storage Area Min Elev=100
        Storage Area Vol Elev= {curve}

        """;

    // Area of 0.1 ac = 4356 ft2, a box 66 x 66; no surface line.
    const string Marsh = """
        Storage Area=Marsh           ,500,600
        Storage Area Surface Line= 0
        Storage Area Type= 0
        Storage Area Area=0.1
        Storage Area Min Elev=95

        """;

    static HECRAS4p10_StorArea ReadStorageArea(string text)
    {
        using var reader = RecordReadTests.Reader(text);
        long bytes = 0;
        var sa = new HECRAS4p10_StorArea();
        Assert.Equal("", sa.Read(reader, reader.ReadLine(), ref bytes, 410));
        return sa;
    }

    /// <summary>Pond and Marsh converted with fXY 10, fElev 2 and 2 decimals.</summary>
    static HECRAS4p10_StorArea[] StorageAreas()
    {
        var sa = new[] { ReadStorageArea(Pond()), ReadStorageArea(Marsh) };
        foreach (var s in sa)
        {
            s.BranchName = "SA_" + s.Name;
            Assert.Equal("", s.GetCrossSection());
            s.GetM11XS("T", 2, 2, false);
            s.GetM11Branch("T", 10, 2, 2, View, 0.1);
        }
        return sa;
    }

    /// <summary>
    /// River Creek, reach Upper, as a MIKE 11 branch from chainage 1000 at (0,0) east to (100,0)
    /// and north to (100,100); its sections at stations 60 and 40 lie at chainages 1140 and 1160.
    /// </summary>
    static MIKE11_Branch Creek() => new()
    {
        Name = "Creek", nP = 3, Px = new double[] { 0, 100, 100 }, Py = new double[] { 0, 0, 100 },
        PokUserDefined = new[] { true, true, true }, PChainage = new double[] { 1000, 1100, 1200 },
    };

    static HECRAS4p10_Xsection[] Sections()
    {
        const string text = """
            #Sta/Elev= 3
                   0     104      10     100      20     104
            #Mann= 1 , 0 , 0
                   0     .04       0
            Bank Sta=0,20
            XS Rating Curve= 0 ,0
            Exp/Cntr=0.3,0.1

            """;
        var xs = new HECRAS4p10_Xsection[2];
        for (int i = 0; i < 2; i++)
        {
            using var reader = RecordReadTests.Reader(text);
            long bytes = 0;
            string sta = i == 0 ? "60" : "40";
            xs[i] = new HECRAS4p10_Xsection(new[] { "Creek", "Upper" }, 0, i - 1);
            Assert.Equal("", xs[i].Read(reader, new[] { "1", sta, "", "", "" }, new[] { 1, float.Parse(sta), 0, 0, 0 }, ref bytes, 410));
            xs[i].Chainage = 1140 + 20 * i;
            Assert.Equal("", xs[i].Convert2MIKE11("Creek", "T", 1, 1, 2, 3, 0.01f, 0.001f));
        }
        return xs;
    }

    static void AssertLinked(MIKE11_Xsection xs, string branch, double chainage, string id)
    {
        Assert.Equal(branch, xs.BranchName);
        Assert.Equal(chainage, xs.Chainage);
        Assert.Equal(id, xs.XsId);
    }

    [Fact]
    public void StorageAreasBecomeBranchesWithStackedOrBoxSections()
    {
        var sa = StorageAreas();

        // Pond layers: 0.025 ac-ft over 100-101 is 0.025 * 43560 / 66 = 16.5 wide, 0.075 ac-ft over
        // 101-102 is 0.075 * 43560 / 66 / 1 = 49.5 wide; x and z times fElev 2.
        var pond = sa[0].Xs;
        Assert.Equal(66, sa[0].BranchLength);
        Assert.Equal(new[] { -49.5, -49.5, -16.5, -16.5, 16.5, 16.5, 49.5, 49.5 }, pond.ProfileC1_X);
        Assert.Equal(new[] { 204.0, 202, 202, 200, 200, 202, 202, 204 }, pond.ProfileC2_Z);
        Assert.Equal(new byte[] { 1, 0, 0, 2, 0, 0, 0, 4 }, pond.ProfileC4_M);
        Assert.Equal(("SA_Pond", 132.0), (pond.BranchName, pond.Chainage));
        // Centre: mean of the surface line (3,0.5) x 10. The line that fits all four points runs
        // east-west (its first two points lean south), so the branch (66 x 2 long) runs north.
        var br = sa[0].Br;
        Assert.Equal(new[] { 0.0, 132 }, br.PChainage);
        Assert.Equal(30, br.Px[0], 9);
        Assert.Equal(30, br.Px[1], 9);
        Assert.Equal(-61, br.Py[0], 9);
        Assert.Equal(71, br.Py[1], 9);

        // Marsh: a box 4356 / 66 = 66 wide with walls 1 high over Min Elev 95, times 2; without a
        // surface line the branch runs east-west through XY x 10.
        var marsh = sa[1].Xs;
        Assert.Equal(new[] { -66.0, -66, 66, 66 }, marsh.ProfileC1_X);
        Assert.Equal(new[] { 192.0, 190, 190, 192 }, marsh.ProfileC2_Z);
        Assert.Equal(new byte[] { 1, 2, 0, 4 }, marsh.ProfileC4_M);
        Assert.Equal(new[] { 4934.0, 5066 }, sa[1].Br.Px);
        Assert.Equal(new[] { 6000.0, 6000 }, sa[1].Br.Py);

        Assert.Equal(1, HECRAS4p10_StorArea.GetKSA("MARSH", sa, 2));
        Assert.Equal(-1, HECRAS4p10_StorArea.GetKSA("Marsh", sa, 1));
    }

    [Fact]
    public void StorageAreaCurveRules()
    {
        // A curve that starts above zero volume gets a layer below it, one first step (2) deep:
        // L = sqrt(2 * 0.1 / 2 * 43560) = 66; 0.05 * 43560 / 66 / 2 = 16.5 wide, then 0.1 * 43560 / 66 / 2 = 33.
        var sa = ReadStorageArea(Pond("2\n     100    0.05     102    0.15"));
        Assert.Equal("", sa.GetCrossSection());
        sa.GetM11XS("T", 1, 2, true);
        Assert.Equal(new[] { -16.5, -16.5, -8.25, -8.25, 8.25, 8.25, 16.5, 16.5 }, sa.Xs.ProfileC1_X);
        Assert.Equal(new[] { 102.0, 100, 100, 98, 98, 100, 100, 102 }, sa.Xs.ProfileC2_Z);
        Assert.Equal(0, sa.Xs.Chainage);

        // A layer narrower than the one below is reported, and the section still built.
        sa = ReadStorageArea(Pond("3\n     100       0     101     0.1     102    0.15"));
        Assert.Equal(" Cross section profile not monotonic.", sa.GetCrossSection());
        Assert.Equal(8, sa.nXZ);

        Assert.Equal(" Elevation-Volume curve needs at least two points.", ReadStorageArea(Pond("1\n     100       0")).GetCrossSection());
        Assert.Equal(" Area times depth method needs a positive area value.", ReadStorageArea(Marsh.Replace("Area=0.1", "Area=0")).GetCrossSection());
    }

    [Fact]
    public void ConnectionBecomesABranchAcrossItsLineBetweenTwoStorageAreas()
    {
        const string text = """
            Connection=Weir1           ,0.0,0.0
            Connection Desc=
            Connection Line= 2
                          20              10              20              30
            Connection Last Edited Time=Mar/14/2011 15:39:07
            Connection Up SA=Pond
            Connection Dn SA=Marsh
            Conn Routing Type= 1
            Conn Use RC Family=True
            Conn Weir WD=10
            Conn Weir Coef=2.6
            Conn Simple Spill Pos Coef=1.7
            Conn Simple Spill Neg Coef=0.025
            Conn Weir SE= 5
                   0     105      10     101      30     101      35     103      40     105

            """;
        using var reader = RecordReadTests.Reader(text);
        long bytes = 0;
        var conn = new HECRAS4p10_Connection();
        Assert.Equal("", conn.Read(reader, reader.ReadLine(), ref bytes, 410));
        var sa = StorageAreas();

        conn.GetM11Branch("Weir1", "T", 10, 2, 2, View, 0.1, sa, 2);

        // A north-south line through (20,20) x 10 gives an east-west branch of length 2 across it,
        // and so does the same line with its points reversed.
        var br = conn.Br;
        Assert.Equal(new[] { 199.0, 201 }, br.Px);
        Assert.Equal(200, br.Py[0], 9);
        Assert.Equal(200, br.Py[1], 9);
        conn.YLine = new double[] { 30, 10 };
        conn.GetM11Branch("Weir1", "T", 10, 2, 2, View, 0.1, sa, 2);
        Assert.Equal(new[] { 199.0, 201 }, conn.Br.Px);
        Assert.Equal(200, conn.Br.Py[0], 9);
        // A line from (10,10) to (30,30) turns the branch across it, from north-west to south-east.
        conn.XLine = new double[] { 10, 30 };
        conn.YLine = new double[] { 10, 30 };
        conn.GetM11Branch("Weir1", "T", 10, 2, 2, View, 0.1, sa, 2);
        double h = Math.Round(Math.Sqrt(0.5), 9);
        Assert.Equal(new[] { 200 - h, 200 + h, 200 + h, 200 - h }, conn.Br.Px.Concat(conn.Br.Py).Select(v => Math.Round(v, 9)));
        br = conn.Br;
        Assert.Equal(1, conn.ChainageStr);
        Assert.Equal((true, "SA_Pond", 132.0), (br.OkConnUp, br.BranchNameConnUp, br.BranchChainConnUp));
        Assert.Equal((true, "SA_Marsh", 0.0), (br.OkConnDn, br.BranchNameConnDn, br.BranchChainConnDn));
        AssertLinked(conn.XsUp, "Weir1", 0, "_SA_Pond");
        AssertLinked(conn.XsDn, "Weir1", 2, "_SA_Marsh");
        Assert.Equal("SA_Pond", sa[0].Xs.BranchName);

        // Levels are the crest's own elevations; at 103 the water covers 5 + 20 + 5 = 30.
        conn.GetWeirLevelWidth(0.1f);
        Assert.Equal(new[] { 101f, 103, 105 }, conn.WeirLevel);
        Assert.Equal(new[] { 0f, 30, 40 }, conn.WeirWidth);
    }

    const string LateralWeir = """
        Node Last Edited Time=Mar/14/2011 15:39:07
        Lateral Weir Pos= 0
        Lateral Weir End=                ,                ,        ,Pond
        Lateral Weir Distance=5
        Lateral Weir TW Multiple XS=0
        Lateral Weir WD=10
        Lateral Weir Coef=2.6
        Lateral Weir WSCriteria=-1
        Lateral Weir Flap Gates= 0
        Lateral Weir SS=0,0,0
        Lateral Weir Type= 0
        Lateral Weir Connection Pos and Dist= 0,0
        Lateral Weir SE= 3
               0     103      10     102      40     103
        LW Div RC= ,,

        """;

    /// <summary>The weir at station 50, chainage 1150, with the section at station 40 below it.</summary>
    static HECRAS4p10_LatStruct LinkedLateralWeir(string text, out HECRAS4p10_Xsection[] xs)
    {
        using var reader = RecordReadTests.Reader(text);
        long bytes = 0;
        var lw = new HECRAS4p10_LatStruct(new[] { "Creek", "Upper" }, 0, 0);
        Assert.Equal("", lw.Read(reader, new[] { "6", "50", "", "", "" }, new[] { 6f, 50, 0, 0, 0 }, ref bytes, 410));
        xs = Sections();
        lw.Chainage = 1150;
        lw.kXsectionDn = 1;
        lw.GetM11Branch("LW50", "T", 1, Creek(), StorageAreas(), 2, xs, 2);
        return lw;
    }

    [Fact]
    public void LateralWeirBecomesALinkFromAStorageAreaToTheRiver()
    {
        var lw = LinkedLateralWeir(LateralWeir, out _);

        // 150 along the river is (100,50) on its northward leg; the link lies to its left (west),
        // from 12 to 10 off it.
        var br = lw.Br;
        Assert.Equal(new[] { 88.0, 90 }, br.Px);
        Assert.Equal(new[] { 50.0, 50 }, br.Py);
        Assert.Equal(new[] { 0.0, 2 }, br.PChainage);
        Assert.Equal((true, "Creek", 1160.0), (br.OkConnDn, br.BranchNameConnDn, br.BranchChainConnDn));
        Assert.Equal((true, "SA_Pond", 132.0), (br.OkConnUp, br.BranchNameConnUp, br.BranchChainConnUp));
        AssertLinked(lw.XsDn, "LW50", 2, "40_Creek");
        AssertLinked(lw.XsUp, "LW50", 0, "_SA_Pond");

        lw.GetWeirLevelWidth(0.1f);
        Assert.Equal(new[] { 102f, 103 }, lw.WeirLevel);
        Assert.Equal(new[] { 0f, 40 }, lw.WeirWidth);
    }

    [Fact]
    public void LateralWeirOnTheRightLinksToARiverStation()
    {
        var lw = LinkedLateralWeir(LateralWeir.Replace("Pos= 0", "Pos= 2")
            .Replace("                ,                ,        ,Pond", "Creek           ,Upper           ,60*     ,"), out _);

        // Position 2 sets the link off to the right (east); the '*' of station 60 is dropped.
        Assert.Equal(new[] { 112.0, 110 }, lw.Br.Px);
        Assert.Equal((true, "Creek", 1140.0), (lw.Br.OkConnUp, lw.Br.BranchNameConnUp, lw.Br.BranchChainConnUp));
        AssertLinked(lw.XsUp, "LW50", 0, "60_Creek");
    }

    const string PumpStation = """
        Pump Station=Pump1           ,10,20,,,30,40
        Pump Station From=                ,                ,        ,Pond            ,
        Pump Station To=Creek           ,Upper           ,40      ,                ,
        Pump Station Reference=                ,                ,        ,                ,

        """;

    static HECRAS4p10_Pump LinkedPump(string text)
    {
        using var reader = RecordReadTests.Reader(text);
        long bytes = 0;
        var pump = new HECRAS4p10_Pump();
        Assert.Equal("", pump.Read(reader, reader.ReadLine(), ref bytes));
        pump.GetM11Branch("P1", "T", 10, 2, 2, View, 0.1, StorageAreas(), 2, Sections(), 2);
        return pump;
    }

    [Fact]
    public void PumpStationLinksAStorageAreaToARiverStation()
    {
        var pump = LinkedPump(PumpStation);

        // Centre: mean of (10,20) and (30,40), x 10; an east-west branch of length 2.
        var br = pump.Br;
        Assert.Equal(new[] { 199.0, 201 }, br.Px);
        Assert.Equal(new[] { 300.0, 300 }, br.Py);
        Assert.Equal(1, pump.ChainageStr);
        Assert.Equal((true, "SA_Pond", 132.0), (br.OkConnUp, br.BranchNameConnUp, br.BranchChainConnUp));
        Assert.Equal((true, "Creek", 1160.0), (br.OkConnDn, br.BranchNameConnDn, br.BranchChainConnDn));
        AssertLinked(pump.XsUp, "P1", 0, "_SA_Pond");
        AssertLinked(pump.XsDn, "P1", 2, "40_Creek");
    }

    [Fact]
    public void PumpStationWithoutPointsLinksARiverStationToAStorageArea()
    {
        var pump = LinkedPump(PumpStation.Replace(",10,20,,,30,40", ",,,,,,")
            .Replace("From=                ,                ,        ,Pond", "From=Creek           ,Upper           ,60*     ,")
            .Replace("To=Creek           ,Upper           ,40      ,", "To=                ,                ,        ,Marsh"));

        // Centre of the view, raised by (80 - 20) * 0.1 = 6: (50, 56) x 10.
        var br = pump.Br;
        Assert.Equal(new[] { 499.0, 501 }, br.Px);
        Assert.Equal(new[] { 560.0, 560 }, br.Py);
        Assert.Equal((true, "Creek", 1140.0), (br.OkConnUp, br.BranchNameConnUp, br.BranchChainConnUp));
        Assert.Equal((true, "SA_Marsh", 0.0), (br.OkConnDn, br.BranchNameConnDn, br.BranchChainConnDn));
        AssertLinked(pump.XsUp, "P1", 0, "60_Creek");
        AssertLinked(pump.XsDn, "P1", 2, "_SA_Marsh");
    }
}
