/*
 * Reads and writes one storage-area block of a labelled text geometry file, then derives from it a
 * stepped cross section and a two-point branch as MIKE11_Xsection and MIKE11_Branch objects. Read
 * fills the fields in a fixed label order. It adds 2D lines only for program versions 500 and up,
 * and two more only from 505. Write emits the same order, so a block that was read can be written
 * back. GetCrossSection must run before GetM11XS and GetM11Branch, because it sets BranchLength,
 * nXZ, X and Z, which both of them use. GetKSA finds an area by name in an array of these records.
 */
using System;
using System.IO;
using System.Linq;
using System.Globalization;

namespace EvnoMex
{
    /// <summary>2D storage area (M11 XS: @surface volume, @yzmu and @T1boundary).</summary>
    public class HECRAS4p10_StorArea
    {
        public string Name;                 // Name
        /// <summary>
        /// Pair parsed from the second and third values of the Storage Area= line; GetM11Branch
        /// uses it as the branch centre only when there is no surface line and both values are
        /// positive.
        /// </summary>
        public double[] XY;                 // XCoords YCoords
        /// <summary>
        /// Read sizes XLine and YLine from this count and Write loops over it, so it must match
        /// their length.
        /// </summary>
        public int nLine;                   // Surface Line
        public double[] XLine;              // X, Y, Z, X, Y, Z,...
        public double[] YLine;              // Z ignored
        /// <summary>
        /// GetCrossSection uses Area when this is 0 and the Elev/Vol curve for any other value;
        /// Write also emits the Vol Elev block whenever this is 1.
        /// </summary>
        public int Type;                    // 0=Elev-Area, 1=Elev-Vol Curve
        public float Area;                  // Area (for type=0)
        public float MinElev;               // Min Elev
        public int nElevVol;                // Vol Elev
        /// <summary>
        /// Elev[i] and Vol[i] form one pair of the curve; both arrays are sized by nElevVol, and
        /// GetCrossSection reads their first and last entries as the curve ends.
        /// </summary>
        public float[] Elev;                // (E, V)
        public float[] Vol;
        public int Is2D;                    // flag
        /// <summary>
        /// Its default length of four sets how many values Read requests from the Point Generation
        /// Data line.
        /// </summary>
        public float[] PointGenData;        // cellSize, PerimeterCentred, RemovedLines, InterpolationPt (1: CellCenter, 0: CV)
        public int n2DPoints;               // n
        /// <summary>
        /// Read fills these two per text line and Write emits them the same way.
        /// </summary>
        public PointL[] n2DPoints_XY;
        public string s2DPointsLastEdited;  // s2DPointsLastEdited=/s2DPoints=
        public float Mann;                  // 2D Manning.s=
        public float CellVolumeFilterTol;
        public float CellMinAreaFraction;
        public float FaceProfileFilterTol;
        public float FaceAreaElevationProfileFilterTol;
        public float FaceAreaElevationConveyanceRatio;
        public float FaceAreaLaminarDepth;

        // for conversion to M11XS
        public float BranchLength;
        /// <summary>
        /// Set by GetCrossSection: 4 for the area method and four per layer for the curve method; X
        /// and Z have this length, and GetM11XS copies them.
        /// </summary>
        public int nXZ;
        public float[] X;
        public float[] Z;
        public string BranchName;

        // m11
        public MIKE11_Xsection Xs;
        public MIKE11_Branch Br;

        /// <summary>Constructor</summary>
        public HECRAS4p10_StorArea()
        {
            // Default values
            Name = "";
            // Empty arrays rather than null let Write and the loops in this class run on a fresh
            // object whose counts are zero.
            XY = new double[2];
            nLine = 0;
            XLine = new double[nLine];
            YLine = new double[nLine];
            Type = 1;          // (default) Elev-Vol Curve
            Area = 0;          // (for type=0)
            MinElev = 0;
            nElevVol = 0;
            Elev = new float[nElevVol];
            Vol = new float[nElevVol];
            Is2D = 0;          // flag
            PointGenData = new float[4];
            n2DPoints = 0;
            n2DPoints_XY = new PointL[n2DPoints];
            s2DPointsLastEdited = "";
            Mann = 0;
            // These tolerances keep their defaults when the file version is too old to carry their
            // lines; for example, CellMinAreaFraction and FaceAreaLaminarDepth stay as set here
            // below version 505.
            CellVolumeFilterTol = 0.003f;
            CellMinAreaFraction = 0.01f;
            FaceProfileFilterTol = 0.003f;
            FaceAreaElevationProfileFilterTol = 0.003f;
            FaceAreaElevationConveyanceRatio = 0.02f;
            FaceAreaLaminarDepth = 0.06f;

            BranchLength = 0;
            nXZ = 0;
            // X and Z stay null until GetCrossSection builds a profile, so GetM11XS cannot run
            // before it.
            X = null;
            Z = null;
            BranchName = "";
            // Xs and Br stay null until GetM11XS and GetM11Branch build them.
            Xs = null;
            Br = null;
        }

        /// <summary>Read from reader</summary>
        public string Read(StreamReader reader, string s1, ref long bytesCount, int iProgramVersion)
        {
            // Returns the message text the helpers accumulate in s, plus an error note if an
            // exception is thrown; on an early return the fields read so far keep their new values
            // and the rest keep their defaults.
            string s = ""; string[] S;
            // s00 and s00Empty are passed by reference to every helper call, so whatever one call
            // leaves in them is seen by the next; the calls must stay in this order.
            string s00 = ""; bool s00Empty = false;
            bool r;
            int i, k;
            // This local Z shadows the field Z, so reading never touches the cross-section
            // profile.
            float[] Z;
            double[] W;
            int[] I;
            // Expects three values on the label line: the name, then the two coordinates parsed
            // below with the invariant culture.
            r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, "Storage Area=", ref s1, true, ref s00, ref s00Empty, 3, out S, ref s, ref bytesCount);
            if (!r) return s;
            Name = S[0];
            string s0 = "Storage " + Name;
            try
            {
                XY[0] = double.Parse(S[1], CultureInfo.InvariantCulture);
                XY[1] = double.Parse(S[2], CultureInfo.InvariantCulture);
                // Surface Line
                r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "Storage Area Surface Line=", ref s1, false, ref s00, ref s00Empty, 1, out S, out I, ref s, ref bytesCount);
                if (!r) return s;
                nLine = I[0];
                XLine = new double[nLine];
                YLine = new double[nLine];
                for (i = 0; i < nLine; i++)
                {
                    // Each surface line row is read as two fixed-width 16-character fields; any
                    // further column on the row is not kept.
                    r = HECRAS4p10_File.ReadValuesFx(reader, s0, 16, 2, ref s00Empty, out S, out W, ref s, ref bytesCount);
                    if (!r) return s;
                    XLine[i] = W[0];
                    YLine[i] = W[1];
                }
                r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "Storage Area Type=", ref s1, false, ref s00, ref s00Empty, 1, out S, out I, ref s, ref bytesCount);
                if (!r) return s;
                Type = I[0];
                r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "Storage Area Area=", ref s1, false, ref s00, ref s00Empty, 1, out S, out Z, ref s, ref bytesCount);
                if (!r) return s;
                Area = Z[0];
                r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "Storage Area Min Elev=", ref s1, false, ref s00, ref s00Empty, 1, out S, out Z, ref s, ref bytesCount);
                if (!r) return s;
                MinElev = Z[0];
                // The Vol Elev block is optional: b1[0] reports whether its label was found, and
                // if not, nElevVol, Elev and Vol keep their empty defaults.
                string[] s2 = { "Storage Area Vol Elev" };
                bool[] b1 = HECRAS4p10_File.ReadStringAfterEq(reader, s2, out s1, ref s00, ref s00Empty, ref bytesCount);
                if (b1[0])
                {
                    r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, s2[0] + "=", ref s1, b1[0], ref s00, ref s00Empty, 1, out S, out I, ref s, ref bytesCount);
                    if (!r) return s;
                    nElevVol = I[0];
                    Elev = new float[nElevVol];
                    Vol = new float[nElevVol];
                    int j, p, q;
                    int p0 = 10;      // Number of H values per line 
                    // Pairs come five to a line in 8-character fields, and the last line holds the
                    // rest: with nElevVol = 7, i = 0 reads p = 10 values (pairs 0 to 4), then at i
                    // = 5 the test 5 + 4 >= 7 sets p = (7 - 5) * 2 = 4 values (pairs 5 and 6).
                    for (i = 0; i < nElevVol; i += 5)
                    {
                        p = p0;
                        if (i + 4 >= nElevVol) p = (nElevVol - i) * 2;
                        HECRAS4p10_File.ReadValuesFx(reader, s0, 8, p, ref s00Empty, out S, out Z, ref s, ref bytesCount);
                        j = i;
                        // Values alternate elevation then volume, so q steps by two while j counts
                        // pairs on from i.
                        for (q = 0; q < p; q += 2)
                        {
                            Elev[j] = Z[q];
                            Vol[j] = Z[q + 1];
                            j++;
                        }
                    }
                }
                // The 2D block exists only for program versions 500 and above; older versions
                // leave Is2D and the 2D fields at their defaults.
                r = iProgramVersion >= 500;
                if (r)
                {
                    // Is2D flag
                    r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "Storage Area Is2D=", ref s1, false, ref s00, ref s00Empty, 1, out S, out I, ref s, ref bytesCount);
                    if (!r) return s;
                    Is2D = I[0];
                    // PointGenData is replaced by the helper's output array.
                    r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "Storage Area Point Generation Data=", ref s1, false, ref s00, ref s00Empty, PointGenData.Length, out S, out PointGenData, ref s, ref bytesCount);
                    if (!r) return s;
                    r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "Storage Area 2D Points=", ref s1, false, ref s00, ref s00Empty, 1, out S, out I, ref s, ref bytesCount);
                    if (!r) return s;
                    n2DPoints = I[0];
                    n2DPoints_XY = new PointL[n2DPoints];
                    int j, p, q;
                    int p0 = 4; // Number of W values per line 
                    // Points come two per line in 16-character fields; an odd count leaves one
                    // point on the last line, so p drops from 4 to 2, e.g. 5 points give lines at
                    // i = 0, 2, 4 with 4, 4 and 2 values.
                    for (i = 0; i < n2DPoints; i += 2)
                    {
                        p = p0;
                        if (i + 1 == n2DPoints) p = 2;
                        HECRAS4p10_File.ReadValuesFx(reader, s0, 16, p, ref s00Empty, out S, out W, ref s, ref bytesCount);
                        j = i;
                        for (q = 0; q < p; q += 2)
                        {
                            n2DPoints_XY[j] = new PointL(W[q], W[q + 1]);
                            j++;
                        }
                    }
                    r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "Storage Area 2D PointsPerimeterTime=", ref s1, false, ref s00, ref s00Empty, 1, out S, ref s, ref bytesCount);
                    if (!r) return s;
                    s2DPointsLastEdited = S[0];
                    r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "Storage Area Mannings=", ref s1, false, ref s00, ref s00Empty, 1, out S, out Z, ref s, ref bytesCount);
                    if (!r) return s;
                    Mann = Z[0];
                    r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "2D Cell Volume Filter Tolerance=", ref s1, false, ref s00, ref s00Empty, 1, out S, out Z, ref s, ref bytesCount);
                    if (!r) return s;
                    CellVolumeFilterTol = Z[0];
                    // This line and Laminar Depth below appear only from version 505; the labels
                    // are read in file order, so this order must not change.
                    r = iProgramVersion >= 505;
                    if (r)
                    {
                        r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "2D Cell Minimum Area Fraction=", ref s1, false, ref s00, ref s00Empty, 1, out S, out Z, ref s, ref bytesCount);
                        if (!r) return s;
                        CellMinAreaFraction = Z[0];
                    }
                    r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "2D Face Profile Filter Tolerance=", ref s1, false, ref s00, ref s00Empty, 1, out S, out Z, ref s, ref bytesCount);
                    if (!r) return s;
                    FaceProfileFilterTol = Z[0];
                    r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "2D Face Area Elevation Profile Filter Tolerance=", ref s1, false, ref s00, ref s00Empty, 1, out S, out Z, ref s, ref bytesCount);
                    if (!r) return s;
                    FaceAreaElevationProfileFilterTol = Z[0];
                    r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "2D Face Area Elevation Conveyance Ratio=", ref s1, false, ref s00, ref s00Empty, 1, out S, out Z, ref s, ref bytesCount);
                    if (!r) return s;
                    FaceAreaElevationConveyanceRatio = Z[0];
                    r = iProgramVersion >= 505;
                    if (r)
                    {
                        r = HECRAS4p10_File.ReadValuesAfterLabel(reader, s0, "2D Face Area Laminar Depth=", ref s1, false, ref s00, ref s00Empty, 1, out S, out Z, ref s, ref bytesCount);
                        if (!r) return s;
                        FaceAreaLaminarDepth = Z[0];
                    }
                }
            }
            catch (Exception e)
            {
                // Parse failures and index errors on short helper arrays land here; the note is
                // appended and fields read so far are kept.
                s = s + Environment.NewLine
                    + "  Error while reading the file. " + e.Message
                    + " => Storage Area parameters not read completely.";
            }
            return s;
        }

        /// <summary>Write to writer</summary>
        public bool Write(StreamWriter writer, int iProgramVersion)
        { 
            // Uses the same labels, widths and version gates that Read expects, so a record keeps
            // its layout through a read and write. Returns false if any write throws, and lines
            // already written stay in the stream.
            bool r0 = true; string s = "";
            try
            {
                // Name padded to 16 characters; coordinates keep at least one decimal and up to
                // ten.
                writer.WriteLine("Storage Area=" + Name.PadRight(16) + "," + XY[0].ToString("0.0#########", CultureInfo.InvariantCulture) + "," + XY[1].ToString("0.0#########", CultureInfo.InvariantCulture));
                writer.WriteLine("Storage Area Surface Line= " + nLine.ToString("0", CultureInfo.InvariantCulture) + " ");
                for (int i = 0; i < nLine; i++)
                {
                    // s is still empty here, so the trailing PadRight(16) writes a blank
                    // 16-character third column after X and Y.
                    writer.WriteLine(XLine[i].ToString("0.0#############", CultureInfo.InvariantCulture).PadLeft(16) + YLine[i].ToString("0.0#############", CultureInfo.InvariantCulture).PadLeft(16)
                        + s.PadRight(16));
                }
                writer.WriteLine("Storage Area Type= " + Type.ToString("0", CultureInfo.InvariantCulture) + " ");
                writer.WriteLine("Storage Area Area=" + HECRAS4p10_File.ValueToString(Area));
                writer.WriteLine("Storage Area Min Elev=" + HECRAS4p10_File.ValueToString(MinElev));
                // The curve block is written for Type 1 or whenever pairs exist, which Read
                // accepts since it treats the block as optional.
                if (Type == 1 || nElevVol > 0)
                {
                    writer.WriteLine("Storage Area Vol Elev= " + nElevVol.ToString("0", CultureInfo.InvariantCulture) + " ");
                    int j;
                    for (int i = 0; i < nElevVol; i += 5)
                    {
                        s = "";
                        // Up to five Elev/Vol pairs per line, 8 characters each, matching Read's
                        // ten values per line.
                        for (j = i; (j - i <= 4) & (j < nElevVol); j++) s = s + HECRAS4p10_File.ValueToString(Elev[j]).PadLeft(8) + HECRAS4p10_File.ValueToString(Vol[j]).PadLeft(8);
                        writer.WriteLine(s);
                    }
                }
                if (iProgramVersion >= 500)
                {
                    writer.WriteLine("Storage Area Is2D=" + Is2D.ToString("0", CultureInfo.InvariantCulture));
                    writer.WriteLine("Storage Area Point Generation Data=" + HECRAS4p10_File.ToStringCom(PointGenData));
                    writer.WriteLine("Storage Area 2D Points= " + n2DPoints.ToString("0", CultureInfo.InvariantCulture) + " ");
                    for (int i = 0; i < n2DPoints; i += 2)
                    {
                        s = "";
                        // Two points per line with 16 characters per coordinate, as Read expects.
                        for (int j = i; (j - i <= 1) & (j < n2DPoints); j++) s = s + HECRAS4p10_File.ValueToString(n2DPoints_XY[j].X).PadLeft(16) + HECRAS4p10_File.ValueToString(n2DPoints_XY[j].Y).PadLeft(16);
                        writer.WriteLine(s);
                    }
                    writer.WriteLine("Storage Area 2D PointsPerimeterTime=" + s2DPointsLastEdited);
                    writer.WriteLine("Storage Area Mannings=" + Mann.ToString("0.####", CultureInfo.InvariantCulture));
                    writer.WriteLine("2D Cell Volume Filter Tolerance=" + CellVolumeFilterTol.ToString("0.####", CultureInfo.InvariantCulture));
                    // Kept behind the same 505 gate as in Read, so older versions get no line they
                    // lack.
                    if (iProgramVersion >= 505) writer.WriteLine("2D Cell Minimum Area Fraction=" + CellMinAreaFraction.ToString("0.####", CultureInfo.InvariantCulture));
                    writer.WriteLine("2D Face Profile Filter Tolerance=" + FaceProfileFilterTol.ToString("0.####", CultureInfo.InvariantCulture));
                    writer.WriteLine("2D Face Area Elevation Profile Filter Tolerance=" + FaceAreaElevationProfileFilterTol.ToString("0.####", CultureInfo.InvariantCulture));
                    writer.WriteLine("2D Face Area Elevation Conveyance Ratio=" + FaceAreaElevationConveyanceRatio.ToString("0.####", CultureInfo.InvariantCulture));
                    if (iProgramVersion >= 505) writer.WriteLine("2D Face Area Laminar Depth=" + FaceAreaLaminarDepth.ToString("0.####", CultureInfo.InvariantCulture));
                }
                // A blank line closes the block.
                writer.WriteLine();
                writer.Flush();
            }
            catch
            {
                r0 = false;
            }
            return r0;
        }

        /// <summary>Convert to elevational conveyance</summary>
        public string GetCrossSection()
        {
            // Returns empty text when no problem was found. A non-positive Area, or a curve with
            // fewer than two pairs, leaves BranchLength, nXZ, X and Z as they were, while a
            // non-monotonic curve still builds the profile and only adds a message.
            string s = "";
            try
            {
                //   If type = 0 we assume 
                //   the IC area as a circle and generate a vertical triplet for the cross 
                //   section to be used in M11. 
                //   If type = 1 we  assume that the stage ordinate is the level of the effective bed and 
                //   generate a series of triplets that when run in M11 will give the same volume - 
                //   based conveyance as the 2D region. 
                //   In both cases branch properties in the .11 file are assumed to turn this conveyance 
                //   off as well as apply coupling between the nodes.
                float fMinLength = 10f;
                if (Type == 0)
                {
                    if (Area <= 0) s = s + " Area times depth method needs a positive area value.";
                    else
                    {
                        // 43560 converts acres to square feet. The branch length is the rounded
                        // square root of that area, at least fMinLength, and the width is area
                        // over length, so width times length gives back the area. For Area = 1:
                        // 43560 ft2, length round(208.71) = 209, half-width 43560 / 209 / 2 =
                        // 104.21.
                        float fArea = Area * 43560;        // ac --> ft2
                        BranchLength = (float)Math.Round(Math.Sqrt(fArea), 0);      // 2D area
                        if (BranchLength < fMinLength) BranchLength = fMinLength;
                        nXZ = 4;
                        X = new float[nXZ];
                        Z = new float[nXZ];
                        // The four points make a vertical-walled rectangle one unit deep, ordered
                        // top left, bed left, bed right, top right.
                        X[0] = - fArea / BranchLength / 2;             // d/2;
                        Z[0] = MinElev + 1;                            // Min elev + 1
                        X[1] = X[0];
                        Z[1] = MinElev;                                // Min elev => Bed elev
                        X[2] = - X[0];
                        Z[2] = Z[1];
                        X[3] = X[2];
                        Z[3] = Z[0];
                    }
                }
                else
                {
                    //   QQ Curve obtained by 
                    //   making multiple triplets and using an onsection divider table if the
                    //   TW is above the top triplet.  The elevations of the triplet can follow
                    //   the values of the E-V curve but that may not be necessary. 
                    //   We need a minimum of 2 points to create an exact QQ curve in M11....
                    if (nElevVol < 2) s = s + " Elevation-Volume curve needs at least two points.";
                    else
                    {
                        // Twice the mean plan area over the curve in square feet. With Elev {100,
                        // 101, 102} and Vol {0, 1, 3} this is 2 * 3 / 2 * 43560 = 130680, giving
                        // BranchLength round(361.50) = 361.
                        float fArea = 2 * (Vol[nElevVol - 1] - Vol[0]) / (Elev[nElevVol - 1] - Elev[0]) * 43560;  // ac --> ft2
                        BranchLength = (float)Math.Round(Math.Sqrt(fArea), 0);      // 2D area
                        if (BranchLength < fMinLength) BranchLength = fMinLength;
                        // One extra level is added when Vol[0] is positive, so the volume below
                        // Elev[0] gets its own bottom layer rising from zero.
                        int nSections = nElevVol;
                        if (Vol[0] > 0) nSections++;
                        float[] Width = new float[nSections];
                        float[] E = new float[nSections];
                        int i0 = 0, j = 0;
                        if (Vol[0] > 0)
                        {
                            // That bottom layer is one elevation step thick: Elev[1] - Elev[0]
                            // when the curve rises there, else the mean step over the whole curve.
                            float fh = (Elev[1] > Elev[0] ? Elev[1] - Elev[0] : (Elev[nElevVol - 1] - Elev[0]) / (nElevVol - 1));
                            E[0] = Elev[0] - fh;
                        }
                        else
                        {
                            // With zero starting volume Elev[0] is itself the bed, and j = 1 skips
                            // its pair in the loop below.
                            E[0] = Elev[0];
                            j++;
                        }
                        i0++;
                        // va carries the previous cumulative volume; Width[0] stays 0 from array
                        // creation, so the first layer always passes the monotonic test.
                        float va = 0;
                        bool okQQ = true;
                        for (int k = j; k < nElevVol; k++)
                        {
                            // Cumulative volume times 43560 over the branch length gives a
                            // cross-section area, and each layer width is the added area over the
                            // layer height. Continuing the example: k = 1 gives v = 120.66 and
                            // Width[1] = 120.66; k = 2 gives v = 361.99 and Width[2] = 241.33.
                            float v = Vol[k] * 43560 / BranchLength;
                            E[i0] = Elev[k];
                            Width[i0] = (v - va)/(E[i0] - E[i0 - 1]);
                            // Only the first narrowing layer is reported, and the profile is still
                            // built.
                            if (Width[i0] < Width[i0 - 1] && okQQ)
                            {
                                okQQ = false;
                                s = s + " Cross section profile not monotonic.";
                            }
                            va = v;
                            i0++;
                        }
                        // Each layer gives four points, two per side, and i1 is the centre index.
                        // The bottom layer sits next to i1 and higher layers go outward, so the
                        // array runs from top left down to the bed and back up to top right. For
                        // three sections, nXZ = 8 and i1 = 3: layer 1 fills indices 2 to 5, layer
                        // 2 fills 0, 1, 6 and 7.
                        nXZ = (nSections - 1) * 4;
                        X = new float[nXZ];
                        Z = new float[nXZ];
                        int i1 = 2 * (nSections - 1) - 1;
                        for (int i = 1; i < nSections; i++)
                        {
                            int i2 = 2 * (i - 1);
                            X[i1 - i2 - 1] = -Width[i] / 2;
                            Z[i1 - i2 - 1] = E[i];
                            X[i1 - i2] = -Width[i] / 2;
                            Z[i1 - i2] = E[i - 1];
                            X[i1 + i2 + 1] = Width[i] / 2;
                            Z[i1 + i2 + 1] = E[i - 1];
                            X[i1 + i2 + 2] = Width[i] / 2;
                            Z[i1 + i2 + 2] = E[i];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s = s + " Error while computing cross section. " + e.Message;
            }
            return s;
        }

        /// <summary>Generate m11 XS</summary>
        public void GetM11XS(string topoId0, float fElev, int dDec, bool okUp)
        {
            // Needs nXZ, X and Z from GetCrossSection with at least one point. fElev scales every
            // length and dDec sets the rounding; okUp puts the section at chainage 0, otherwise it
            // goes at the scaled branch end.
            float faDist = BranchLength * fElev;
            Xs = new MIKE11_Xsection();
            //c1
            Xs.BranchName = BranchName;
            //c2
            Xs.TopoId = topoId0;
            //c3
            Xs.XsId = "";
            //c4
            Xs.Chainage = (okUp ? 0 : Math.Round(faDist, dDec));
            //c5
            Xs.ProfileN = nXZ;
            Xs.ProfileC1_X = new double[Xs.ProfileN];
            Xs.ProfileC2_Z = new double[Xs.ProfileN];
            Xs.ProfileC3_R = new double[Xs.ProfileN];
            Xs.ProfileC4_M = new byte[Xs.ProfileN];
            Xs.ProfileC5 = new int[Xs.ProfileN];
            Xs.ProfileC6 = new double[Xs.ProfileN];
            Xs.ProfileC7 = new int[Xs.ProfileN];
            // The strict comparison leaves minZ on the first point with the lowest scaled Z.
            int minZ = 0;
            for (int i = 0; i < Xs.ProfileN; i++)
            {
                Xs.ProfileC1_X[i] = Math.Round(X[i] * fElev, dDec);
                Xs.ProfileC2_Z[i] = Math.Round(Z[i] * fElev, dDec);
                if (Xs.ProfileC2_Z[i] < Xs.ProfileC2_Z[minZ]) minZ = i;
                // Every point gets resistance 0.1, and the resistance values below copy it.
                Xs.ProfileC3_R[i] = 0.1;
            }
            // Marker bits are OR-ed: 1 on the first point, 2 on the lowest and 4 on the last, so
            // one point can carry several.
            Xs.ProfileC4_M[0] = (byte)(Xs.ProfileC4_M[0] | 1);
            Xs.ProfileC4_M[minZ] = (byte)(Xs.ProfileC4_M[minZ] | 2);
            Xs.ProfileC4_M[Xs.ProfileN - 1] = (byte)(Xs.ProfileC4_M[Xs.ProfileN - 1] | 4);
            //c7
            Xs.ResistanceNuOp[0] = 0;
            Xs.ResistanceNuOp[1] = 1;
            //c18
            Xs.ResistanceNuX[0] = Xs.ProfileC3_R[0];
            Xs.ResistanceNuX[1] = Xs.ProfileC3_R[0];
            Xs.ResistanceNuX[2] = Xs.ProfileC3_R[0];
            Xs.ResistanceNuX[3] = Xs.ProfileC3_R[0];
            Xs.ResistanceNuX[4] = Xs.ProfileC3_R[0];
        }

        /// <summary>Generate m11 branch</summary>
        public void GetM11Branch(string topoId0, double fXY, float fElev, int dDec, double[] ViewingRectangle, double fy)
        {
            // Builds a straight two-point branch of the scaled BranchLength. It is centred on the
            // mean surface line point, else on XY, else on a point from ViewingRectangle, and
            // turned by the angle of a line fitted to the surface line. fXY scales plan
            // coordinates and fElev the length.
            Br = new MIKE11_Branch();
            //c1
            Br.Name = BranchName;
            //c2
            Br.TopoId = topoId0;
            //c3
            Br.nP = 2;
            Br.Px = new double[Br.nP];
            Br.Py = new double[Br.nP];
            //c4
            Br.PokUserDefined = new bool[2] { true, true };
            //c5
            Br.PChainage = new double[2] { 0, Math.Round(BranchLength * fElev, dDec) };
            //c14
            double a, b;
            // fa and fb start as half the branch length and become its x and y offsets from the
            // centre once the angle is applied.
            double fa = BranchLength * fElev / 2, fb = fa;
            double agl = 0;
            if (nLine > 0)
            {
                // XLine and YLine are replaced by Math1D.Copy results here, so this call changes
                // the stored fields.
                XLine = Math1D.Copy(XLine, 0, nLine - 1);
                YLine = Math1D.Copy(YLine, 0, nLine - 1);
                if (nLine > 1)
                {
                    PointL[] pL = PointL1D.GetPointLArray(XLine, YLine);
                    LineL l1 = new LineL(pL);
                    // With fewer than two points agl stays 0, giving an east-west branch; angles
                    // above pi/2 are turned back by pi.
                    agl = Math.Atan2(l1.aX, -l1.aY);
                    if (agl > Math.PI / 2)
                        agl -= Math.PI;
                }
                a = XLine.Average() * fXY;
                b = YLine.Average() * fXY;
            }
            else
            {
                if (XY[0] > 0 & XY[1] > 0)
                {
                    a = XY[0] * fXY;
                    b = XY[1] * fXY;
                }
                else
                {
                    // Fallback centre: x is the midpoint of elements 0 and 1, and y is the
                    // midpoint of elements 2 and 3 shifted by fy times their difference.
                    double fLen = (ViewingRectangle[2] - ViewingRectangle[3]) * fy;
                    a = (ViewingRectangle[1] + ViewingRectangle[0]) / 2 * fXY;
                    b = ((ViewingRectangle[2] + ViewingRectangle[3]) / 2 + fLen) * fXY;
                }
            }
            // Example: length 361, fElev 1 and agl 0 give fa = 180.5 and fb = 0, so the ends are
            // (a - 180.5, b) and (a + 180.5, b).
            fa = fa * Math.Cos(agl);
            fb = fb * Math.Sin(agl);
            Br.Px[0] = a - fa;
            Br.Px[1] = a + fa;
            Br.Py[0] = b - fb;
            Br.Py[1] = b + fb;
        }

        /// <summary>get index of an array element</summary>
        public static int GetKSA(string SAName, HECRAS4p10_StorArea[] sA, int nSA)
        {
            // Linear search over the first nSA entries with an ordinal, case-insensitive name
            // match; returns the first match, or -1 if none.
            int k = -1;
            for (int i = 0; i < nSA; i++)
            {
                if (SAName.Equals(sA[i].Name, StringComparison.OrdinalIgnoreCase))
                {
                    k = i;
                    break;
                }
            }
            return k;
        }
    }
}
