using System.Globalization;

namespace EvnoMex.Tests;

/// <summary>
/// Cross-sections read from their record and turned into MIKE 11 sections, and the profile rules
/// of HECRAS4p10_Xsection.
/// </summary>
public class XsectionConversionTests
{
    // Crest at 10, lowest point at 30; banks at 15 (not a profile point) and 40; levees at 12 and 50.
    internal const string Section = """
        XS GIS Cut Line=2
                       0               7               6               7
        #Sta/Elev= 7 
               0     104      10     106      20     100      30      98      40     100
              50     105      60     107
        #Mann= 3 , 0 , 0 
               0     .06       0      15    .035       0      40     .05       0
        Levee=,12,106,,50,105,,
        Bank Sta=15,40
        XS Rating Curve= 0 ,0
        Exp/Cntr=0.3,0.1

        """;

    const string Mann4 = """
        #Mann= 4 , 0 , 0 
               0     .06       0      15    .035       0      25     .03       0
              40     .05       0
        """;

    /// <summary>A section read from its record, the type line (station 8) already taken.</summary>
    internal static HECRAS4p10_Xsection ReadSection(string body)
    {
        using var reader = RecordReadTests.Reader(body);
        long bytes = 0;
        var xs = new HECRAS4p10_Xsection(new[] { "Creek", "Upper" }, 0, -1);
        Assert.Equal("", xs.Read(reader, new[] { "1", "8", "10", "10", "10" }, new[] { 1f, 8, 10, 10, 10 }, ref bytes, 410));
        return xs;
    }

    static string Convert(HECRAS4p10_Xsection xs) => xs.Convert2MIKE11("", "T", 0.3048, 0.3048f, 2, 3, 0.01f, 0.001f);

    [Fact]
    public void SectionOnAReachBecomesAMike11SectionWithBankStationAddedMarkersAndRoughness()
    {
        using var reader = RecordReadTests.Reader(NetworkTests.Upper);
        long bytes = 0;
        var reach = new HECRAS4p10_RiverReach();
        Assert.Equal("", reach.Read(reader, reader.ReadLine(), ref bytes));
        var xs = ReadSection(Section);

        xs.EvaluateChainageFromGIS_CutLine(reach, 0.001);
        // The cut line y=7 crosses the reach segment (3,4)-(3,10) at (3,7): 5 + 3 along it.
        Assert.Equal(8, xs.ChainageFromGIS_CutLine, 9);
        Assert.Equal(new[] { 3.0, 7 }, new[] { xs.P0.X, xs.P0.Y });
        xs.Chainage = xs.ChainageFromGIS_CutLine;

        Assert.Equal("", Convert(xs));
        var m = xs.Xs;
        Assert.Equal(("Creek_Upper", "T", "8"), (m.BranchName, m.TopoId, m.XsId));
        Assert.Equal(2.44, m.Chainage); // 8 * 0.3048 = 2.4384
        Assert.Equal(2, m.CoordOp);
        Assert.Equal(new[] { 0, 2.1336, 1.8288, 2.1336 }, m.coordXY.Select(v => Math.Round(v, 6)));
        // Bank 15 is added with level 103, halfway from 106 at 10 to 100 at 20; all x 0.3048, 2 decimals.
        Assert.Equal(8, m.ProfileN);
        Assert.Equal(new[] { 0, 3.05, 4.57, 6.1, 9.14, 12.19, 15.24, 18.29 }, m.ProfileC1_X);
        Assert.Equal(new[] { 31.7, 32.31, 31.39, 30.48, 29.87, 30.48, 32.0, 32.61 }, m.ProfileC2_Z);
        // Each point carries the n of the segment that ends at it.
        Assert.Equal(new[] { .06, .06, .06, .035, .035, .035, .05, .05 }, m.ProfileC3_R);
        // Levee 12 puts marker 1 (bit 1) at 10, levee 50 marker 3 (bit 4) at 50; lowest 98 at 30 (bit 2);
        // banks 15 (bit 8) and 40 (bit 16).
        Assert.Equal(new byte[] { 0, 1, 8, 0, 2, 16, 4, 0 }, m.ProfileC4_M);
        // One n in each of the left bank, channel and right bank zones.
        Assert.Equal(new[] { 1, 1 }, m.ResistanceNuOp);
        Assert.Equal(new[] { .035, .06, .035, .05, .035 }, m.ResistanceNuX);
    }

    [Fact]
    public void ManningBreakIsAddedAndVaryingZoneOrMissingBankKeepsRoughnessPerPoint()
    {
        var xs = ReadSection(Section.Replace("""
            #Mann= 3 , 0 , 0 
                   0     .06       0      15    .035       0      40     .05       0
            """, Mann4));
        xs.Chainage = 8;
        Assert.Equal("", Convert(xs));
        // 25 is added at level 99 (between 100 at 20 and 98 at 30); the channel holds n .035 and .03.
        Assert.Equal(9, xs.Xs.ProfileN);
        Assert.Equal((7.62, 30.18), (xs.Xs.ProfileC1_X[4], xs.Xs.ProfileC2_Z[4]));
        Assert.Equal(new[] { .06, .06, .06, .035, .035, .03, .03, .05, .05 }, xs.Xs.ProfileC3_R);
        Assert.Equal(2, xs.Xs.ResistanceNuOp[0]);

        xs = ReadSection(Section.Replace("Bank Sta=15,40", "Bank Sta=,40"));
        xs.Chainage = 8;
        Assert.Equal(Environment.NewLine + "  Left bank marker 4 not found.", Convert(xs));
        Assert.Equal(8, xs.Xs.ProfileN); // the Manning break 15 is still added
        Assert.DoesNotContain(xs.Xs.ProfileC4_M, b => (b & 8) != 0);
        Assert.Equal(2, xs.Xs.ResistanceNuOp[0]);
    }

    [Fact]
    public void WaterLevelGivesWidthPerimeterAndAreaPerLevel()
    {
        float[] sta = { 0, 4, 8 }, elev = { 4, 0, 4 };

        // V of slopes 1:1: at level 2 width 2 * 2, perimeter 2 * sqrt(8), area 2 * 2.
        var p = HECRAS4p10_Xsection.GetParametersFromWaterLevel(sta, elev, 3, 2);
        Assert.Equal(new[] { 4, 5.657f, 4 }, p.Select(v => MathF.Round(v, 3)));
        // Area h * h at the levels 1, 2 and 3.
        Assert.Equal(new float[] { 1, 4, 9 }, HECRAS4p10_Xsection.GetAreaFromProfile(sta, elev, 3, 1, 1, 3, 2));
    }

    [Fact]
    public void LevelWidthTableAndSymmetricProfileFromIt()
    {
        // Trapezoid with a flat bottom from 2 to 3; the tail point (9, -1) lies beyond nStaElev.
        HECRAS4p10_Xsection.GetLevelWidthFromProfile(new float[] { 0, 2, 3, 5, 9 }, new float[] { 2, 0, 0, 2, -1 }, 4,
            0.01f, out float[] level, out float[] width);
        Assert.Equal(new float[] { 0, 2 }, level);
        Assert.Equal(new float[] { 0, 5 }, width);

        // Width 0 at the lowest level: one middle point.
        HECRAS4p10_Xsection.GetProfileFromLevelWidth(level, width, 2, out float[] sta, out float[] elev);
        Assert.Equal(new[] { -2.5f, 0, 2.5f }, sta);
        Assert.Equal(new float[] { 2, 0, 2 }, elev);
        HECRAS4p10_Xsection.GetProfileFromLevelWidth(new float[] { 1, 2 }, new float[] { 2, 4 }, 2, out sta, out elev);
        Assert.Equal(new float[] { -2, -1, 1, 2 }, sta);
        Assert.Equal(new float[] { 2, 1, 1, 2 }, elev);
    }

    [Fact]
    public void ValueAtStationAndWeightedAverage()
    {
        float[] x = { 0, 10, 10, 20 }, z = { 0, 4, 6, 8 };

        // Held at the ends, mean of a vertical wall, linear between.
        Assert.Equal(new float[] { 0, 8, 2, 5, 7 }, new float[] { -5, 25, 5, 10, 15 }
            .Select(xi => HECRAS4p10_Xsection.GetValueFromSta(xi, x, z, 4)));
        Assert.True(float.IsNaN(HECRAS4p10_Xsection.GetValueFromSta(5, x, z, 0)));

        // Weights 4/2, 4/2 + 2/2, 2/2: (2 * 2 + 3 * 5 + 1 * 8) / 6 = 4.5.
        Assert.Equal(4.5f, HECRAS4p10_Xsection.WeightedAverage(new float[] { 0, 4, 6 }, new float[] { 2, 5, 8 }, 3));
        Assert.Equal(7f, HECRAS4p10_Xsection.WeightedAverage(new float[] { 3 }, new float[] { 7 }, 1));
    }

    [Fact]
    public void StationsAreAddedIntersectionsInsertedAndDuplicatesDropped()
    {
        float[] x = { 0, 10, 20 }, z = { 2, 4, 0 }, xa = { -5, 5, 5, 10, 25 };

        // 5 is interpolated to 3; -5 and 25 take the end levels only when extrapolating.
        HECRAS4p10_Xsection.GetNewProfileWithAddStations(x, z, 3, xa, 5, true, out var xn, out var zn, out int n);
        Assert.Equal(6, n);
        Assert.Equal(new float[] { -5, 0, 5, 10, 20, 25 }, xn);
        Assert.Equal(new float[] { 2, 2, 3, 4, 0, 0 }, zn);
        HECRAS4p10_Xsection.GetNewProfileWithAddStations(x, z, 3, xa, 5, false, out xn, out zn, out n);
        Assert.Equal(new float[] { 0, 5, 10, 20 }, xn);
        Assert.Equal(new float[] { 2, 3, 4, 0 }, zn);
        HECRAS4p10_Xsection.GetNewProfileWithAddStations(x, z, new float[] { 0, 10, 20 }, 3, xa, 5, true,
            out xn, out zn, out var z2n, out n);
        Assert.Equal(new float[] { -5, 0, 5, 10, 20, 25 }, xn);
        Assert.Equal(new float[] { 2, 2, 3, 4, 0, 0 }, zn);
        Assert.Equal(new float[] { 0, 0, 5, 10, 20, 20 }, z2n);

        // The rising line crosses the falling one at (5, 5).
        HECRAS4p10_Xsection.GetNewProfileWithIntersectionPoints(new float[] { 0, 10 }, new float[] { 0, 10 }, 2,
            new float[] { 0, 10 }, new float[] { 10, 0 }, 2, out xn, out zn, out n, 0.001f);
        Assert.Equal(new float[] { 0, 5, 10 }, xn);
        Assert.Equal(new float[] { 0, 5, 10 }, zn);

        // (4,1) repeats the next point; (6,3) has both neighbours at 6 (inside a vertical wall).
        float[] xd = { 0, 4, 4, 6, 6, 6, 10 }, zd = { 0, 1, 1, 2, 3, 4, 0 };
        int nd = 7;
        HECRAS4p10_Xsection.DeleteDuplicateProfilePoints(ref xd, ref zd, ref nd, 0.01f);
        Assert.Equal(5, nd);
        Assert.Equal(new float[] { 0, 4, 6, 6, 10 }, xd);
        Assert.Equal(new float[] { 0, 1, 2, 4, 0 }, zd);
    }

    [Fact]
    public void ProfilesCombineByEnvelopeOrMeanAndCompareWithinTolerance()
    {
        // With each other's stations, extrapolated flat: 1 gives 0,5,10,10 and 2 gives 10,10,5,0 at 0,5,10,15.
        float[] s1 = { 0, 10 }, e1 = { 0, 10 }, s2 = { 5, 15 }, e2 = { 10, 0 };
        float[][] expected = { new float[] { 10, 10, 10, 10 }, new float[] { 5, 7.5f, 7.5f, 5 }, new float[] { 0, 5, 5, 0 } };
        for (int op = 0; op < 3; op++)
        {
            int n = HECRAS4p10_Xsection.CombineProfiles(s1, e1, 2, s2, e2, 2, 0.01f, op, out var sta, out var elev);
            Assert.Equal(4, n);
            Assert.Equal(new float[] { 0, 5, 10, 15 }, sta);
            Assert.Equal(expected[op], elev);
        }

        // Only the first nStaElev2 stations count: a spare slot (station 0) beyond them adds none.
        Assert.Equal(3, HECRAS4p10_Xsection.CombineProfiles(new float[] { 10, 20 }, e1, 2, new float[] { 15, 0 }, e2, 1, 0.01f, 0, out var sta3, out _));
        Assert.Equal(new float[] { 10, 15, 20 }, sta3);

        Assert.True(HECRAS4p10_Xsection.CompareProfiles(s1, e1, 2, new[] { 0.005f, 10 }, new[] { 0, 9.995f }, 2, 0.01f));
        Assert.False(HECRAS4p10_Xsection.CompareProfiles(s1, e1, 2, new[] { 0, 10f }, new[] { 0, 9.9f }, 2, 0.01f));
        Assert.False(HECRAS4p10_Xsection.CompareProfiles(s1, e1, 2, s1, e1, 1, 0.01f));
    }

    [Fact]
    public void StationsAtALevelBottomAndBanksOfAReadSection()
    {
        var xs = ReadSection(Section); // 0:104 10:106 20:100 30:98 40:100 50:105 60:107, banks 15, 40

        // Exact hits at 100; crossings of 102 at 10 + 10 * 4/6 and 40 + 10 * 2/5.
        Assert.Equal(new float[] { 20, 40 }, xs.GetStationsForElevation(100, false));
        Assert.Equal(new[] { 16.667f, 44 }, xs.GetStationsForElevation(102, false).Select(v => MathF.Round(v, 3)));
        Assert.Equal(new[] { 16.667f }, xs.GetStationsForElevation(102, true).Select(v => MathF.Round(v, 3)));
        Assert.Empty(xs.GetStationsForElevation(110, false));

        Assert.Equal((3, 30f), (xs.EvaluateBottomStation(), xs.StaBottom));
        // Level 98 + 4 crosses once between the banks.
        xs.AdjustBottomStation(4, false);
        Assert.Equal(16.667f, xs.StaBottom, 0.001f);
        // Level 98 + 0.2 * (107 - 98) = 99.8 crosses at 21 and 39.
        xs.AdjustBottomStation(0.2f, true);
        Assert.Equal(30, xs.StaBottom, 0.001f);

        // 15 lies on the slope down from the crest at 10; 40 climbs to 60.
        xs.AdjustBankStations();
        Assert.Equal(new float[] { 10, 60 }, xs.StaBank);
    }

    static HECRAS4p10_Xsection At(string reach, string station, double chainage, int up, params float[] dn)
    {
        var xs = new HECRAS4p10_Xsection(new[] { "Creek", reach }, 0, up);
        (xs.sStation, xs.fStation, xs.Chainage) = (station, float.Parse(station, CultureInfo.InvariantCulture), chainage);
        xs.DnLengths = dn.Length > 0 ? dn : new float[] { 100, 20, 30 };
        return xs;
    }

    [Fact]
    public void LookUpsAndInsertingOrDeletingASection()
    {
        var xS = new[] { At("Upper", "100", 0, -1), At("Upper", "50.5", 49.5, 0), At("Lower", "20", 80, 1), null };
        int n = 3;

        Assert.Equal(1, HECRAS4p10_Xsection.GetKSA("creek", "UPPER", 60f, xS, n)); // |60 - 50.5| < |60 - 100|
        Assert.Equal(-1, HECRAS4p10_Xsection.GetKSA("Creek", "Middle", 60f, xS, n));
        Assert.Equal(1, HECRAS4p10_Xsection.GetKSA("Creek", "Upper", "50.5", xS, n));
        Assert.Equal(-1, HECRAS4p10_Xsection.GetKSA("Creek", "Upper", "50.50", xS, n));
        Assert.Equal(1, HECRAS4p10_Xsection.GetIndexUpM11chain("CREEK", 60, xS, n));
        Assert.Equal(2, HECRAS4p10_Xsection.GetIndexDnM11chain("Creek", 60, xS, n));
        Assert.Equal(-1, HECRAS4p10_Xsection.GetIndexDnM11chain("Creek", 80, xS, n));

        // Lengths 100, 20, 30 above a new one of 30: 100 - 30 = 70; 20 and 30 are split in half.
        HECRAS4p10_Xsection.InsertCrossSection(xS, ref n, At("Upper", "80", 20, 5, 30, 30, 30), 1);
        Assert.Equal((4, "80", 0, 2), (n, xS[1].sStation, xS[1].kXsectionUp, xS[3].kXsectionUp));
        Assert.Equal(new float[] { 70, 10, 15 }, xS[0].DnLengths);
        Assert.Equal(new float[] { 30, 10, 15 }, xS[1].DnLengths);

        HECRAS4p10_Xsection.DeleteCrossSection(xS, ref n, 1);
        Assert.Equal((3, "50.5", 1), (n, xS[1].sStation, xS[2].kXsectionUp));
        Assert.Equal(new float[] { 100, 20, 30 }, xS[0].DnLengths);
    }
}
