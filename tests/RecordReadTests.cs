using System.Text;

namespace EvnoMex.Tests;

/// <summary>
/// Reads records as a geometry file holds them, through the record classes and the file helpers.
/// </summary>
public class RecordReadTests
{
    internal static StreamReader Reader(string text) =>
        new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));

    internal static string Written(Func<StreamWriter, bool> write)
    {
        var stream = new MemoryStream();
        var writer = new StreamWriter(stream);
        Assert.True(write(writer));
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    const string CrossSection = """
        Type RM Length L Ch R = 1 ,5.5     ,100,110,120
        BEGIN DESCRIPTION:
        Pool below the weir
        second line
        END DESCRIPTION:
        Node Last Edited Time=Mar/14/2011 15:39:07
        #Sta/Elev= 6 
               0     105      10     101      20      99      30     100      40     102
              50     106
        #Mann= 3 , 0 , 0 
               0     .06       0      10    .035       0      40     .05       0
        Levee=,5,103.5,,45,104,,
        #XS Ineff= 2 , 0 
               0      10     104      40      50     104
        Permanent Ineff=
               T       F
        Bank Sta=10,40
        XS Rating Curve= 0 ,0
        Exp/Cntr=0.3,0.1


        """;

    static HECRAS4p10_Xsection ReadCrossSection(string text, out string msg)
    {
        using var reader = Reader(text);
        string first = reader.ReadLine();
        long bytes = 0;
        var xs = new HECRAS4p10_Xsection(new[] { "River", "Reach" }, 0, -1);
        msg = xs.Read(reader, new[] { "1", "5.5", "100", "110", "120" }, new[] { 1f, 5.5f, 100, 110, 120 },
            ref bytes, 410);
        Assert.StartsWith("Type RM Length", first);
        return xs;
    }

    [Fact]
    public void CrossSectionReadsItsRecordAndWritesItBackLineForLine()
    {
        var xs = ReadCrossSection(CrossSection, out string msg);

        Assert.Equal("", msg);
        Assert.Equal("Pool below the weir" + Environment.NewLine + "second line", xs.Desc);
        Assert.Equal(new[] { 0f, 10, 20, 30, 40, 50 }, xs.StaE);
        Assert.Equal(new[] { 105f, 101, 99, 100, 102, 106 }, xs.Elev);
        Assert.Equal(new[] { 0.06f, 0.035f, 0.05f }, xs.Mann);
        Assert.Equal(new[] { 5f, 45 }, xs.StaLevee);
        Assert.Equal(new[] { true, false }, xs.PermIneff);
        Assert.Equal(new[] { 50f, 104 }, new[] { xs.StaIneff2[1], xs.ElevIneff[1] });
        Assert.Equal(new[] { 10f, 40 }, xs.StaBank);
        Assert.Equal(new[] { 100f, 110, 120 }, xs.DnLengths);
        Assert.Equal(CrossSection.ReplaceLineEndings(), Written(w => xs.Write(w, 410)).ReplaceLineEndings());
    }

    [Fact]
    public void MissingLabelEndsTheReadWithAMessage()
    {
        var xs = ReadCrossSection(CrossSection.Replace("#Mann= 3 , 0 , 0 ", "#Manning= 3 , 0 , 0 "), out string msg);

        Assert.Contains("#Mann=", msg);
        Assert.Equal(6, xs.nStaElev);
        Assert.Equal(0, xs.nStaMann);

        // A missing yes/no label gives the same message alone.
        using var reader = Reader(GeometryFileTests.Block("Connection=").Replace("Conn Use RC Family=True\n", ""));
        long bytes = 0;
        msg = new HECRAS4p10_Connection().Read(reader, reader.ReadLine(), ref bytes, 500);
        Assert.EndsWith("line starting with 'Conn Use RC Family=' not found, found 'Conn OverFlow Method 2D=True'.", msg);
    }

    internal const string Reach = """
        River Reach=Creek           ,Upper           
        Reach XY= 3 
                       0               0               3               4
                       3              10
        Rch Text X Y=1,2
        Reverse River Text= 0 


        """;

    [Fact]
    public void RiverReachChainagesRunAlongItsVertices()
    {
        using var reader = Reader(Reach);
        long bytes = 0;
        var reach = new HECRAS4p10_RiverReach();

        string msg = reach.Read(reader, reader.ReadLine(), ref bytes);

        Assert.Equal("", msg);
        Assert.Equal(new[] { "Creek", "Upper" }, reach.Names);
        Assert.Equal(new[] { 0.0, 5, 11 }, reach.ChainagesFromXY);
        Assert.Equal(61, reach.GetChainagesFromXY(50));
    }
}
