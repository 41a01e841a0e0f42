/*
 * Reads three river reaches from geometry text and two junctions from their own texts, then links
 * them by name in both directions. Junctions look up reach indexes, and reaches look up the
 * junctions at their two ends. The tests then check lengths across a junction and chainages along
 * a reach's XY points. A second test merges two junctions built in code and checks which reaches
 * are added.
 */
namespace EvnoMex.Tests;

/// <summary>
/// Links river reaches and junctions read from geometry text into a network.
/// </summary>
public class NetworkTests
{
    /// <summary>
    /// Each message from the index lookups starts with a newline, so expected texts are built with
    /// it.
    /// </summary>
    static readonly string NL = Environment.NewLine;

    /// <summary>Creek,Upper: from (0,0) to (3,4), then north to (3,10).</summary>
    internal const string Upper = """
        River Reach=Creek           ,Upper           
        Reach XY= 3 
                       0               0               3               4
                       3              10
        Rch Text X Y=1,2
        Reverse River Text= 0 


        """;

    /// <summary>
    /// Creek,Lower starts at (30,40), where Trib,Side ends and where both junctions lie.
    /// </summary>
    const string Reaches = Upper + """
        River Reach=Creek           ,Lower
        Reach XY= 3
                      30              40              30             100
                      90             180
        Rch Text X Y=1,2
        Reverse River Text= 0

        River Reach=Trib            ,Side
        Reach XY= 2
                      60              40              30              40
        Rch Text X Y=1,2
        Reverse River Text= 0

        """;

    // Creek,Upper and Trib,Side flow into Creek,Lower; J2 claims the end of Creek,Upper again
    // and names a reach that does not exist.
    const string J1 = """
        Junct Desc=
        Junct X Y & Text X Y=30,40,30,40
        Up River,Reach=Creek           ,Upper
        Up River,Reach=Trib            ,Side
        Dn River,Reach=Creek           ,Lower
        Junc L&A=100,90
        Junc L&A=200,45

        """;

    const string J2 = """
        Junct Desc=
        Junct X Y & Text X Y=30,40,30,40
        Up River,Reach=Creek           ,Upper
        Dn River,Reach=Trib            ,Gone
        Junc L&A=50,0

        """;

    /// <summary>
    /// The junction name is passed apart from the text, which holds only the lines that follow it;
    /// an empty message means the read succeeded.
    /// </summary>
    static HECRAS4p10_Junction ReadJunction(string name, string text)
    {
        using var reader = RecordReadTests.Reader(text);
        long bytes = 0;
        var j = new HECRAS4p10_Junction();
        Assert.Equal("", j.Read(reader, name, ref bytes));
        return j;
    }

    [Fact]
    public void JunctionsAndReachesFindEachOther()
    {
        // One reader serves all three reaches: each pass reads the "River Reach=" line and hands
        // it to Read, which must stop where the next record's header can be read.
        using var reader = RecordReadTests.Reader(Reaches);
        long bytes = 0;
        var reaches = new HECRAS4p10_RiverReach[3];
        for (int i = 0; i < 3; i++)
        {
            reaches[i] = new HECRAS4p10_RiverReach();
            Assert.Equal("", reaches[i].Read(reader, reader.ReadLine(), ref bytes));
        }
        var junctions = new[] { ReadJunction("J1", J1), ReadJunction("J2", J2) };
        string up = "", dn = "";
        foreach (var j in junctions)
        {
            // Names in the text are padded with spaces yet match the reaches, and each name not
            // found gets -1 in the out array and one message.
            up += HECRAS4p10_Junction.FindRiversReachesIndexes(j.UpRiverReaches, j.nUpRiverReaches, reaches, out j.UpRiverReachesIndex);
            dn += HECRAS4p10_Junction.FindRiversReachesIndexes(j.DnRiverReaches, j.nDnRiverReaches, reaches, out j.DnRiverReachesIndex);
        }

        Assert.Equal("", up);
        Assert.Equal(NL + "River= Trib, Reach= Gone not found.", dn);
        Assert.Equal(new[] { 0, 2 }, junctions[0].UpRiverReachesIndex);
        Assert.Equal(new[] { 1 }, junctions[0].DnRiverReachesIndex);
        Assert.Equal(new[] { -1 }, junctions[1].DnRiverReachesIndex);

        // Creek,Upper keeps J1 at its downstream end; the reach not found links nothing.
        Assert.Equal(NL + "Downstream end of River= Creek, Reach= Upper has duplicated connection in Junctions J2 and J1.",
            HECRAS4p10_RiverReach.FindJunctionIndexes(reaches, junctions));
        // kJunctions holds the junction index at a reach's upstream end, then at its downstream
        // end, with -1 where there is none.
        Assert.Equal(new[] { -1, 0 }, reaches[0].kJunctions);
        Assert.Equal(new[] { 0, -1 }, reaches[1].kJunctions);
        Assert.Equal(new[] { -1, 0 }, reaches[2].kJunctions);

        // Each upstream reach has its length to the downstream one; two upstream reaches have none.
        Assert.Equal(100, junctions[0].GetLengthAcross(0, 1));
        // The arguments are indexes into reaches, in either order: 1 is Creek,Lower and 2 is
        // Trib,Side, whose length comes from the second Junc L&A line.
        Assert.Equal(200, junctions[0].GetLengthAcross(1, 2));
        Assert.Equal(float.NaN, junctions[0].GetLengthAcross(0, 2));

        // From 50: 50 + 60 + sqrt(60^2 + 80^2) = 210
        Assert.Equal(210, reaches[1].GetChainagesFromXY(50));
        // Each XY point gets the running chainage from the start value: 50, then 50 + 60, then 110
        // + 100.
        Assert.Equal(new[] { 50.0, 110, 210 }, reaches[1].ChainagesFromXY);
    }

    [Fact]
    public void MergingAJunctionAddsOnlyTheReachesItLacks()
    {
        var a = new HECRAS4p10_Junction();
        a.AddUpRiverReaches(new[] { "Creek", "Upper" }, 0);
        a.AddDnRiverReaches(new[] { "Creek", "Lower" }, 1);
        var b = new HECRAS4p10_Junction();
        b.AddUpRiverReaches(new[] { "Trib", "Side" }, 2);
        b.AddUpRiverReaches(new[] { "Creek", "Upper" }, 0);
        b.AddDnRiverReaches(new[] { "Creek", "Lower" }, 1);
        var ab = new[] { a, b };
        // The second argument limits the search to that many junctions from the start, and the
        // first match is returned. Searching one junction finds nothing, because only b lists
        // reach 2 upstream.
        Assert.Equal(1, HECRAS4p10_Junction.FindJunctionWithRiversReachesIndex(ab, 2, 2, true));
        Assert.Equal(-1, HECRAS4p10_Junction.FindJunctionWithRiversReachesIndex(ab, 1, 2, true));

        a.MergeRiverReaches(b);

        // Only Trib,Side is new to a; Creek,Upper and Creek,Lower are already there, so the counts
        // become 2 and 1.
        Assert.Equal((2, 1), (a.nUpRiverReaches, a.nDnRiverReaches));
        // The merged reach keeps its index 2 and sits at position 1 of a's upstream list.
        Assert.Equal(1, a.FindUpRiverReaches(2));
        Assert.Equal(new[] { "Trib", "Side" }, a.UpRiverReaches[1]);
        Assert.Equal(-1, a.FindDnRiverReaches(2));
        Assert.Equal(0, HECRAS4p10_Junction.FindJunctionWithRiversReachesIndex(ab, 2, 2, true));
        Assert.Equal(0, HECRAS4p10_Junction.FindJunctionWithRiversReachesIndex(ab, 2, 1, false));
    }
}
