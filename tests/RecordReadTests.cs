/*
 * Sets up in-memory readers over test text, reads a cross-section record and a connection record,
 * and checks that a line whose label is missing ends the read with a message naming that label.
 * Reader wraps a string as UTF-8. Written runs a write callback against a memory stream and
 * returns the stream's bytes as text. ReadCrossSection hands the record body to the cross-section
 * reader.
 */
using System.Text;

namespace EvnoMex.Tests;

/// <summary>
/// Reads records as a geometry file holds them, through the record classes and the file helpers.
/// </summary>
public class RecordReadTests
{
    internal static StreamReader Reader(string text) =>
        new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));

    /// <summary>
    /// Asserts that the callback reports success before the written bytes are decoded.
    /// </summary>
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
        // Drops the type line, so Read starts at the description; that line's fields go in already
        // split as strings and as floats.
        reader.ReadLine();
        long bytes = 0;
        var xs = new HECRAS4p10_Xsection(new[] { "River", "Reach" }, 0, -1);
        msg = xs.Read(reader, new[] { "1", "5.5", "100", "110", "120" }, new[] { 1f, 5.5f, 100, 110, 120 },
            ref bytes, 410);
        return xs;
    }

    [Fact]
    public void MissingLabelEndsTheReadWithAMessage()
    {
        // With the label renamed, reading stops at the roughness block: all 6 station/elevation
        // pairs are kept, but no Manning entries are read.
        var xs = ReadCrossSection(CrossSection.Replace("#Mann= 3 , 0 , 0 ", "#Manning= 3 , 0 , 0 "), out string msg);

        Assert.Contains("#Mann=", msg);
        Assert.Equal(6, xs.nStaElev);
        Assert.Equal(0, xs.nStaMann);

        // A missing yes/no label gives the same message alone.
        using var reader = Reader(GeometryFileTests.Block("Connection=").Replace("Conn Use RC Family=True\n", ""));
        long bytes = 0;
        // The first line is read here and passed in, as the record's opening line.
        msg = new HECRAS4p10_Connection().Read(reader, reader.ReadLine(), ref bytes, 500);
        Assert.EndsWith("line starting with 'Conn Use RC Family=' not found, found 'Conn OverFlow Method 2D=True'.", msg);
    }
}
