/*
 * Holds one bridge record with its deck, piers, abutments, coefficient sets and culvert tables.
 * Read parses the record after the caller has consumed its type line, and Write writes it back in
 * the same label order and fixed-width layout. GetDeckLowHighChord reduces the upstream and
 * downstream deck chord profiles to LowChord and HighChord, checked against the cross-sections at
 * kXsectionUp and kXsectionDn. GetM11Profile copies those cross-sections' ground profiles, merges
 * abutment points into them and sets markers; GetM11PierBp then needs LowChord to turn pier widths
 * into a blocked-area ratio. ImportFromMIKE11 fills the deck, chords and two neighbouring
 * cross-sections from a MIKE11_Bridge.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;

using EvnoMex;

namespace EvnoMex
{
    public class HECRAS4p10_Bridge
    {
        /// <summary>
        /// Reference to the caller's reach name array, stored as given to the constructor.
        /// </summary>
        public string[] RiverReachNames;

        /// <summary>
        /// Numeric station from the caller's parsed type line; sStation keeps the exact text so
        /// Write can echo it unchanged and error messages can quote it.
        /// </summary>
        public float fStation;       // Ex. 133.8
        public string sStation;      // Ex. "133.8*"

        public string NodeName;
        public string NodePhoto;
        public string Desc;
        public string LastEdited;

        /// <summary>
        /// Five integers from the "Bridge Culvert-" line; Read replaces the whole array with what
        /// the parser returns, and Write emits them comma separated.
        /// </summary>
        public int[] BridgeCulvertOptions;
        /// <summary>
        /// Fourteen values from the line after the deck column header; index 4 and 5 hold the
        /// upstream and downstream deck point counts that Read copies into nNumUp and nNumDn, and
        /// ImportFromMIKE11 sets index 0 and 1 from the MIKE11 geometry.
        /// </summary>
        public float[] BridgeCulvertParam;

        /// <summary>
        /// Upstream deck point count taken from BridgeCulvertParam[4]; besides reading, it also
        /// bounds the write loops and the chord evaluation, and ImportFromMIKE11 sets it to 2.
        /// </summary>
        private int nNumUp;  //for input reading only?
        /// <summary>
        /// Upstream deck stations, with the high and low chord elevations at the same index, each
        /// array holding nNumUp values.
        /// </summary>
        public float[] UpSta;
        public float[] UpHighChord;
        public float[] UpLowChord;
        private int nNumDn;  //for input reading only?
        public float[] DnSta;
        public float[] DnHighChord;
        public float[] DnLowChord;

        /// <summary>
        /// Number of filled rows in the pier jagged arrays; each PierParam row has ten values, of
        /// which index 1 and 3 are the upstream and downstream stations and index 2 and 4 the
        /// lengths of the width/elevation lists on each side.
        /// </summary>
        public int nPiers;
        /// <summary>
        /// Row capacity of every jagged array below, shared by piers, abutments and coefficient
        /// sets; a record with more than 100 of any of them raises an index exception that Read's
        /// catch turns into an error message.
        /// </summary>
        public int nMaxPiers;
        public float[][] PierParam;
        public float[][] PierUpWidth;
        public float[][] PierUpElev;
        public float[][] PierDnWidth;
        public float[][] PierDnElev;

        /// <summary>
        /// Count of abutments read; each AbutmentParam row has three values, index 1 and 2 being
        /// the lengths of the upstream and downstream station/elevation rows at the same index.
        /// </summary>
        public int nAbutment;
        public float[][] AbutmentParam;
        public float[][] AbutmentUpStaE;
        public float[][] AbutmentUpElev;
        public float[][] AbutmentDnStaE;
        public float[][] AbutmentDnElev;

        /// <summary>
        /// Number of BR Coef/WSPro pairs; Read stores a BR Coef line at the current index and only
        /// the WSPro line that follows advances the count.
        /// </summary>
        public int nModApp;
        /// <summary>
        /// Row 0 exists from the constructor on, so Write can test its values with Max and Min even
        /// when nothing was read.
        /// </summary>
        public float[][] BRCoef;
        public float[][] WSPro;

        private int nBrUp;   //for input reading only?
        /// <summary>
        /// Bridge upstream ground profile as station/elevation pairs of length nBrUp; BrUpStaM and
        /// BrUpMann hold roughness by station and BrUpStaB the two bank stations.
        /// </summary>
        public float[] BrUpStaE;
        public float[] BrUpElev;
        private int nBrUpMann;   //for input reading only?
        public float[] BrUpStaM;
        public float[] BrUpMann;
        public float[] BrUpStaB;
        /// <summary>
        /// Downstream counterparts of the bridge ground, roughness and bank arrays above, filled
        /// from the "BR D" lines.
        /// </summary>
        private int nBrDn;   //for input reading only?
        public float[] BrDnStaE;
        public float[] BrDnElev;
        private int nBrDnMann;   //for input reading only?
        public float[] BrDnStaM;
        public float[] BrDnMann;
        public float[] BrDnStaB;

        /// <summary>
        /// Eleven values of the BC Design line, read and written as one comma list.
        /// </summary>
        public float[] BC_Design;

        /// <summary>
        /// Culvert table settings; Write leaves out each of the three counts and three maxima while
        /// it is zero.
        /// </summary>
        public int BC_HTab_FreeFlow_Pts;
        public int BC_HTab_Sub_Flow_Curves;
        public int BC_HTab_Sub_Flow_Pts;
        public float BC_HTab_HWMax;
        public float BC_HTab_TWMax;
        public float BC_HTab_MaxFlow;
        public float BC_Use_User_HTab_Curves;
        public int BC_User_HTab_FreeFlowD;
        /// <summary>
        /// BC_User_HTab_FreeFlowD rows of two values each; null until a "BC User HTab FreeFlow(D)"
        /// line is read.
        /// </summary>
        public double[,] BC_User_HTab_FreeFlowA;
        public int[] BC_User_HTab_Sub_CurveD;
        /// <summary>
        /// Indexed by curve, point and attribute; it is dimensioned from BC_HTab_Sub_Flow_Curves
        /// and BC_HTab_Sub_Flow_Pts, so both counts must be read before the sub curves and no curve
        /// may hold more points than the second.
        /// </summary>
        public double[,,] BC_User_HTab_Sub_CurveA;

        public int kRiverReaches;
        /// <summary>
        /// Both index the caller's cross-section array; -1 means no cross-section on that side,
        /// which the chord and profile methods test before indexing.
        /// </summary>
        public int kXsectionUp, kXsectionDn;  //cross-sections interpolated bracketing the station values
        public double Chainage;
        public double ChainageFromGIS_CutLine;

        /// <summary>
        /// Deck chord levels derived by GetDeckLowHighChord or set by ImportFromMIKE11, NaN until
        /// then; LowChord is the water level at which GetM11PierBp takes the flow area.
        /// </summary>
        public float LowChord;
        public float HighChord;

        /// <summary>
        /// Upstream bridge profile built by GetM11Profile or ImportFromMIKE11, with one marker per
        /// point from GetM11BridgeMarkers or the MIKE11 markers; nStaElevUp counts the valid
        /// points.
        /// </summary>
        public float[] StaUp;
        public float[] ElevUp;
        public int[] MarkUp;
        public int nStaElevUp;
        /// <summary>
        /// Downstream counterpart; nStaElevDn is zero when GetM11Profile merged both sides into the
        /// upstream profile, and later steps test it before touching these arrays.
        /// </summary>
        public float[] StaDn;
        public float[] ElevDn;
        public int[] MarkDn;
        public int nStaElevDn;

        /// <summary>
        /// Pier blockage as a ratio of pier area to flow area; the three-argument GetM11PierBp
        /// overwrites it for each side and the parameterless overload then picks the final value.
        /// </summary>
        public float PierBp;

        /// <summary>
        /// Sets the state a record has before Read or ImportFromMIKE11: zero counts, NaN chord
        /// levels and chainages, no downstream cross-section, and jagged arrays of nMaxPiers rows.
        /// </summary>
        public HECRAS4p10_Bridge(string[] riverReachNames0, int kRiverReaches0, int kXsections0)
        {
            RiverReachNames = riverReachNames0;
            fStation = 0;
            sStation = "";

            NodeName = "";
            NodePhoto = "";
            Desc = "";
            LastEdited = "";

            BridgeCulvertOptions = new int[5];  //"0 0 0 0 0";
            BridgeCulvertParam = new float[14];
            BridgeCulvertParam[2] = 2.6f;   //Weir coefficient
            BridgeCulvertParam[3] = 0f;     //Skew
            BridgeCulvertParam[6] = float.NaN;  //Upper Chord
            BridgeCulvertParam[7] = float.NaN;  //Lower Chord
            BridgeCulvertParam[8] = 0.95f;      //Max submergence
            BridgeCulvertParam[9] = 0;          //Is Ogee
            nNumUp = 0;
            UpSta = null;
            UpHighChord = null;
            UpLowChord = null;
            nNumDn = 0;
            DnSta = null;
            DnHighChord = null;
            DnLowChord = null;

            nPiers = 0;
            nMaxPiers = 100;
            PierParam = new float[nMaxPiers][];
            PierUpWidth = new float[nMaxPiers][];
            PierUpElev = new float[nMaxPiers][];
            PierDnWidth = new float[nMaxPiers][];
            PierDnElev = new float[nMaxPiers][];

            nAbutment = 0;
            AbutmentParam = new float[nMaxPiers][];
            AbutmentUpStaE = new float[nMaxPiers][];
            AbutmentUpElev = new float[nMaxPiers][];
            AbutmentDnStaE = new float[nMaxPiers][];
            AbutmentDnElev = new float[nMaxPiers][];

            nModApp = 0;
            BRCoef = new float[nMaxPiers][];
            // Only the first coefficient rows are allocated up front; Read creates the others as
            // it meets their lines.
            BRCoef[0] = new float[12];
            WSPro = new float[nMaxPiers][];      //"Supplemental pier information used by WSPRO, six numbers for each pier."
            WSPro[0] = new float[24];

            nBrUp = 0;
            BrUpStaE = null;
            BrUpElev = null;
            nBrUpMann = 0;
            BrUpStaM = null;
            BrUpMann = null;
            // Bank stations always have two slots, so Write can format them even when no bank line
            // was read.
            BrUpStaB = new float[2];
            nBrDn = 0;
            BrDnStaE = null;
            BrDnElev = null;
            nBrDnMann = 0;
            BrDnStaM = null;
            BrDnMann = null;
            BrDnStaB = new float[2];

            BC_Design = new float[11];

            BC_HTab_FreeFlow_Pts = 0;
            BC_HTab_Sub_Flow_Curves = 0;
            BC_HTab_Sub_Flow_Pts = 0;
            BC_HTab_HWMax = 0;
            BC_HTab_TWMax = 0;
            BC_HTab_MaxFlow = 0;
            BC_Use_User_HTab_Curves = 0;
            BC_User_HTab_FreeFlowD = 0;
            BC_User_HTab_FreeFlowA = null;
            BC_User_HTab_Sub_CurveD = null;
            BC_User_HTab_Sub_CurveA = null;

            kRiverReaches = kRiverReaches0;
            // The given cross-section index becomes the upstream one; the downstream side starts
            // at -1 until the caller sets it.
            kXsectionUp = kXsections0;
            kXsectionDn = -1;
            Chainage = double.NaN;
            ChainageFromGIS_CutLine = double.NaN;

            LowChord = float.NaN;
            HighChord = float.NaN;

            StaUp = null;
            ElevUp = null;
            MarkUp = null;
            nStaElevUp = 0;
            StaDn = null;
            ElevDn = null;
            MarkDn = null;
            nStaElevDn = 0;

            PierBp = 0;
        }

        /// <summary>
        /// The caller's parsed type-line tokens arrive in sValues and fValues, and both arrays are
        /// then reused as outputs of every parser call.
        /// </summary>
        public string Read(StreamReader reader,
            string[] sValues, float[] fValues, ref long bytesCount, int iProgramVersion)
        {   //it's assumed that the "Type RM Length..." line was read

            string sError = "", header;
            string sLine = "";
            bool bInDesc = false;
            int[] iValues;
            string sDum1;
            string[] labels;
            bool[] bFound;
            int cnt, ii, ik, im;
            int nLines;
            bool ok = true;

            try
            {
                // Index 1 of the caller's parsed type line is the station; header is prefixed to
                // any error message the parsers produce.
                fStation = fValues[1];
                sStation = sValues[1];
                header = "Bridge at Station=" + sStation;

                // These four labels are optional but only accepted in this order: after each found
                // label the next search result replaces bFound, and the later checks only look at
                // higher indexes, so an earlier label met late is not handled here.
                labels = new string[] { "Node Photo",   //not in sTemplate
                    "BEGIN DESCRIPTION:",
                    "Node Name",
                    "Node Last Edited Time" };
                // sLine, bInDesc and bytesCount pass by reference through every parser call, so
                // each call continues where the previous one stopped.
                bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, 
                    ref sLine, ref bInDesc, ref bytesCount);
                if (bFound[0])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                            labels[0] + "=", ref sDum1, bFound[0], ref sLine, ref bInDesc, 1,
                            out sValues, ref sError, ref bytesCount))
                        return sError;
                    NodePhoto = sValues[0];
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                }
                if (bFound[1])
                {   //Description starts here
                    // Lines are appended verbatim, joined by the platform newline, up to the
                    // closing line matched case-insensitively; if the stream ends first, ReadLine
                    // returns null and Equals throws, which the catch below reports.
                    sLine = reader.ReadLine();
                    while (!sLine.Equals("END DESCRIPTION:", StringComparison.OrdinalIgnoreCase))
                    {
                        if (Desc.Length > 0) Desc += Environment.NewLine;
                        Desc += sLine;
                        sLine = reader.ReadLine();
                    }
                    // The description block is consumed here rather than by the parser, so the
                    // flag is reset before the search for the next label.
                    bInDesc = false;
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                }
                if (bFound[2])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                            labels[2] + "=", ref sDum1, bFound[2], ref sLine, ref bInDesc, 1,
                            out sValues, ref sError, ref bytesCount))
                        return sError;
                    NodeName = sValues[0];
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                }
                if (bFound[3])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                            labels[3] + "=", ref sDum1, bFound[3], ref sLine, ref bInDesc, 1,
                            out sValues, ref sError, ref bytesCount))
                        return sError;
                    LastEdited = sValues[0];
                }
                // Unlike the labels above, this line is required: any parser failure returns its
                // error at once.
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                            "Bridge Culvert-", ref sDum1, false, ref sLine, ref bInDesc, BridgeCulvertOptions.Length,
                            out sValues, out BridgeCulvertOptions, ref sError, ref bytesCount))
                    return sError;
                // The column header line is read into sLine here; the values that follow carry no
                // label, hence the empty label in the next call.
                sLine = reader.ReadLine();   //"Deck Dist Width WeirC Skew NumUp NumDn MinLoCord MaxHiCord MaxSubmerge Is_Ogee"
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                            "", ref sDum1, false, ref sLine, ref bInDesc, BridgeCulvertParam.Length,
                            out sValues, out BridgeCulvertParam, ref sError, ref bytesCount))
                    return sError;
                // Deck points come as three blocks per side (stations, then high chords, then low
                // chords), each written ten 8-character fields per line. nLines is the field count
                // of each line: for 23 points the loop reads 10, 10 and then 3, since at ii = 20
                // the test 30 >= 23 cuts it to 23 - 20.
                nNumUp = (int)BridgeCulvertParam[4];  UpSta = new float[nNumUp];
                nLines = 10;
                for (ii = 0; ii < nNumUp; ii += 10)
                {
                    if (ii + 10 >= nNumUp) nLines = nNumUp - ii;
                    if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, nLines, ref bInDesc,
                            out sValues, out fValues, ref sError, ref bytesCount))
                        return sError;  //should be on one line
                    // ik walks the destination from the block start while im walks the values of
                    // the line just read.
                    for (ik = ii, im = 0; im < nLines; ik++, im++)
                        UpSta[ik] = fValues[im];
                }
                nLines = 10; UpHighChord = new float[nNumUp];
                for (ii = 0; ii < nNumUp; ii += 10)
                {
                    if (ii + 10 >= nNumUp) nLines = nNumUp - ii;
                    if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, nLines, ref bInDesc,
                            out sValues, out fValues, ref sError, ref bytesCount))
                        return sError;  //should be on one line
                    for (ik = ii, im = 0; im < nLines; ik++, im++)
                        UpHighChord[ik] = fValues[im];
                }
                nLines = 10; UpLowChord = new float[nNumUp];
                for (ii = 0; ii < nNumUp; ii += 10)
                {
                    if (ii + 10 >= nNumUp) nLines = nNumUp - ii;
                    if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, nLines, ref bInDesc,
                            out sValues, out fValues, ref sError, ref bytesCount))
                        return sError;  //should be on one line
                    for (ik = ii, im = 0; im < nLines; ik++, im++)
                        UpLowChord[ik] = fValues[im];
                }
                // Downstream points follow the same three-block layout, sized by
                // BridgeCulvertParam[5].
                nNumDn = (int)BridgeCulvertParam[5];  DnSta = new float[nNumDn];
                nLines = 10;
                for (ii = 0; ii < nNumDn; ii += 10)
                {
                    if (ii + 10 >= nNumDn) nLines = nNumDn - ii;
                    if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, nLines, ref bInDesc,
                            out sValues, out fValues, ref sError, ref bytesCount))
                        return sError;  //should be on one line
                    for (ik = ii, im = 0; im < nLines; ik++, im++)
                        DnSta[ik] = fValues[im];
                }
                nLines = 10; DnHighChord = new float[nNumDn];
                for (ii = 0; ii < nNumDn; ii += 10)
                {
                    if (ii + 10 >= nNumDn) nLines = nNumDn - ii;
                    if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, nLines, ref bInDesc,
                            out sValues, out fValues, ref sError, ref bytesCount))
                        return sError;  //should be on one line
                    for (ik = ii, im = 0; im < nLines; ik++, im++)
                        DnHighChord[ik] = fValues[im];
                }
                nLines = 10; DnLowChord = new float[nNumDn];
                for (ii = 0; ii < nNumDn; ii += 10)
                {
                    if (ii + 10 >= nNumDn) nLines = nNumDn - ii;
                    if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, nLines, ref bInDesc,
                            out sValues, out fValues, ref sError, ref bytesCount))
                        return sError;  //should be on one line
                    for (ik = ii, im = 0; im < nLines; ik++, im++)
                        DnLowChord[ik] = fValues[im];
                }

                // Pier, abutment and coefficient blocks may come in any order and repeat; the loop
                // keeps matching until the next line carries none of these labels.
                labels = new string[] { "Pier Skew, UpSta & Num, DnSta & Num", //not in sTemplate
                    "Abutment Skew #Up #Dn", "BR Coef", "WSPro"
                };
                while (ok)
                {
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                    if (bFound[0])
                    {
                        // Ten pier values; index 2 sizes the upstream width and elevation lists
                        // and index 4 the downstream ones, each read as one fixed-width list that
                        // may span lines.
                        PierParam[nPiers] = new float[10];
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[0] + "=", ref sDum1, bFound[0], ref sLine, ref bInDesc, PierParam[nPiers].Length,
                                out sValues, out PierParam[nPiers], ref sError, ref bytesCount))
                            return sError;
                        ii = (int)PierParam[nPiers][2];
                        if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, ii, ref bInDesc,
                                out sValues, out PierUpWidth[nPiers], ref sError, ref bytesCount))
                            return sError;  //should be on one or two lines
                        if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, ii, ref bInDesc,
                                out sValues, out PierUpElev[nPiers], ref sError, ref bytesCount))
                            return sError;  //should be on one or two lines
                        ii = (int)PierParam[nPiers][4];
                        if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, ii, ref bInDesc,
                                out sValues, out PierDnWidth[nPiers], ref sError, ref bytesCount))
                            return sError;  //should be on one or two lines
                        if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, ii, ref bInDesc,
                                out sValues, out PierDnElev[nPiers], ref sError, ref bytesCount))
                            return sError;  //should be on one or two lines
                        // The count advances only after all four lists are read, so a failed pier
                        // returns before it is counted.
                        nPiers++;
                    }
                    else if (bFound[1])
                    {
                        // Three abutment values; index 1 sizes the upstream station and elevation
                        // lists and index 2 the downstream ones.
                        AbutmentParam[nAbutment] = new float[3];
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[1] + "=", ref sDum1, bFound[1], ref sLine, ref bInDesc, AbutmentParam[nAbutment].Length,
                                out sValues, out AbutmentParam[nAbutment], ref sError, ref bytesCount))
                            return sError;
                        ii = (int)AbutmentParam[nAbutment][1];
                        if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, ii, ref bInDesc,
                                out sValues, out AbutmentUpStaE[nAbutment], ref sError, ref bytesCount))
                            return sError;  //should be on one or two lines
                        if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, ii, ref bInDesc,
                                out sValues, out AbutmentUpElev[nAbutment], ref sError, ref bytesCount))
                            return sError;  //should be on one or two lines
                        ii = (int)AbutmentParam[nAbutment][2];
                        if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, ii, ref bInDesc,
                                out sValues, out AbutmentDnStaE[nAbutment], ref sError, ref bytesCount))
                            return sError;  //should be on one or two lines
                        if (!HECRAS4p10_File.ReadValuesFx(reader, header, 8, ii, ref bInDesc,
                                out sValues, out AbutmentDnElev[nAbutment], ref sError, ref bytesCount))
                            return sError;  //should be on one or two lines
                        nAbutment++;
                    }
                    else if (bFound[2])
                    {
                        BRCoef[nModApp] = new float[BRCoef[0].Length];  //have to match the initialized BRCoef[0] length
                        // Stored at nModApp without advancing it, so it pairs with the WSPro line
                        // that follows.
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[2] + "=", ref sDum1, bFound[2], ref sLine, ref bInDesc, BRCoef[nModApp].Length,
                                out sValues, out BRCoef[nModApp], ref sError, ref bytesCount))
                            return sError;
                    }
                    else if (bFound[3])
                    {
                        // The WSPro row takes the same index and then advances the count, closing
                        // one coefficient pair.
                        WSPro[nModApp] = new float[WSPro[0].Length];
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[3] + "=", ref sDum1, bFound[3], ref sLine, ref bInDesc, WSPro[nModApp].Length,
                                out sValues, out WSPro[nModApp], ref sError, ref bytesCount))
                            return sError;
                        nModApp++;
                    }
                    else ok = false;
                }  //nModApp

                // Upstream bridge ground, roughness and bank lines, again in any order until a
                // line matches none of them.
                labels = new string[] { "BR U #Sta/Elev", "BR U #Mann", "BR U Banks" };
                ok = true;
                while (ok)
                {
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                    if (bFound[0])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[0] + "=", ref sDum1, bFound[0], ref sLine, ref bInDesc, 1,
                                out sValues, out iValues, ref sError, ref bytesCount))
                            return sError;
                        // Pairs are packed five per line, station then value, so a full line has
                        // 10 fields. For 7 points the first line reads 10 fields and the second,
                        // at ii = 5 where 9 >= 7, reads (7 - 5) * 2 = 4 fields, filling indexes 5
                        // and 6.
                        nBrUp = iValues[0]; BrUpStaE = new float[nBrUp]; BrUpElev = new float[nBrUp];
                        nLines = 10;
                        for (ii = 0; ii < nBrUp; ii += 5)
                        {
                            if (ii + 4 >= nBrUp) nLines = (nBrUp - ii) * 2;
                            HECRAS4p10_File.ReadValuesFx(reader, header, 8, nLines, ref bInDesc,
                                    out sValues, out fValues, ref sError, ref bytesCount);
                            // im steps by two over the line's fields while ik advances one pair at
                            // a time.
                            for (ik = ii, im = 0; im < nLines; ik++, im += 2)
                            {
                                BrUpStaE[ik] = fValues[im];
                                BrUpElev[ik] = fValues[im + 1];
                            }
                        }
                    }
                    else if (bFound[1])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[1] + "=", ref sDum1, bFound[1], ref sLine, ref bInDesc, 1,
                                out sValues, out iValues, ref sError, ref bytesCount))
                            return sError;
                        nBrUpMann = iValues[0]; BrUpStaM = new float[nBrUpMann]; BrUpMann = new float[nBrUpMann];
                        nLines = 10;
                        for (ii = 0; ii < nBrUpMann; ii += 5)
                        {
                            if (ii + 4 >= nBrUpMann) nLines = (nBrUpMann - ii) * 2;
                            HECRAS4p10_File.ReadValuesFx(reader, header, 8, nLines, ref bInDesc,
                                    out sValues, out fValues, ref sError, ref bytesCount);
                            for (ik = ii, im = 0; im < nLines; ik++, im += 2)
                            {
                                BrUpStaM[ik] = fValues[im];
                                BrUpMann[ik] = fValues[im + 1];
                            }
                        }
                    }
                    else if (bFound[2])
                    {
                        // Exactly two bank stations replace the preallocated array.
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[2] + "=", ref sDum1, bFound[2], ref sLine, ref bInDesc, BrUpStaB.Length,
                                out sValues, out BrUpStaB, ref sError, ref bytesCount))
                            return sError;
                    }
                    else
                        ok = false;
                }

                // Downstream lines mirror the upstream ones under the "BR D" labels.
                labels = new string[] { "BR D #Sta/Elev", "BR D #Mann", "BR D Banks" };
                ok = true;
                while (ok)
                {
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                    if (bFound[0])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[0] + "=", ref sDum1, bFound[0], ref sLine, ref bInDesc, 1,
                                out sValues, out iValues, ref sError, ref bytesCount))
                            return sError;
                        nBrDn = iValues[0]; BrDnStaE = new float[nBrDn]; BrDnElev = new float[nBrDn];
                        nLines = 10;
                        for (ii = 0; ii < nBrDn; ii += 5)
                        {
                            if (ii + 4 >= nBrDn) nLines = (nBrDn - ii) * 2;
                            HECRAS4p10_File.ReadValuesFx(reader, header, 8, nLines, ref bInDesc,
                                    out sValues, out fValues, ref sError, ref bytesCount);
                            for (ik = ii, im = 0; im < nLines; ik++, im += 2)
                            {
                                BrDnStaE[ik] = fValues[im];
                                BrDnElev[ik] = fValues[im + 1];
                            }
                        }
                    }
                    else if (bFound[1])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[1] + "=", ref sDum1, bFound[1], ref sLine, ref bInDesc, 1,
                                out sValues, out iValues, ref sError, ref bytesCount))
                            return sError;
                        nBrDnMann = iValues[0]; BrDnStaM = new float[nBrDnMann]; BrDnMann = new float[nBrDnMann];
                        nLines = 10;
                        for (ii = 0; ii < nBrDnMann; ii += 5)
                        {
                            if (ii + 4 >= nBrDnMann) nLines = (nBrDnMann - ii) * 2;
                            HECRAS4p10_File.ReadValuesFx(reader, header, 8, nLines, ref bInDesc,
                                    out sValues, out fValues, ref sError, ref bytesCount);
                            for (ik = ii, im = 0; im < nLines; ik++, im += 2)
                            {
                                BrDnStaM[ik] = fValues[im];
                                BrDnMann[ik] = fValues[im + 1];
                            }
                        }
                    }
                    else if (bFound[2])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[2] + "=", ref sDum1, bFound[2], ref sLine, ref bInDesc, BrDnStaB.Length,
                                out sValues, out BrDnStaB, ref sError, ref bytesCount))
                            return sError;
                    }
                    else
                        ok = false;
                }

                //Now read BC Design, HTab, User HTab parameters
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                        "BC Design=", ref sDum1, false, ref sLine, ref bInDesc, BC_Design.Length,
                        out sValues, out BC_Design, ref sError, ref bytesCount))
                    return sError;

                // Culvert table labels are optional and accepted only in this order, each consumed
                // label followed by a fresh search, as for the node labels above.
                labels = new string[] { "BC HTab FreeFlow Pts","BC HTab Sub Flow Curves","BC HTab Sub Flow Pts",
                    "BC HTab HWMax","BC HTab TWMax","BC HTab MaxFlow","BC Use User HTab Curves",
                    "BC User HTab FreeFlow(D)", "BC User HTab Sub Curve(D)"};

                bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                if (bFound[0])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[0] + "=", ref sDum1, bFound[0], ref sLine, ref bInDesc, 1,
                                out sValues, out iValues, ref sError, ref bytesCount))
                        return sError;
                    BC_HTab_FreeFlow_Pts = iValues[0];
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                }
                if (bFound[1])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[1] + "=", ref sDum1, bFound[1], ref sLine, ref bInDesc, 1,
                                out sValues, out iValues, ref sError, ref bytesCount))
                        return sError;
                    BC_HTab_Sub_Flow_Curves = iValues[0];
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                }
                if (bFound[2])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[2] + "=", ref sDum1, bFound[2], ref sLine, ref bInDesc, 1,
                                out sValues, out iValues, ref sError, ref bytesCount))
                        return sError;
                    BC_HTab_Sub_Flow_Pts = iValues[0];
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                }
                if (bFound[3])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[3] + "=", ref sDum1, bFound[3], ref sLine, ref bInDesc, 1,
                                out sValues, out fValues, ref sError, ref bytesCount))
                        return sError;
                    BC_HTab_HWMax = fValues[0];
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                }
                if (bFound[4])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[4] + "=", ref sDum1, bFound[4], ref sLine, ref bInDesc, 1,
                                out sValues, out fValues, ref sError, ref bytesCount))
                        return sError;
                    BC_HTab_TWMax = fValues[0];
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                }
                if (bFound[5])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[5] + "=", ref sDum1, bFound[5], ref sLine, ref bInDesc, 1,
                                out sValues, out fValues, ref sError, ref bytesCount))
                        return sError;
                    BC_HTab_MaxFlow = fValues[0];
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                }
                if (bFound[6])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[6] + "=", ref sDum1, bFound[6], ref sLine, ref bInDesc, 1,
                                out sValues, out fValues, ref sError, ref bytesCount))
                        return sError;
                    // Read as a float although the neighbouring counts are integers; Write prints
                    // it with up to eight decimals.
                    BC_Use_User_HTab_Curves = fValues[0];
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                }
                if (bFound[7])
                {   //need to read floats
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                labels[7] + "=", ref sDum1, bFound[7], ref sLine, ref bInDesc, 1,
                                out sValues, out iValues, ref sError, ref bytesCount))
                        return sError;
                    BC_User_HTab_FreeFlowD = iValues[0];
                    // Free flow points are read two per line in 16-character fields, four numbers
                    // per full line. For 3 points the first line reads 4 fields and the second, at
                    // ii = 2 where 4 >= 3, reads (3 - 2) * 2 = 2.
                    BC_User_HTab_FreeFlowA = new double[BC_User_HTab_FreeFlowD, 2];
                    nLines = 2 * 2;  //should be 2 flows, each with two attributes
                    for (ii = 0; ii < BC_User_HTab_FreeFlowD; ii += 2)
                    {
                        if (ii + 2 >= BC_User_HTab_FreeFlowD) nLines = (BC_User_HTab_FreeFlowD - ii) * 2;
                        HECRAS4p10_File.ReadValuesFx(reader, header, 16, nLines, ref bInDesc,
                                out sValues, out fValues, ref sError, ref bytesCount);
                        for (ik = ii, im = 0; im < nLines; ik++, im += 2)
                        {
                            BC_User_HTab_FreeFlowA[ik, 0] = fValues[im];
                            BC_User_HTab_FreeFlowA[ik, 1] = fValues[im + 1];
                        }
                    }
                    bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                }
                if (bFound[8])
                {   //need to read floats
                    // Each curve has its own count line under the same label, then its points two
                    // per line as for the free flow table.
                    BC_User_HTab_Sub_CurveD = new int[BC_HTab_Sub_Flow_Curves];
                    BC_User_HTab_Sub_CurveA = new double[BC_HTab_Sub_Flow_Curves, BC_HTab_Sub_Flow_Pts, 2];
                    for (ii = 0; ii < BC_HTab_Sub_Flow_Curves; ii++)
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, header,
                                    labels[8] + "=", ref sDum1, bFound[8], ref sLine, ref bInDesc, 1,
                                    out sValues, out iValues, ref sError, ref bytesCount))
                            return sError;
                        BC_User_HTab_Sub_CurveD[ii] = iValues[0];
                        nLines = 2 * 2;  //should be 2 flows, each with two attributes
                        for (ik = 0; ik < BC_User_HTab_Sub_CurveD[ii]; ik += 2)
                        {
                            if (ik + 2 >= BC_User_HTab_Sub_CurveD[ii]) nLines = (BC_User_HTab_Sub_CurveD[ii] - ik) * 2;
                            HECRAS4p10_File.ReadValuesFx(reader, header, 16, nLines, ref bInDesc,
                                    out sValues, out fValues, ref sError, ref bytesCount);
                            for (im = ik, cnt = 0; cnt < nLines; im++, cnt += 2)
                            {
                                BC_User_HTab_Sub_CurveA[ii, im, 0] = fValues[cnt];
                                BC_User_HTab_Sub_CurveA[ii, im, 1] = fValues[cnt + 1];
                            }
                        }
                        // Searches for the next labelled line after each curve's points, before
                        // the next curve's count is read.
                        bFound = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out sDum1, ref sLine, ref bInDesc, ref bytesCount);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception, such as an index beyond the 100-row arrays, becomes text appended
                // to sError; the fields read so far stay set.
                sError += Environment.NewLine
                    + "  Error while reading the file. " + exc.Message + " => Bridge parameters not read completely.";
            }
            // An empty string means success; otherwise it holds the first parser error or the
            // exception text.
            return sError;
        }

        /// <summary>
        /// Writes the record in the order Read parses it and returns false if any write throws.
        /// </summary>
        public bool Write(StreamWriter writer, int iProgramVersion)
        {
            bool ok = true;
            try
            {
                // The record's type line comes first, with the station text padded to 8
                // characters; Read expects its caller to consume this same line.
                writer.WriteLine("Type RM Length L Ch R = 3 ," + sStation.PadRight(8) + ",,,");

                // Photo, description and name lines appear only when non-empty, while the
                // last-edited line is always written.
                if (NodePhoto.Length > 0) writer.WriteLine("Node Photo=" + NodePhoto);
                if (Desc.Length > 0)
                {
                    writer.WriteLine("BEGIN DESCRIPTION:");
                    writer.WriteLine(Desc);
                    writer.WriteLine("END DESCRIPTION:");
                }
                if (NodeName.Length > 0) writer.WriteLine("Node Name=" + NodeName);
                writer.WriteLine("Node Last Edited Time=" + LastEdited);

                int nLines;
                // Options are comma separated, and from the third one on a non-negative value gets
                // a leading space; five zeros give "Bridge Culvert-0,0, 0, 0, 0 " with a trailing
                // space.
                string s; s = "Bridge Culvert-";
                for (nLines = 0; nLines < BridgeCulvertOptions.Length; nLines++)
                {
                    if (nLines > 1 && BridgeCulvertOptions[nLines] >= 0) s += " ";
                    s += BridgeCulvertOptions[nLines].ToString("0", CultureInfo.InvariantCulture);
                    if (nLines + 1 < BridgeCulvertOptions.Length) s += ",";
                }
                s += " ";
                writer.WriteLine(s);

                writer.WriteLine("Deck Dist Width WeirC Skew NumUp NumDn MinLoCord MaxHiCord MaxSubmerge Is_Ogee");
                s = "";
                // Each non-negative parameter gets a leading space; negative values and NaN, for
                // which >= 0 is false, are written without it.
                for (nLines = 0; nLines < BridgeCulvertParam.Length; nLines++)
                {
                    if (BridgeCulvertParam[nLines] >= 0) s += " ";
                    s += HECRAS4p10_File.ValueToString(BridgeCulvertParam[nLines]);
                    if (nLines + 1 < BridgeCulvertParam.Length) s += ",";
                }
                writer.WriteLine(s);
                int cnt, ending, ii, jj;
                // Deck blocks go in the order Read expects, ten values per line: for 23 points the
                // chunks span indexes 0-9, 10-19 and 20-22.
                for (cnt = 0; cnt < nNumUp; cnt += 10)
                {
                    ending = cnt + 9 < nNumUp ? cnt + 9 : nNumUp - 1;
                    float[] values = Math1D.Copy(UpSta, cnt, ending);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, values.Length, values);
                }
                for (cnt = 0; cnt < nNumUp; cnt += 10)
                {
                    ending = cnt + 9 < nNumUp ? cnt + 9 : nNumUp - 1;
                    float[] values = Math1D.Copy(UpHighChord, cnt, ending);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, values.Length, values);
                }
                for (cnt = 0; cnt < nNumUp; cnt += 10)
                {
                    ending = cnt + 9 < nNumUp ? cnt + 9 : nNumUp - 1;
                    float[] values = Math1D.Copy(UpLowChord, cnt, ending);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, values.Length, values);
                }
                for (cnt = 0; cnt < nNumDn; cnt += 10)
                {
                    ending = cnt + 9 < nNumDn ? cnt + 9 : nNumDn- 1;
                    float[] values = Math1D.Copy(DnSta, cnt, ending);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, values.Length, values);
                }
                for (cnt = 0; cnt < nNumDn; cnt += 10)
                {
                    ending = cnt + 9 < nNumDn ? cnt + 9 : nNumDn - 1;
                    float[] values = Math1D.Copy(DnHighChord, cnt, ending);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, values.Length, values);
                }
                for (cnt = 0; cnt < nNumDn; cnt += 10)
                {
                    ending = cnt + 9 < nNumDn ? cnt + 9 : nNumDn - 1;
                    float[] values = Math1D.Copy(DnLowChord, cnt, ending);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, values.Length, values);
                }
                // Piers, then abutments, each as a parameter line followed by its four lists,
                // whose lengths came from Read.
                for (cnt = 0; cnt < nPiers; cnt++)
                {
                    writer.WriteLine("Pier Skew, UpSta & Num, DnSta & Num=" + HECRAS4p10_File.ToStringCom(PierParam[cnt]));
                    HECRAS4p10_File.WriteValuesFx(writer, 8, PierUpWidth[cnt].Length, PierUpWidth[cnt]);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, PierUpElev[cnt].Length, PierUpElev[cnt]);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, PierDnWidth[cnt].Length, PierDnWidth[cnt]);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, PierDnElev[cnt].Length, PierDnElev[cnt]);
                }
                for (cnt = 0; cnt < nAbutment; cnt++)
                {
                    writer.WriteLine("Abutment Skew #Up #Dn=" + HECRAS4p10_File.ToStringCom(AbutmentParam[cnt]));
                    HECRAS4p10_File.WriteValuesFx(writer, 8, AbutmentUpStaE[cnt].Length, AbutmentUpStaE[cnt]);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, AbutmentUpElev[cnt].Length, AbutmentUpElev[cnt]);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, AbutmentDnStaE[cnt].Length, AbutmentDnStaE[cnt]);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, AbutmentDnElev[cnt].Length, AbutmentDnElev[cnt]);
                }
                // With fewer than two sets only row 0 is written, and each of its lines only when
                // its values are not all equal, so the all-zero defaults produce no lines; with
                // two or more sets every BR Coef/WSPro pair is written.
                if (nModApp < 2)
                {
                    if (BRCoef[0].Max() != BRCoef[0].Min())
                        writer.WriteLine("BR Coef=" + HECRAS4p10_File.ToStringCom(BRCoef[0]));
                    if (WSPro[0].Max() != WSPro[0].Min())
                        writer.WriteLine("WSPro=" + HECRAS4p10_File.ToStringCom(WSPro[0]));
                }
                else
                {
                    for (cnt = 0; cnt < nModApp; cnt++)
                    {
                        writer.WriteLine("BR Coef=" + HECRAS4p10_File.ToStringCom(BRCoef[cnt]));
                        writer.WriteLine("WSPro=" + HECRAS4p10_File.ToStringCom(WSPro[cnt]));
                    }
                }

                // Station/value pairs go five per line, stations through Math0D.ToStringPad and
                // values with up to four decimals padded to 8; for 7 points the lines hold 5 and
                // then 2 pairs.
                if (nBrUp > 0)
                {
                    writer.WriteLine("BR U #Sta/Elev=" + nBrUp.ToString());
                    for (cnt = 0; cnt < nBrUp; cnt += 5)
                    {
                        s = "";
                        // ii - cnt <= 4 caps a line at five pairs, and ii < nBrUp ends the last
                        // line early.
                        for (ii = cnt; ii - cnt <= 4 && ii < nBrUp; ii++)
                        {
                            s += Math0D.ToStringPad(BrUpStaE[ii], 4, 0, 8, true);
                            s += BrUpElev[ii].ToString("0.####", CultureInfo.InvariantCulture).PadLeft(8);
                        }
                        writer.WriteLine(s);
                    }
                }
                if (nBrUpMann > 0)
                {
                    writer.WriteLine("BR U #Mann=" + nBrUpMann.ToString());
                    for (cnt = 0; cnt < nBrUpMann; cnt += 5)
                    {
                        s = "";
                        for (ii = cnt; ii - cnt <= 4 && ii < nBrUpMann; ii++)
                        {
                            s += Math0D.ToStringPad(BrUpStaM[ii], 4, 0, 8, true);
                            s += BrUpMann[ii].ToString("0.####", CultureInfo.InvariantCulture).PadLeft(8);
                        }
                        writer.WriteLine(s);
                    }
                }
                // The bank line is written whenever either upstream list was written, from the two
                // stored bank stations.
                if (nBrUp > 0 || nBrUpMann > 0)
                    writer.WriteLine("BR U Banks=" + BrUpStaB[0].ToString("0.####", CultureInfo.InvariantCulture) + "," + BrUpStaB[1].ToString("0.####", CultureInfo.InvariantCulture));

                if (nBrDn > 0)
                {
                    writer.WriteLine("BR D #Sta/Elev=" + nBrDn.ToString());
                    for (cnt = 0; cnt < nBrDn; cnt += 5)
                    {
                        s = "";
                        for (ii = cnt; ii - cnt <= 4 && ii < nBrDn; ii++)
                        {
                            s += Math0D.ToStringPad(BrDnStaE[ii], 4, 0, 8, true);
                            s += BrDnElev[ii].ToString("0.####", CultureInfo.InvariantCulture).PadLeft(8);
                        }
                        writer.WriteLine(s);
                    }
                }
                if (nBrDnMann > 0)
                {
                    writer.WriteLine("BR D #Mann=" + nBrDnMann.ToString());
                    for (cnt = 0; cnt < nBrDnMann; cnt += 5)
                    {
                        s = "";
                        for (ii = cnt; ii - cnt <= 4 && ii < nBrDnMann; ii++)
                        {
                            s += Math0D.ToStringPad(BrDnStaM[ii], 4, 0, 8, true);
                            s += BrDnMann[ii].ToString("0.####", CultureInfo.InvariantCulture).PadLeft(8);
                        }
                        writer.WriteLine(s);
                    }
                }
                if (nBrDn > 0 || nBrDnMann > 0)
                    writer.WriteLine("BR D Banks=" + BrDnStaB[0].ToString("0.####", CultureInfo.InvariantCulture) + "," + BrDnStaB[1].ToString("0.####", CultureInfo.InvariantCulture));

                //Now write BC Design, HTab, User HTab parameters
                writer.WriteLine("BC Design=" + HECRAS4p10_File.ToStringCom(BC_Design));
                // Counts and maxima are left out while zero; the use-user-curves flag is always
                // written.
                if (BC_HTab_FreeFlow_Pts != 0)
                    writer.WriteLine("BC HTab FreeFlow Pts= " + BC_HTab_FreeFlow_Pts.ToString("0", CultureInfo.InvariantCulture) + " ");
                if (BC_HTab_Sub_Flow_Curves != 0)
                    writer.WriteLine("BC HTab Sub Flow Curves= " + BC_HTab_Sub_Flow_Curves.ToString("0", CultureInfo.InvariantCulture) + " ");
                if (BC_HTab_Sub_Flow_Pts != 0)
                    writer.WriteLine("BC HTab Sub Flow Pts= " + BC_HTab_Sub_Flow_Pts.ToString("0", CultureInfo.InvariantCulture) + " ");
                if (BC_HTab_HWMax != 0)
                    writer.WriteLine("BC HTab HWMax=" + BC_HTab_HWMax.ToString("0.########", CultureInfo.InvariantCulture));
                if (BC_HTab_TWMax != 0)
                    writer.WriteLine("BC HTab TWMax=" + BC_HTab_TWMax.ToString("0.########", CultureInfo.InvariantCulture));
                if (BC_HTab_MaxFlow != 0)
                    writer.WriteLine("BC HTab MaxFlow=" + BC_HTab_MaxFlow.ToString("0.########", CultureInfo.InvariantCulture));
                writer.WriteLine("BC Use User HTab Curves=" + BC_Use_User_HTab_Curves.ToString("0.########", CultureInfo.InvariantCulture));
                // This holds for the default zero, so the free flow count line is written even
                // with no points; any points follow two per line in 16-character fields.
                if (BC_HTab_FreeFlow_Pts >= 0)
                {
                    writer.WriteLine("BC User HTab FreeFlow(D)= " + BC_User_HTab_FreeFlowD.ToString("0", CultureInfo.InvariantCulture) + " ");
                    for (cnt = 0; cnt < BC_User_HTab_FreeFlowD; cnt += 2)
                    {
                        s = "";
                        for (ii = cnt; ii - cnt <= 1 && ii < BC_User_HTab_FreeFlowD; ii++)
                        {
                            s += Math0D.ToStringPad(BC_User_HTab_FreeFlowA[ii, 0], 14, 0, 16, true);
                            s += Math0D.ToStringPad(BC_User_HTab_FreeFlowA[ii, 1], 14, 0, 16, true);
                        }
                        writer.WriteLine(s);
                    }
                }
                // The number of sub curves written is the HTab count, when user sub curves were read.
                for (ii = 0; BC_User_HTab_Sub_CurveD != null && ii < BC_HTab_Sub_Flow_Curves; ii++)
                {
                    writer.WriteLine("BC User HTab Sub Curve(D)= " + BC_User_HTab_Sub_CurveD[ii].ToString("0", CultureInfo.InvariantCulture) + " ");
                    for (cnt = 0; cnt < BC_User_HTab_Sub_CurveD[ii]; cnt += 2)
                    {
                        s = "";
                        for (jj = cnt; jj - cnt <= 1 && jj < BC_User_HTab_Sub_CurveD[ii]; jj++)
                        {
                            s += Math0D.ToStringPad(BC_User_HTab_Sub_CurveA[ii, jj, 0], 14, 0, 16, true);
                            s += Math0D.ToStringPad(BC_User_HTab_Sub_CurveA[ii, jj, 1], 14, 0, 16, true);
                        }
                        writer.WriteLine(s);
                    }
                }


                // A blank line closes the record before the writer is flushed.
                writer.WriteLine();
                writer.Flush();
            }
            catch { ok = false; }

            return ok;
        }

        /// <summary>
        /// tol serves both as the flatness tolerance and as the minimum gap between low and high
        /// chord at a point.
        /// </summary>
        public string GetDeckLowHighChord(HECRAS4p10_Xsection[] xSections, float tol)
        {
            string sMessage = "";
            bool updnLowFlat = true;
            bool updnHighFlat = true;
            int nUpLow = 0;
            int nUpHigh = 0;
            int nDnLow = 0;
            int nDnHigh = 0;

            // Upstream results go straight into LowChord and HighChord; nUpLow and nUpHigh count
            // the points that contributed.
            if (nNumUp > 0)
            {
                GetDeckLowHighChordAux(UpSta, UpLowChord, UpHighChord, nNumUp, kXsectionUp, xSections, tol,
                    out LowChord, out HighChord, out nUpLow, out nUpHigh, ref updnLowFlat, ref updnHighFlat);
            }
            if (nNumDn > 0)
            {
                float dnLowChord, dnHighChord;
                GetDeckLowHighChordAux(DnSta, DnLowChord, DnHighChord, nNumDn, kXsectionDn, xSections, tol,
                    out dnLowChord, out dnHighChord, out nDnLow, out nDnHigh, ref updnLowFlat, ref updnHighFlat);

                // Low chord takes the downstream value when no upstream point counted, or when
                // both sides counted and downstream is lower; high chord likewise takes the
                // higher. E.g. upstream low 10.2 and downstream low 10.0, both counted, give 10.0.
                LowChord = nUpLow == 0 || (nDnLow > 0 && LowChord > dnLowChord) ? dnLowChord : LowChord;
                HighChord = nUpHigh == 0 || (nDnHigh > 0 && HighChord < dnHighChord) ? dnHighChord : HighChord;
            }

            // The flat flags turn false when accepted chord points differ by more than tol; the
            // message then says the chord is assumed flat, and otherwise notes any points left out
            // of the counts.
            if (!updnLowFlat && !updnHighFlat)
                sMessage += "Low and High Chord are assumed flat. ";
            else if (!updnLowFlat)
                sMessage += "Low Chord is assumed flat. ";
            else if (!updnHighFlat)
                sMessage += "High Chord is assumed flat. ";
            else if (nUpLow < nNumUp || nUpHigh < nNumUp || nDnLow < nNumDn || nDnHigh < nNumDn)
                sMessage += "The Low/High Chord profiles are not considered completely. ";

            // A NaN chord replaces the message instead of extending it, so it takes priority over
            // the notes above.
            if (float.IsNaN(LowChord) && float.IsNaN(HighChord))
                sMessage = "Low and High Chord are not evaluated. ";
            else if (float.IsNaN(LowChord))
                sMessage = "Low Chord is not evaluated. ";
            else if (float.IsNaN(HighChord))
                sMessage = "High Chord is not evaluated. ";

            return sMessage;
        }
        static void GetDeckLowHighChordAux(float[] upDnSta, float[] upDnLowChord, float[] upDnHighChord, int nNumUpDn, int kXsectionUpDn,
            HECRAS4p10_Xsection[] xSections, float tol, out float lowChord, out float highChord, out int nUpDnLow, out int nUpDnHigh,
            ref bool okLowFlat, ref bool okHighFlat)
        {
            nUpDnLow = 0;
            nUpDnHigh = 0;
            // A profile that varies by no more than tol is taken as flat: its first value is the
            // chord and every point counts.
            if (upDnLowChord.Max() - upDnLowChord.Min() <= tol)
            {
                lowChord = upDnLowChord[0];  nUpDnLow = nNumUpDn;
            }
            else
                lowChord = float.NaN;
            if (upDnHighChord.Max() - upDnHighChord.Min() <= tol)
            {
                highChord = upDnHighChord[0];  nUpDnHigh = nNumUpDn;
            }
            else
                highChord = float.NaN;

            // If either chord varies, both are rebuilt from the profile below, and the counters
            // keep adding to any count already set by the flat case.
            if (nUpDnLow == 0 || nUpDnHigh == 0)
            {
                float[] staUpDnNew = upDnSta;
                float[] lowChordNew = upDnLowChord;
                float[] highChordNew = upDnHighChord;
                int nNumUpDnNew = nNumUpDn;
                // With a cross-section on this side, its station list is passed with the deck
                // profile to GetNewProfileWithAddStations, and the returned profile replaces the
                // deck's own.
                if (kXsectionUpDn > -1)
                {   //Add Orig cross-sections's stations (saved in HECRAS4p10_Xsection.StaE)
                    HECRAS4p10_Xsection.GetNewProfileWithAddStations(upDnSta, upDnLowChord, upDnHighChord, nNumUpDn,
                        xSections[kXsectionUpDn].StaE, xSections[kXsectionUpDn].nStaElev, true,
                        out staUpDnNew, out lowChordNew, out highChordNew, out nNumUpDnNew);
                }
                float[] lowChordStaNew = new float[nNumUpDnNew], lowChordZNew = new float[nNumUpDnNew];
                int nNumUpDnLowNew = 0;
                float[] highChordStaNew = new float[nNumUpDnNew], highChordZNew = new float[nNumUpDnNew];
                int nNumUpDnHighNew = 0;

                float zCS;
                bool bLow, bHigh;
                for (int nNew = 0; nNew < nNumUpDnNew; nNew++)
                {
                    bLow = true; bHigh = true;
                    if (kXsectionUpDn > -1)
                    {
                        // Ground elevation at this station; a chord at or below it is left out.
                        zCS = HECRAS4p10_Xsection.GetValueFromSta(staUpDnNew[nNew],
                            xSections[kXsectionUpDn].StaE, xSections[kXsectionUpDn].Elev, xSections[kXsectionUpDn].nStaElev);
                        bLow = lowChordNew[nNew] > zCS;
                        bHigh = highChordNew[nNew] > zCS;
                    }

                    // A point counts only where the low chord lies more than tol below the high
                    // chord and, with a cross-section, its station lies between the
                    // cross-section's first and last station.
                    if (lowChordNew[nNew] + tol < highChordNew[nNew] &&
                        (kXsectionUpDn == -1 || (xSections[kXsectionUpDn].StaE[0] <= staUpDnNew[nNew]
                            && staUpDnNew[nNew] <= xSections[kXsectionUpDn].StaE[xSections[kXsectionUpDn].nStaElev - 1])))
                    {
                        if (bLow)
                        {
                            // Flatness is checked against the previously accepted value, before
                            // lowChord moves to this point.
                            okLowFlat = okLowFlat && (nUpDnLow == 0 || Math.Abs(lowChordNew[nNew] - lowChord) <= tol);
                            lowChord = lowChordNew[nNew];
                            lowChordStaNew[nNumUpDnLowNew] = staUpDnNew[nNew];
                            lowChordZNew[nNumUpDnLowNew] = lowChordNew[nNew];
                            nNumUpDnLowNew++; nUpDnLow++;
                        }
                        if (bHigh)
                        {
                            okHighFlat = okHighFlat && (nUpDnHigh == 0 || Math.Abs(highChordNew[nNew] - highChord) <= tol);
                            highChord = highChordNew[nNew];
                            highChordStaNew[nNumUpDnHighNew] = staUpDnNew[nNew];
                            highChordZNew[nNumUpDnHighNew] = highChordNew[nNew];
                            nNumUpDnHighNew++; nUpDnHigh++;
                        }
                    }
                }
                // The final chords come from HECRAS4p10_Xsection.WeightedAverage over the accepted
                // stations and levels only.
                lowChord = HECRAS4p10_Xsection.WeightedAverage(lowChordStaNew, lowChordZNew, nNumUpDnLowNew);
                highChord = HECRAS4p10_Xsection.WeightedAverage(highChordStaNew, highChordZNew, nNumUpDnHighNew);
            }
        }

        public string GetM11Profile(HECRAS4p10_Xsection[] xSections, bool ok2XS, float tol)
        {
            string sMessage = "";

            // Counts reset, so a side with no cross-section (index -1) ends up empty.
            nStaElevUp = 0;
            nStaElevDn = 0;
            if (kXsectionUp > -1)
                GetM11ProfileAux(UpSta, UpLowChord, nNumUp, xSections[kXsectionUp], tol,
                    out StaUp, out ElevUp, out nStaElevUp);
            if (kXsectionDn > -1)
                GetM11ProfileAux(DnSta, DnLowChord, nNumDn, xSections[kXsectionDn], tol,
                    out StaDn, out ElevDn, out nStaElevDn);
            // A missing side is filled with a copy of the other, so both sides have a profile.
            if (nStaElevUp == 0 && nStaElevDn > 0)
            {
                StaUp = Math1D.Copy(StaDn);
                ElevUp = Math1D.Copy(ElevDn);
                nStaElevUp = nStaElevDn;
            }
            if (nStaElevDn == 0 && nStaElevUp > 0)
            {
                StaDn = Math1D.Copy(StaUp);
                ElevDn = Math1D.Copy(ElevUp);
                nStaElevDn = nStaElevUp;
            }
            // Unless two cross-sections are wanted, CombineProfiles merges both profiles into the
            // upstream arrays and the downstream count drops to zero, which later steps test
            // before using the downstream side.
            if (nStaElevUp > 0 && nStaElevDn > 0 && !ok2XS)
            {
                nStaElevUp = HECRAS4p10_Xsection.CombineProfiles(StaUp, ElevUp, nStaElevUp, StaDn, ElevDn, nStaElevDn, tol, 1,
                    out StaUp, out ElevUp);
                nStaElevDn = 0;
            }
            // Abutments are merged and markers set on whichever profiles remain.
            AddM11Abutment(tol);

            return sMessage;
        }

        static void GetM11ProfileAux(float[] upDnSta, float[] upDnLowChord, int nNumUpDn, HECRAS4p10_Xsection xSection, float tol,
            out float[] staBr, out float[] elevBr, out int nStaElevBr)
        {
            // The bridge profile is a copy of the cross-section's station and elevation arrays and
            // its point count.
            nStaElevBr = xSection.nStaElev;
            staBr = Math1D.Copy(xSection.StaE);
            elevBr = Math1D.Copy(xSection.Elev);
        }

        /// <summary>
        /// Needs StaUp and ElevUp from GetM11Profile, and StaDn and ElevDn whenever nStaElevDn is
        /// positive; abutments with no upstream points are ignored.
        /// </summary>
        public void AddM11Abutment(float tol)
        {
            // kUpLast picks, among abutments with upstream points, the one whose last upstream
            // station is smallest, and kDnLast the one whose first upstream station is largest.
            // E.g. abutments spanning stations 0-20 and 80-100 give kUpLast the first and kDnLast
            // the second.
            int kUpLast = -1, kDnLast = -1;
            for (int nAbut = 0; nAbut < nAbutment; nAbut++)
            {
                int abtFlag = (int)AbutmentParam[nAbut][1];
                if (abtFlag > 0)
                {
                    if (kUpLast == -1)
                    {
                        kUpLast = nAbut; kDnLast = nAbut;
                    }
                    else
                    {
                        int fg = (int)AbutmentParam[kUpLast][1];
                        if (AbutmentUpStaE[nAbut][abtFlag - 1] < AbutmentUpStaE[kUpLast][fg - 1])
                            kUpLast = nAbut;
                        if (AbutmentUpStaE[kDnLast][0] < AbutmentUpStaE[nAbut][0])
                            kDnLast = nAbut;
                    }
                }
            }
            // With a single candidate both indexes match, so its side is chosen by where the
            // deepest ground lies: diff sums, for each side with a minimum found, that point's
            // station minus the abutment's mid-station. E.g. lowest ground at 50 against an
            // abutment over 0-20 gives 50 - 10 = 40 > 0, so it stays only as kUpLast; a negative
            // sum keeps only kDnLast and zero drops both.
            if (kUpLast == kDnLast && kUpLast > -1)
            {  //determine if abutment extends beyond cross-section.  is so, use only one number
                int min1 = Math1D.GetMinIndex(ElevUp), min2 = Math1D.GetMinIndex(ElevDn);
                int flag = (int)AbutmentParam[kUpLast][1], flag2 = (int)AbutmentParam[kUpLast][2];
                if (!(min1 <= -1 && min2 <= -1))
                {
                    float diff = 0;
                    if (min1 > -1) diff = StaUp[min1] - (AbutmentUpStaE[kUpLast][0] + AbutmentUpStaE[kUpLast][flag - 1]) / 2;
                    if (min2 > -1) diff += StaDn[min2] - (AbutmentDnStaE[kUpLast][0] + AbutmentDnStaE[kUpLast][flag2 - 1]) / 2;
                    if (diff > 0) kDnLast = -1;   //an abutment on the down-stream cross-section is sensible
                    else if (diff < 0) kUpLast = -1;
                    else kUpLast = kDnLast = -1;
                }
            }
            // For the low-station abutment: the profile's first station takes the abutment's first
            // elevation when the profile starts earlier, the abutment points follow, and past the
            // abutment's end two points at its last station and the profile's last station get
            // -10000000. At most 1 + flag + 2 points are added.
            if (kUpLast > -1)
            {
                int flag = (int)AbutmentParam[kUpLast][1];
                // Three slots beyond the abutment points allow for the points added before and after them.
                int cnt = flag + 3, ii;
                float[] staNew = new float[cnt], elevNew = new float[cnt];
                cnt = 0;
                if (StaUp[0] < AbutmentUpStaE[kUpLast][0])
                {   //add under the bridge profile
                    staNew[cnt] = StaUp[0];
                    elevNew[cnt] = AbutmentUpElev[kUpLast][0];
                    cnt++;
                }
                for (ii = 0; ii < flag; ii++)
                {   //add the depth in the abutment's section
                    staNew[cnt] = AbutmentUpStaE[kUpLast][ii];
                    elevNew[cnt] = AbutmentUpElev[kUpLast][ii];
                    cnt++;
                }
                if (AbutmentUpStaE[kUpLast][flag - 1] < StaUp[nStaElevUp - 1])
                {
                    staNew[cnt] = AbutmentUpStaE[kUpLast][flag - 1];
                    elevNew[cnt] = -10000000.0f;
                    cnt++;
                    staNew[cnt] = StaUp[nStaElevUp - 1];
                    elevNew[cnt] = -10000000.0f;
                    cnt++;
                }
                // The new points go to CombineProfiles with mode 0 (the merge of the two sides
                // uses 1), and its returned count replaces nStaElevUp.
                nStaElevUp = HECRAS4p10_Xsection.CombineProfiles(StaUp, ElevUp, nStaElevUp, staNew, elevNew, cnt, tol, 0,
                    out StaUp, out ElevUp);
                // The downstream profile gets the same treatment from the abutment's downstream
                // points, sized by AbutmentParam index 2.
                if (nStaElevDn > 0)
                {
                    flag = (int)AbutmentParam[kUpLast][2];
                    cnt = flag + 3; staNew = new float[cnt]; elevNew = new float[cnt];
                    cnt = 0;
                    if (StaDn[0] < AbutmentDnStaE[kUpLast][0])
                    {   //add under the bridge profile
                        staNew[cnt] = StaDn[0];
                        elevNew[cnt] = AbutmentDnElev[kUpLast][0];
                        cnt++;
                    }
                    for (ii = 0; ii < flag; ii++)
                    {   //add the depth in the abutment's section
                        staNew[cnt] = AbutmentDnStaE[kUpLast][ii];
                        elevNew[cnt] = AbutmentDnElev[kUpLast][ii];
                        cnt++;
                    }
                    if (AbutmentDnStaE[kUpLast][flag - 1] < StaDn[nStaElevDn - 1])
                    {
                        staNew[cnt] = AbutmentDnStaE[kUpLast][flag - 1];
                        elevNew[cnt] = -10000000.0f;
                        cnt++;
                        staNew[cnt] = StaDn[nStaElevDn - 1];
                        elevNew[cnt] = -10000000.0f;
                        cnt++;
                    }
                    nStaElevDn = HECRAS4p10_Xsection.CombineProfiles(StaDn, ElevDn, nStaElevDn, staNew, elevNew, cnt, tol, 0,
                        out StaDn, out ElevDn);
                }
            }
            // The mirror case for the high-station abutment: two points at -10000000 up to the
            // abutment's first station, the abutment points, then the profile's last station at
            // the abutment's last elevation.
            if (kDnLast > -1)
            { //add at "down" cross-section to bridge profile
                int flag = (int)AbutmentParam[kDnLast][1];
                int cnt = flag + 3, ii;
                float[] staNew = new float[cnt], elevNew = new float[cnt];
                cnt = 0;
                if (StaUp[0] < AbutmentUpStaE[kDnLast][0])
                {   //add under the bridge profile
                    staNew[cnt] = StaUp[0];
                    elevNew[cnt] = -10000000.0f;
                    cnt++;
                    staNew[cnt] = AbutmentUpStaE[kDnLast][0];
                    elevNew[cnt] = -10000000.0f;
                    cnt++;
                }
                for (ii = 0; ii < flag; ii++)
                {   //add the depth in the abutment's section
                    staNew[cnt] = AbutmentUpStaE[kDnLast][ii];
                    elevNew[cnt] = AbutmentUpElev[kDnLast][ii];
                    cnt++;
                }
                if (AbutmentUpStaE[kDnLast][flag - 1] < StaUp[nStaElevUp - 1])
                {
                    staNew[cnt] = StaUp[nStaElevUp - 1];
                    elevNew[cnt] = AbutmentUpElev[kDnLast][flag - 1];
                    cnt++;
                }
                nStaElevUp = HECRAS4p10_Xsection.CombineProfiles(StaUp, ElevUp, nStaElevUp, staNew, elevNew, cnt, tol, 0,
                    out StaUp, out ElevUp);
                if (nStaElevDn > 0)
                {
                    flag = (int)AbutmentParam[kDnLast][2];
                    cnt = flag + 3; staNew = new float[cnt]; elevNew = new float[cnt];
                    cnt = 0;
                    if (StaDn[0] < AbutmentDnStaE[kDnLast][0])
                    {   //add under the bridge profile
                        staNew[cnt] = StaDn[0];
                        elevNew[cnt] = -10000000.0f;
                        cnt++;
                        staNew[cnt] = AbutmentDnStaE[kDnLast][0];
                        elevNew[cnt] = -10000000.0f;
                        cnt++;
                    }
                    for (ii = 0; ii < flag; ii++)
                    {   //add the depth in the abutment's section
                        staNew[cnt] = AbutmentDnStaE[kDnLast][ii];
                        elevNew[cnt] = AbutmentDnElev[kDnLast][ii];
                        cnt++;
                    }
                    if (AbutmentDnStaE[kDnLast][flag - 1] < StaDn[nStaElevDn - 1])
                    {
                        staNew[cnt] = StaDn[nStaElevDn - 1];
                        elevNew[cnt] = AbutmentDnElev[kDnLast][flag - 1];
                        cnt++;
                    }
                    nStaElevDn = HECRAS4p10_Xsection.CombineProfiles(StaDn, ElevDn, nStaElevDn, staNew, elevNew, cnt, tol, 0,
                        out StaDn, out ElevDn);
                }
            }
            // Markers are recomputed after the merges, since the point counts have changed.
            GetM11BridgeMarkers(StaUp, ElevUp, nStaElevUp, out MarkUp);
            GetM11BridgeMarkers(StaDn, ElevDn, nStaElevDn, out MarkDn);

            // The abutment ends are then tagged: 4 at the last profile index found for the
            // low-station abutment's final station, 5 at the first index found for the
            // high-station abutment's first station; a negative search result leaves the markers
            // unchanged.
            if (kUpLast > -1)
            {
                int flag = (int)AbutmentParam[kUpLast][1];
                int nMarker = Math1D.FindLastIndex(StaUp, AbutmentUpStaE[kUpLast][flag - 1]);
                if (nMarker > -1) MarkUp[nMarker] = 4;
                if (nStaElevDn > 0)
                {
                    flag = (int)AbutmentParam[kUpLast][2];
                    nMarker = Math1D.FindLastIndex(StaDn, AbutmentDnStaE[kUpLast][flag - 1]);
                    if (nMarker > -1) MarkDn[nMarker] = 4;
                }
            }
            if (kDnLast > -1)
            {
                int nMarker = Math1D.FindFirstIndex(StaUp, AbutmentUpStaE[kDnLast][0]);
                if (nMarker > -1) MarkUp[nMarker] = 5;
                if (nStaElevDn > 0)
                {
                    nMarker = Math1D.FindFirstIndex(StaDn, AbutmentDnStaE[kDnLast][0]);
                    if (nMarker > -1) MarkDn[nMarker] = 5;
                }
            }
        }

        public int GetM11BridgeMarkers(float[] Sta, float[] Elev, int nStaElev, out int[] Marks)
        {
            // Marks the first point 1 and the last 3 when there are at least two points, and with
            // three or more marks the lowest unmarked point 2, ties keeping the earliest. E.g.
            // elevations 5, 2, 1, 4 give marks 1, 0, 2, 3. Returns how many points were marked.
            int cnt = 0;
            Marks = new int[nStaElev];
            if (nStaElev > 1)
            {
                Marks[0] = 1; Marks[nStaElev - 1] = 3; cnt += 2;
            }
            if (nStaElev > 2)
            {
                int min = -1;
                for (int ii = 0; ii < nStaElev; ii++)
                {   //find minimum elevation without a marker
                    if (Marks[ii] == 0 && (min == -1 || Elev[ii] < Elev[min])) min = ii;
                }
                if (min != -1) { Marks[min] = 2; cnt++; }
            }

            return cnt;
        }

        public string GetM11PierBp()
        {
            string sMessage = "";
            //Bp based on upstream elevation
            float areaUp = 1;
            if (nStaElevUp > 0)
            {
                sMessage += GetM11PierBp(StaUp, ElevUp, nStaElevUp);
                areaUp = PierBp;
            }
            //Bp based on downstream elevation
            float areaDn;
            areaDn = 1;
            if (nStaElevDn > 0)
            {
                sMessage += GetM11PierBp(StaDn, ElevDn, nStaElevDn);
                areaDn = PierBp;
            }
            // Only ratios below 1 are kept: both below gives the larger, one below gives that one,
            // otherwise 0. E.g. 0.12 upstream and 0.08 downstream give 0.12; 1.3 and 0.08 give
            // 0.08.
            if (areaUp < 1 && areaDn < 1)
                PierBp = areaUp < areaDn ? areaDn : areaUp;
            else if (areaUp < 1) PierBp = areaUp;
            else if (areaDn < 1) PierBp = areaDn;
            else PierBp = 0;

            return sMessage;
        }
        public string GetM11PierBp(float[] Sta, float[] Elev, int nStaElev)
        {
            string sMessage = "";

            // Flow area is taken at LowChord, so GetDeckLowHighChord or ImportFromMIKE11 must have
            // set it first.
            float[] stageFromElev = HECRAS4p10_Xsection.GetParametersFromWaterLevel(Sta, Elev, nStaElev, LowChord);
            float areaTot = stageFromElev[2];  //total flow area
            float totPierWidth = 0;  //total pier area
            // Each pier sits at the mean of its upstream and downstream stations (PierParam index
            // 1 and 3), and zMin is the ground level read there from the profile.
            for (int ii = 0; ii < nPiers; ii++)
            {   //piers perpendicular to the flow
                //First add the pile
                float staCenter = (PierParam[ii][1] + PierParam[ii][3]) / 2;
                float zMin = HECRAS4p10_Xsection.GetValueFromSta(staCenter, Sta, Elev, nStaElev);
                float thsPierWdth = 0;
                int units;
                units = (int)PierParam[ii][2];
                // A single width spans the full height from ground to low chord; several widths
                // form trapezoids between successive elevations, each clamped to ground and low
                // chord. E.g. widths 1 and 1 at elevations 0 and 20, with ground 2 and low chord
                // 8, give (1 + 1) * (8 - 2) / 2 = 6.
                if (units == 1)
                {
                    thsPierWdth = PierUpWidth[ii][0] * (LowChord - zMin);
                }
                else
                {
                    for (int jj = 0; jj < units - 1; jj++)
                    {   //trapezoids
                        float z1 = PierUpElev[ii][jj];
                        if (z1 < zMin) z1 = zMin;
                        else if (z1 > LowChord) z1 = LowChord;
                        float z2 = PierUpElev[ii][jj + 1];
                        if (z2 < zMin) z2 = zMin;
                        else if (z2 > LowChord) z2 = LowChord;
                        thsPierWdth += (PierUpWidth[ii][jj] + PierUpWidth[ii][jj + 1]) * (z2 - z1) / 2;
                    }
                }
                //add the pier
                float width2 = 0;
                // The downstream widths are integrated the same way, using the same zMin from the
                // center station.
                units = (int)PierParam[ii][4];
                if (units == 1)
                {
                    width2 = PierDnWidth[ii][0] * (LowChord - zMin);
                }
                else
                {
                    for (int jj = 0; jj < units - 1; jj++)
                    {   //trapezoids
                        float z1 = PierDnElev[ii][jj];
                        if (z1 < zMin) z1 = zMin;
                        else if (z1 > LowChord) z1 = LowChord;
                        float z2 = PierDnElev[ii][jj + 1];
                        if (z2 < zMin) z2 = zMin;
                        else if (z2 > LowChord) z2 = LowChord;
                        width2 += (PierDnWidth[ii][jj] + PierDnWidth[ii][jj + 1]) * (z2 - z1) / 2;
                    }
                }
                // A pier's area is the mean of its upstream and downstream areas.
                totPierWidth += (thsPierWdth + width2) / 2;
            }
            // A zero or negative flow area yields 0 instead of a division.
            PierBp = areaTot > 0 ? totPierWidth / areaTot : 0;

            return sMessage;
        }

        /// <summary>
        /// fElev scales every MIKE11 length and level; upStreamDist and dnStreamDist are the
        /// distances to Xup and Xdn, whose lengths, profiles, banks and roughness are overwritten
        /// here.
        /// </summary>
        public string ImportFromMIKE11(MIKE11_Bridge BR, float fElev,
                    //descriptors for internal use only
                    float upStreamDist, HECRAS4p10_Xsection Xup, float dnStreamDist, HECRAS4p10_Xsection Xdn)
        {
            string sMessage = "";

            //xz_lowChord profile
            if (BR.nXZResMark > 0)
            {
                // The MIKE11 profile is trimmed to the points from the first marker 1 to the first
                // marker 3, defaulting to the ends when either is missing. E.g. markers
                // 0,1,0,2,0,3,0 keep indexes 1-5, five points.
                nStaElevUp = BR.nXZResMark;
                StaUp = Math1D.ToFloat(BR.aXZResMarkX);
                ElevUp = Math1D.ToFloat(BR.aXZResMarkZ);
                MarkUp = Math1D.Copy(BR.aXZResMarkM);
                int first = Math1D.FindFirstIndex(MarkUp, 1);
                if (first < 0) first = 0;
                int last = Math1D.FindFirstIndex(MarkUp, 3);
                if (last < 0) last = nStaElevUp - 1;
                if (last - first + 1 < nStaElevUp)
                {
                    nStaElevUp = last - first + 1;
                    StaUp = Math1D.Copy(StaUp, first, last);
                    ElevUp = Math1D.Copy(ElevUp, first, last);
                    MarkUp = Math1D.Copy(MarkUp, first, last);
                }
            }

            // The larger of the two MIKE11 blockage values is kept, and a positive one is reported
            // since no piers are created here.
            PierBp = (float)(BR.lossFHWA_PierBp > BR.lossUSBPR_PierBp ? BR.lossFHWA_PierBp : BR.lossUSBPR_PierBp);
            if (PierBp > 0) sMessage += "Waterway blocked (bP) value specified in MIKE11, but no Piers/Piles included in HEC-RAS. ";

            //define "flow" length as that provided by the user, but not authorized to span more than a bridge
            float dStaMin = 0.1f;
            // Flow length is the larger of the waterway and overflow lengths, scaled by fElev and
            // rounded to 3 decimals; a difference above 0.1 between the two is reported.
            float flowL = (float)Math.Round((BR.geoFHW_OneWaterLength > BR.overflowLength ?
                BR.geoFHW_OneWaterLength : BR.overflowLength) * fElev, 3);
            if (Math.Abs(BR.geoFHW_OneWaterLength - BR.overflowLength) > dStaMin)
            {
                sMessage += "Waterway length=" + BR.geoFHW_OneWaterLength.ToString("0.###") + "m differs from Overflow length="
                    + BR.overflowLength.ToString("0.###") + "m. ";
            }
            // totDist2 is the room left after the flow length and a 0.1 margin at each end. E.g.
            // distances 3 and 4 with a flow length of 10 give 7 - 10 - 0.2 < 0, so the flow length
            // becomes 6.8 and totDist2 0.
            float totDist = upStreamDist + dnStreamDist, totDist2 = upStreamDist + dnStreamDist - flowL - 2 * dStaMin;
            if (totDist2 < 0)
            {
                // When the reach is too short, the flow length shrinks to the whole distance minus
                // both margins and never goes below zero. The message shows the reduced length.
                flowL = totDist - 2 * dStaMin;
                if (flowL < 0) flowL = 0;
                sMessage += "Not enough space to allocate the flow length, which was reduced to " + flowL.ToString() + ". ";
                totDist2 = totDist - flowL - 2 * dStaMin;
            }
            // Each side of the crossing gets half the flow length plus the margin, capped at the
            // side's distance less the margin when half the length already fills it, and otherwise
            // at the midpoint between half the length and that distance. E.g. flow length 10 with
            // distances 20 and 30: half is 5, each side 5.1, below the caps 12.5 and 17.5.
            float oneLength = flowL / 2, fract = 0.5f;
            float upFromOne = fract * flowL + dStaMin, dnFromOne = fract * flowL + dStaMin;
            if (oneLength >= upStreamDist) upFromOne = upStreamDist - dStaMin;
            else if (upFromOne > (oneLength + upStreamDist) / 2) upFromOne = (oneLength + upStreamDist) / 2;
            if (oneLength >= dnStreamDist) dnFromOne = dnStreamDist - dStaMin;
            else if (dnFromOne > (oneLength + dnStreamDist) / 2) dnFromOne = (oneLength + dnStreamDist) / 2;
            // If the two shares still fall short of the flow length, the side whose spare room
            // (its distance less its share and the margin) is negative gains the other side's
            // positive spare room, capped at its own shortfall.
            if (upFromOne + dnFromOne < flowL)
            {
                float add2Up = upStreamDist - upFromOne - dStaMin;
                float add2Dn = dnStreamDist - dnFromOne - dStaMin;
                if (add2Up > 0 && add2Dn < 0)
                {
                    if (add2Up > -add2Dn) add2Up = -add2Dn;
                    dnFromOne += add2Up;
                }
                else if (add2Dn > 0 && add2Up < 0)
                {
                    if (add2Dn > -add2Up) add2Dn = -add2Up;
                    upFromOne += add2Dn;
                }
            }
            // Xup's downstream length is its share plus the whole downstream distance, and Xdn's
            // is the downstream distance less its share, in all three entries. Continuing the
            // example, 5.1 + 30 = 35.1 and 30 - 5.1 = 24.9.
            float upStreamDistFromRiver = (float)Math.Round(upFromOne + dnStreamDist, 3);
            Xup.DnLengths = new float[3] { upStreamDistFromRiver, upStreamDistFromRiver, upStreamDistFromRiver };
            float dnStreamDistFromRiver = (float)Math.Round(dnStreamDist - dnFromOne, 3);
            Xdn.DnLengths = new float[3] { dnStreamDistFromRiver, dnStreamDistFromRiver, dnStreamDistFromRiver };

            Xup.nStaElev = nStaElevUp;
            // Coordinates are scaled by fElev and rounded to 3 decimals when copied into Xup,
            // whose banks become its first and last station.
            Xup.StaE = Math1D.RoundD(Math1D.MultFactor(StaUp, fElev), 3);
            Xup.Elev = Math1D.RoundD(Math1D.MultFactor(ElevUp, fElev), 3);
            Xup.StaBank = new float[2] { Xup.StaE[0], Xup.StaE[Xup.nStaElev - 1] };

            // With the slope option the downstream profile is the upstream one lowered by slope
            // times overflow length; StaDn and ElevDn stay unscaled until copied into Xdn.
            if (BR.geoFHW_UseSlope)
            {   //downstream cross-section is shifted down to reflect slope
                nStaElevDn = nStaElevUp;
                StaDn = Math1D.Copy(StaUp);
                ElevDn = Math1D.Copy(ElevUp);
                MarkDn = Math1D.Copy(MarkUp);
                if (BR.geoFHW_Slope != 0)
                {
                    float slope = (float)(BR.geoFHW_Slope * BR.overflowLength);
                    ElevDn = Math1D.AddOffset(ElevDn, -slope);
                }
            }
            else if (BR.nXZResMarkDown > 0)
            {
                // Otherwise the MIKE11 downstream profile is trimmed between its markers exactly
                // as the upstream one.
                nStaElevDn = BR.nXZResMarkDown;
                StaDn = Math1D.ToFloat(BR.aXZResMarkDownX);
                ElevDn = Math1D.ToFloat(BR.aXZResMarkDownZ);
                MarkDn = Math1D.Copy(BR.aXZResMarkDownM);
                int first = Math1D.FindFirstIndex(MarkDn, 1);
                if (first < 0) first = 0;
                int last = Math1D.FindFirstIndex(MarkDn, 3);
                if (last < 0) last = nStaElevDn - 1;
                if (last - first + 1 < nStaElevDn)
                {
                    nStaElevDn = last - first + 1;
                    StaDn = Math1D.Copy(StaDn, first, last);
                    ElevDn = Math1D.Copy(ElevDn, first, last);
                    MarkDn = Math1D.Copy(MarkDn, first, last);
                }
            }
            Xdn.nStaElev = nStaElevDn;
            Xdn.StaE = Math1D.RoundD(Math1D.MultFactor(StaDn, fElev), 3);
            Xdn.Elev = Math1D.RoundD(Math1D.MultFactor(ElevDn, fElev), 3);
            Xdn.StaBank = new float[2] { Xdn.StaE[0], Xdn.StaE[Xdn.nStaElev - 1] };

            // Deck distance is the upstream share minus half the scaled overflow length, replaced
            // by 0.1 when negative; deck width is the scaled overflow length. In the example, 5.1
            // - 0.5 * 10 = 0.1 with width 10.
            BridgeCulvertParam[0] = (float)Math.Round(upFromOne - 0.5 * BR.overflowLength * fElev, 3);
            if (BridgeCulvertParam[0] < 0) BridgeCulvertParam[0] = dStaMin;
            BridgeCulvertParam[1] = (float)Math.Round(BR.overflowLength * fElev, 3);

            // The deck becomes flat, two points per side at the cross-sections' first and last
            // stations, with chords from the MIKE11 submergence bottom and overflow top levels.
            BridgeCulvertParam[4] = 2;
            BridgeCulvertParam[5] = 2;
            LowChord = (float)Math.Round(BR.submergenceLevelBottom * fElev, 3);
            HighChord = (float)Math.Round(BR.overflowLevelTop * fElev, 3);
            nNumUp = (int)BridgeCulvertParam[4];
            UpSta = new float[2] { Xup.StaE[0], Xup.StaE[Xup.nStaElev - 1] };
            UpHighChord = new float[2] { HighChord, HighChord };
            UpLowChord = new float[2] { LowChord, LowChord };
            nNumDn = (int)BridgeCulvertParam[5];
            DnSta = new float[2] { Xdn.StaE[0], Xdn.StaE[Xdn.nStaElev - 1] };
            DnHighChord = Math1D.Copy(UpHighChord);
            DnLowChord = Math1D.Copy(UpLowChord);

            // Roughness defaults to 0.04; a positive USBPR value takes precedence over FHWA, and
            // type 0 takes its reciprocal, so 25 becomes 0.04. Both cross-sections get it at their
            // first and last stations, with MannP left as zeros.
            float mann = 0.04f;
            if (BR.lossUSBPR_ResistValue > 0)
            {
                mann = (float)BR.lossUSBPR_ResistValue;
                if (BR.lossUSBPR_ResistType == 0) mann = 1.0f / mann;
            }
            else if (BR.lossFHWA_ResistValue > 0)
            {
                mann = (float)BR.lossFHWA_ResistValue;
                if (BR.lossFHWA_ResistType == 0) mann = 1.0f / mann;
            }
            Xup.nStaMann = 2;
            Xup.StaM = new float[2] { Xup.StaE[0], Xup.StaE[Xup.nStaElev - 1] };
            Xup.Mann = new float[2] { mann, mann };
            Xup.MannP = new float[Xup.nStaMann];
            Xdn.nStaMann = 2;
            Xdn.StaM = new float[2] { Xdn.StaE[0], Xdn.StaE[Xdn.nStaElev - 1] };
            Xdn.Mann = new float[2] { mann, mann };
            Xdn.MannP = new float[Xdn.nStaMann];

            // Trimmed so that the message carries no trailing space from the joined sentences.
            return sMessage.Trim();
        }
    }
}
