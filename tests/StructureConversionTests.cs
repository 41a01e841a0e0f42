namespace EvnoMex.Tests;

/// <summary>
/// Bridges, culverts and inline structures read from their records: deck chords and levels, the
/// MIKE 11 bridge profile, and the culvert and gate parameter parsers.
/// </summary>
public class StructureConversionTests
{
    // Up chords: low 104 flat, high 106 to 110; down: low 104, high 109. A pier at 30 (up widths 1 and 2
    // at 97 and 107, down width 2) and an abutment at 0 to 8, level 106.
    const string Bridge = """
        Bridge Culvert-0,0,-1,-1, 0 
        Deck Dist Width WeirC Skew NumUp NumDn MinLoCord MaxHiCord MaxSubmerge Is_Ogee
         5,10,2.6,0,2,2,,,.95,0,0,0,0,0
               0      60
             106     110
             104     104
               0      60
             109     109
             104     104
        Pier Skew, UpSta & Num, DnSta & Num=0,30,2,30,1
               1       2
              97     107
               2
              97
        Abutment Skew #Up #Dn=0,2,2
               0       8
             106     106
               0       8
             106     106
        BC Design=

        """;

    /// <summary>The bridge record text between the section of the test class and one 1 lower.</summary>
    static HECRAS4p10_Bridge ReadBridge(string text, out HECRAS4p10_Xsection[] xs)
    {
        var up = XsectionConversionTests.ReadSection(XsectionConversionTests.Section);
        // The downstream section lies 1 lower: 103 105 99 97 99 104 106.
        var dn = XsectionConversionTests.ReadSection(XsectionConversionTests.Section
            .Replace("0     104      10     106      20     100      30      98      40     100",
                     "0     103      10     105      20      99      30      97      40      99")
            .Replace("50     105      60     107", "50     104      60     106"));
        xs = new[] { up, dn };
        using var reader = RecordReadTests.Reader(text);
        long bytes = 0;
        var br = new HECRAS4p10_Bridge(new[] { "Creek", "Upper" }, 0, 0) { kXsectionDn = 1 };
        Assert.Equal("", br.Read(reader, new[] { "3", "20" }, new[] { 3f, 20 }, ref bytes, 410));
        return br;
    }

    [Fact]
    public void BridgeDeckChordsAndMike11ProfileFromTheSectionsBesideIt()
    {
        var br = ReadBridge(Bridge, out var xs);
        var up = xs[0];

        // Up: the high chord varies, so it is averaged over the section's stations 0..60 (linear: 108);
        // the low chord 104 lies above the ground only at 20, 30 and 40. Down is flat. The faces give the
        // lower low chord and the higher high chord.
        Assert.Equal("High Chord is assumed flat. ", br.GetDeckLowHighChord(xs, 0.01f));
        Assert.Equal(104, br.LowChord, 0.001f);
        Assert.Equal(109, br.HighChord, 0.001f);

        // The mean of both sections (103.5 105.5 99.5 97.5 99.5 104.5 106.5); the abutment lies left of
        // the lowest point (30 > 4 on both faces), so it raises 0..8 to 106 and ends in a wall down to the
        // ground at 8 (103.5 + 0.8 * 2 = 105.1).
        Assert.Equal("", br.GetM11Profile(xs, false, 0.01f));
        Assert.Equal((9, 0), (br.nStaElevUp, br.nStaElevDn));
        Assert.Equal(new float[] { 0, 8, 8, 10, 20, 30, 40, 50, 60 }, br.StaUp);
        Assert.Equal(new[] { 106, 106, 105.1f, 105.5f, 99.5f, 97.5f, 99.5f, 104.5f, 106.5f },
            br.ElevUp.Select(v => MathF.Round(v, 3)));
        // Ends 1 and 3, lowest 2, abutment end 4.
        Assert.Equal(new[] { 1, 0, 4, 0, 0, 2, 0, 0, 3 }, br.MarkUp);
        Assert.Empty(br.MarkDn);

        // Below 104: area 7.5 * 2.25 + 10 * 5.5 + 10 * 5.5 + 9 * 2.25 = 147.125. The pier stands on 97.5:
        // up (1 + 2) * (104 - 97.5) / 2 = 9.75, down 2 * 6.5 = 13, mean 11.375.
        Assert.Equal("", br.GetM11PierBp());
        Assert.Equal(11.375f / 147.125f, br.PierBp, 1e-6f);
        // On the upstream section alone: area 13.333 + 50 + 50 + 16, pier on 98: (9 + 12) / 2.
        Assert.Equal("", br.GetM11PierBp(up.StaE, up.Elev, 7));
        Assert.Equal(10.5f / (388f / 3), br.PierBp, 1e-6f);

        Assert.Equal(3, br.GetM11BridgeMarkers(new float[] { 0, 5, 10 }, new float[] { 2, 1, 2 }, 3, out int[] marks));
        Assert.Equal(new[] { 1, 2, 3 }, marks);
        Assert.Equal(2, br.GetM11BridgeMarkers(new float[] { 0, 5 }, new float[] { 1, 1 }, 2, out marks));
        Assert.Equal(new[] { 1, 3 }, marks);
    }

    [Fact]
    public void AbutmentRightOfTheLowestPointHoldsItsLastLevelToTheProfileEnd()
    {
        // The abutment falls from 109 at 50 to 108 at 55, right of the lowest point (30 < 52.5).
        var br = ReadBridge(Bridge.Replace("""
                   0       8
                 106     106
            """, """
                  50      55
                 109     108
            """), out var xs);

        // Left of it the mean ground stays, up to a wall at 50; from 55 to the end (60) its last
        // level, 108, stands.
        Assert.Equal("", br.GetM11Profile(xs, false, 0.01f));
        Assert.Equal(new float[] { 0, 10, 20, 30, 40, 50, 50, 55, 60 }, br.StaUp);
        Assert.Equal(new[] { 103.5f, 105.5f, 99.5f, 97.5f, 99.5f, 104.5f, 109, 108, 108 }, br.ElevUp.Select(v => MathF.Round(v, 3)));
    }

    const string Culvert = """
        Bridge Culvert-0,0,-1,-1, 0 
        Deck Dist Width WeirC Skew NumUp NumDn MinLoCord MaxHiCord MaxSubmerge Is_Ogee
         5,10,2.6,0,3,3,,,.95,0,0,0,0,0
               0      10      20
             104     101     104
             100     100     100
               0      10      20
             105     102     105
             100     100     100
        Culvert=1,1.5,,12,.013,.5,1,a,1,100.2,10,100,10,Culvert #1,,2.5
        Culvert Bottom n=.013
        Multiple Barrel Culv=2,1.2,,14,.02,.4,1,3,1,99.5,99.4,2,Pipes,,3.5
               4       5       8       9
        Culvert Bottom n=.02
        BC Design=

        """;

    const string InlineWeir = """
        IW Pilot Flow=0
        #Inline Weir SE= 4 
               0     103      10     101      30     101      40     103
        IW Dist,WD,Coef,Skew,MaxSub,Min_El,Is_Ogee,SpillHt,DesHd
        5,10,2.6,0,.95,,0,0,0,,,
        IW Gate Name Wd,H,Inv,GCoef,Exp_T,Exp_O,Exp_H,Type,WCoef,Is_Ogee,SpillHt,DesHd,#Openings
        Gate #1         ,4,,99,a,.2,.7,.7,1,3,-1,0,0,2,.5,.9
              15      25
        Inline Weir Flap Gates= 0 

        """;

    static HECRAS4p10_Culvert ReadCulvert()
    {
        using var reader = RecordReadTests.Reader(Culvert);
        long bytes = 0;
        var c = new HECRAS4p10_Culvert(new[] { "Creek", "Upper" }, 0, 0);
        Assert.Equal("", c.Read(reader, new[] { "2", "20" }, new[] { 2f, 20 }, ref bytes));
        return c;
    }

    static HECRAS4p10_InStruct ReadInlineWeir()
    {
        using var reader = RecordReadTests.Reader(InlineWeir);
        long bytes = 0;
        var iw = new HECRAS4p10_InStruct(new[] { "Creek", "Upper" }, 0, 0);
        Assert.Equal("", iw.Read(reader, new[] { "5", "20" }, new[] { 5f, 20 }, ref bytes, 410));
        return iw;
    }

    [Fact]
    public void CulvertAndInlineWeirDeckLevelsAndWidths()
    {
        var c = ReadCulvert();
        c.GetDeckLevelWidth(0.01f);
        // Up V 104/101/104 and down V 105/102/105, 20 wide at the top: levels from the higher lowest
        // level, 102; the narrower face at each: up 20 * 1/3 and down 0 at 102, down 20 * 2/3 at 104.
        Assert.Equal(new float[] { 102, 104, 105 }, c.DeckLevel);
        Assert.Equal(new[] { 0, 13.333f, 20 }, c.DeckWidth.Select(v => MathF.Round(v, 3)));

        var iw = ReadInlineWeir();
        iw.GetDeckLevelWidth(0.01f);
        // Crest 101 from 10 to 30: width 0 at the crest, 10 + 20 + 10 at 103.
        Assert.Equal(new float[] { 101, 103 }, iw.DeckLevel);
        Assert.Equal(new float[] { 0, 40 }, iw.DeckWidth);
    }

    [Fact]
    public void ParsersTakeDefaultsForFieldsThatDoNotParse()
    {
        string nl = Environment.NewLine;
        var c = ReadCulvert();

        // Circular: a blank span is the rise, without a message; chart 'a' becomes 8.
        Assert.Equal(nl + "  Chart #= 'a' not parsed.", HECRAS4p10_Culvert.ParseCulvertParam(c.CulvertParam[0],
            out int shape, out float rise, out float span, out float len, out float n, out float inLoss, out float outLoss,
            out int chart, out int scale, out float elevUp, out float clUp, out float elevDn, out float clDn,
            out string name, out float dUp));
        Assert.Equal((1, 1.5f, 1.5f, 12f, .013f, .5f, 1f), (shape, rise, span, len, n, inLoss, outLoss));
        Assert.Equal((8, 1, 100.2f, 10f, 100f, 10f, "Culvert #1", 2.5f), (chart, scale, elevUp, clUp, elevDn, clDn, name, dUp));

        // Box: a blank span is the rise, with a message.
        Assert.Equal(nl + "  Span= '' not parsed.", HECRAS4p10_Culvert.ParseMultBaCulvertParam(c.MultBaCulvParam[0],
            out shape, out rise, out span, out len, out n, out inLoss, out outLoss, out chart, out scale,
            out elevUp, out elevDn, out int barrels, out name, out dUp));
        Assert.Equal((2, 1.2f, 1.2f, 14f, .02f, .4f, 1f), (shape, rise, span, len, n, inLoss, outLoss));
        Assert.Equal((3, 1, 99.5f, 99.4f, 2, "Pipes", 3.5f), (chart, scale, elevUp, elevDn, barrels, name, dUp));

        // Height blank and GCoef 'a' take each parser's own defaults.
        string[] gate = ReadInlineWeir().GateParam[0];
        string expected = nl + "  Height= '' not parsed." + nl + "  GCoef= 'a' not parsed.";
        var parsers = new (Func<string[], (string, float[], int[], string)> parse, float h, float g)[]
        {
            (p => (HECRAS4p10_InStruct.ParseGateParam(p, out var nm, out var w, out var h, out var inv, out var gc, out var et,
                out var eo, out var eh, out var t, out var wc, out var og, out var sh, out var dh, out var no, out var th, out var so),
                new[] { w, h, inv, gc, et, eo, eh, wc, sh, dh, th, so }, new[] { t, og, no }, nm), 1, .6f),
            (p => (HECRAS4p10_Connection.ParseGateParam(p, out var nm, out var w, out var h, out var inv, out var gc, out var et,
                out var eo, out var eh, out var t, out var wc, out var og, out var sh, out var dh, out var no, out var th, out var so),
                new[] { w, h, inv, gc, et, eo, eh, wc, sh, dh, th, so }, new[] { t, og, no }, nm), 2, .8f),
            (p => (HECRAS4p10_LatStruct.ParseGateParam(p, out var nm, out var w, out var h, out var inv, out var gc, out var et,
                out var eo, out var eh, out var t, out var wc, out var og, out var sh, out var dh, out var no, out var th, out var so),
                new[] { w, h, inv, gc, et, eo, eh, wc, sh, dh, th, so }, new[] { t, og, no }, nm), 1, .8f),
        };
        foreach (var (parse, h, g) in parsers)
        {
            var (msg, f, i, gateName) = parse(gate);
            Assert.Equal(expected, msg);
            Assert.Equal("Gate #1", gateName);
            Assert.Equal(new[] { 4, h, 99, g, .2f, .7f, .7f, 3, 0, 0, .5f, .9f }, f);
            Assert.Equal(new[] { 1, -1, 2 }, i);
        }
    }
}
