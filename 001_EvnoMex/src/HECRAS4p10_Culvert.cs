/*
 * Holds one culvert crossing from a line-based river geometry file. Read fills the fields from a
 * stream, taking the station from values its caller has already parsed. Write emits the same keyed
 * and fixed-width layout in the same order, so the two must change together. Counts such as
 * nNumUp, nCulverts and nMultBaCulv are shared state: Read and ImportFromMIKE11 set them, and
 * Write, GetDeckLevelWidth, RedefineCenterlines and addUpstreamDistance loop by them. When
 * culverts come from MIKE11_Culvert objects, ImportFromMIKE11 runs once per culvert and the first
 * call also builds a two-point deck; RedefineCenterlines can then re-space every barrel side by
 * side.
 */
using System;
using System.Globalization;
using System.Linq;


namespace EvnoMex
{
    /// <summary>
    /// Fields are public so callers can read and set them directly. The slot arrays get a fixed
    /// capacity of 20 single culverts and 20 multi-barrel groups in the constructor, and the count
    /// fields record how many slots are in use.
    /// </summary>
    public class HECRAS4p10_Culvert
    {
        /// <summary>
        /// Element 0 is the river name that GetIndexUpM11chain compares, ignoring case, when
        /// looking a culvert up by chainage.
        /// </summary>
        public string[] RiverReachNames;

        /// <summary>
        /// Both are taken from index 1 of the value arrays passed to Read. Write emits sStation,
        /// padded to 8 characters, on the first line of the block, so the text form rather than
        /// fStation is what round-trips.
        /// </summary>
        public float fStation;
        public string sStation;
        public string NodeName;
        public string NodePhoto;
        public string Desc;
        /// <summary>
        /// Write always emits this key, even when the value is empty, whereas NodePhoto, Desc and
        /// NodeName are left out when empty.
        /// </summary>
        public string LastEdited;

        /// <summary>
        /// Five integers that follow the Bridge Culvert- key. When writing, a space goes before
        /// each non-negative value from the third one on.
        /// </summary>
        public int[] BridgeCulvertOptions;
        /// <summary>
        /// Fourteen values on the line after the column-title row. Index 4 and index 5 are the
        /// upstream and downstream deck point counts that Read uses to size the six deck arrays,
        /// and ImportFromMIKE11 fills index 0 with the upstream distance and index 1 with the
        /// culvert length.
        /// </summary>
        public float[] BridgeCulvertParam;

        /// <summary>
        /// Number of upstream deck points; UpSta, UpHighChord and UpLowChord are parallel arrays of
        /// this length.
        /// </summary>
        int nNumUp;
        public float[] UpSta;
        public float[] UpHighChord;
        public float[] UpLowChord;

        /// <summary>
        /// Number of downstream deck points; DnSta, DnHighChord and DnLowChord are parallel arrays
        /// of this length.
        /// </summary>
        int nNumDn;
        public float[] DnSta;
        public float[] DnHighChord;
        public float[] DnLowChord;

        /// <summary>
        /// BrCoef (12 values) and WSPro (24 values) are written only when their elements are not
        /// all equal, so the all-zero defaults produce no line.
        /// </summary>
        public float[] BrCoef;
        public float[] WSPro;

        /// <summary>
        /// Number of single-barrel culverts in use. CulvertParam and the three CulvertBottom arrays
        /// share this index. Each CulvertParam row is 16 text fields kept as strings, so they are
        /// written back as read; ParseCulvertParam turns them into typed values.
        /// </summary>
        public int nCulverts;
        public string[][] CulvertParam;
        /// <summary>
        /// Depth and Blocked start as NaN, meaning "not given". Write emits them only when they are
        /// greater than zero, and NaN fails that test.
        /// </summary>
        public float[] CulvertBottom_n;
        public float[] CulvertBottom_Depth;
        public float[] CulvertBottom_Blocked;

        /// <summary>
        /// Multi-barrel groups in use. Each MultBaCulvParam row has 15 text fields with the barrel
        /// count at index 11. MultBaCulvSta holds twice that many stations, interleaved as upstream
        /// then downstream centreline for each barrel.
        /// </summary>
        public int nMultBaCulv;
        public string[][] MultBaCulvParam;
        public float[][] MultBaCulvSta;
        public float[] MultBaCulvBottom_n;
        public float[] MultBaCulvBottom_Depth;
        public float[] MultBaCulvBottom_Blocked;

        /// <summary>
        /// Upstream station/elevation pairs and station/Manning pairs, each counted by its own
        /// private field; BrUpStaB holds the two bank stations. The downstream set below mirrors
        /// this layout.
        /// </summary>
        int nBrUp;
        public float[] BrUpStaE;
        public float[] BrUpElev;
        int nBrUpMann;
        public float[] BrUpStaM;
        public float[] BrUpMann;
        public float[] BrUpStaB;
        int nBrDn;
        public float[] BrDnStaE;
        public float[] BrDnElev;
        int nBrDnMann;
        public float[] BrDnStaM;
        public float[] BrDnMann;
        public float[] BrDnStaB;

        /// <summary>
        /// BC_Design holds the 11 values after the required BC Design key. The HTab fields after it
        /// are optional keys and keep their zero or null defaults when absent from the file.
        /// </summary>
        public float[] BC_Design;
        public int BC_HTab_FreeFlow_Pts;
        public int BC_HTab_Sub_Flow_Curves;
        public int BC_HTab_Sub_Flow_Pts;
        public float BC_HTab_HWMax;
        public float BC_HTab_TWMax;
        public float BC_HTab_MaxFlow;
        public float BC_Use_User_HTab_Curves;
        public int BC_User_HTab_FreeFlowD;
        /// <summary>
        /// User free-flow table stored as [point, 2] pairs, sized by BC_User_HTab_FreeFlowD when
        /// read.
        /// </summary>
        public double[,] BC_User_HTab_FreeFlowA;
        public int[] BC_User_HTab_Sub_CurveD;
        /// <summary>
        /// Submerged curves stored as [curve, point, 2]. BC_User_HTab_Sub_CurveD holds each curve's
        /// own pair count, which only fills the leading rows of a slice that is
        /// BC_HTab_Sub_Flow_Pts long.
        /// </summary>
        public double[,,] BC_User_HTab_Sub_CurveA;

        public int kRiverReaches;
        public int kXsectionUp, kXsectionDn;// --> a culvert is located between these nodes (for HEC-RAS)
        //The next two parameters are for the connection between MIKE 11 and HEC-RAS:
        public double Chainage;//this chainage variable refers to the keyword "Culvert checkpointing ends at" of an MIKE11 netwok-table-file (*.nwk11)
        public double ChainageFromGIS_CutLine;//this chainage variable refers to the chainage as it is recognized in the culvert data-table-file (*.xlsx)
        /// <summary>
        /// Filled only by GetDeckLevelWidth and null until then; DeckWidth[i] belongs to
        /// DeckLevel[i].
        /// </summary>
        public float[] DeckLevel, DeckWidth;


        /// <summary>
        /// Builds an empty culvert: counts are zero, variable-length arrays are null, and
        /// fixed-size blocks are allocated so that Read can use their lengths and Write can run on
        /// an object that was only imported.
        /// </summary>
        public HECRAS4p10_Culvert(string[] riverReachNames0, int kRiverReaches0, int kXsections0)
        {
            RiverReachNames = riverReachNames0;

            // Text fields start as empty strings rather than null because Write tests their
            // Length.
            fStation = 0;
            sStation = "";
            NodeName = "";
            NodePhoto = "";
            Desc = "";
            LastEdited = "";

            // Allocated at full length because Read passes BridgeCulvertOptions.Length and
            // BridgeCulvertParam.Length as the number of values to read.
            BridgeCulvertOptions = new int[5];
            BridgeCulvertParam = new float[14];
            // Write emits a column-title row whose WeirC and MaxSubmerge columns fall on index 2
            // and index 8. The MinLoCord and MaxHiCord columns, index 6 and index 7, start as NaN.
            // Read replaces the whole array.
            BridgeCulvertParam[2] = 2.6f;
            BridgeCulvertParam[3] = 0;
            BridgeCulvertParam[6] = float.NaN;
            BridgeCulvertParam[7] = float.NaN;
            BridgeCulvertParam[8] = 0.95f;
            BridgeCulvertParam[9] = 0;

            // Deck and section arrays stay null until Read or ImportFromMIKE11 sizes them. Write
            // reaches them only through loops bounded by counts that are 0 here, so a fresh object
            // writes no deck rows.
            nNumUp = 0;
            UpSta = null;
            UpHighChord = null;
            UpLowChord = null;

            nNumDn = 0;
            DnSta = null;
            DnHighChord = null;
            DnLowChord = null;

            // These must exist before Write, whose Max and Min calls throw on a null array. Read
            // also passes their lengths as value counts.
            BrCoef = new float[12];
            WSPro = new float[24];

            nCulverts = 0;
            // Twenty slots per kind; the row arrays inside are created only when a culvert is read
            // or imported into that slot.
            CulvertParam = new string[20][];
            CulvertBottom_n = new float[20];
            CulvertBottom_Depth = Math1D.Uniform(20, float.NaN);
            CulvertBottom_Blocked = Math1D.Uniform(20, float.NaN);

            nMultBaCulv = 0;
            MultBaCulvParam = new string[20][];
            MultBaCulvSta = new float[20][];
            MultBaCulvBottom_n = new float[20];
            MultBaCulvBottom_Depth = Math1D.Uniform(20, float.NaN);
            MultBaCulvBottom_Blocked = Math1D.Uniform(20, float.NaN);

            nBrUp = 0;
            BrUpStaE = null;
            BrUpElev = null;
            nBrUpMann = 0;
            BrUpStaM = null;
            BrUpMann = null;
            // The bank arrays are allocated at length 2 because Read uses their Length as the
            // count of bank stations to read.
            BrUpStaB = new float[2];

            nBrDn = 0;
            BrDnStaE = null;
            BrDnElev = null;
            nBrDnMann = 0;
            BrDnStaM = null;
            BrDnMann = null;
            BrDnStaB = new float[2];

            // Length 11 is the count Read requests after BC Design=.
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
            // The cross-section index passed in becomes the upstream neighbour, and the downstream
            // index starts as -1.
            kXsectionUp = kXsections0;
            kXsectionDn = -1;

            // NaN until a caller assigns a chainage; GetIndexUpM11chain compares Chainage within a
            // tolerance.
            Chainage = float.NaN;
            ChainageFromGIS_CutLine = float.NaN;
            DeckLevel = null;
            DeckWidth = null;
        }//constructor

        /// <summary>
        /// Parses this culvert's block from reader in the key order Write produces and returns the
        /// message text gathered in msgS. sValues and fValues bring in the station at index 1 and
        /// are afterwards reused as output buffers. The first failed required read returns at once,
        /// leaving later fields at their defaults. Any exception is caught and noted in the
        /// returned text instead of propagating.
        /// </summary>
        public string Read(System.IO.StreamReader reader,
            string[] sValues, float[] fValues, ref long bytesCount)
        {
            string msgS = "";

            fStation = fValues[1];
            sStation = sValues[1];

            int[] iValues;

            // Passed to every helper so their messages identify this culvert by its station.
            string labelForErrors = "Culvert at Station=" + sStation;

            string EndS;
            string CurLine = "";
            bool bLabel = false;
            int i, j, k, l;
            bool doOnce;
            try
            {
                // These four keys are optional but are only recognised in this order. Each branch
                // re-scans only after handling its own key, so a key that turns up after a later
                // one has been handled is not picked up.
                string[] sLabels = new string[] { "Node Photo", "BEGIN DESCRIPTION:", "Node Name", "Node Last Edited Time" };
                bool[] bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                if (bLabels[0])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[0] + "=",
                        ref EndS, bLabels[0], ref CurLine, ref bLabel, 1, out sValues, ref msgS, ref bytesCount))
                        return msgS;
                    NodePhoto = sValues[0];
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                }
                if (bLabels[1])
                {
                    // The description body is copied line by line until a line equal to END
                    // DESCRIPTION:, ignoring case, and lines after the first are joined with the
                    // platform newline. If the stream ends first, ReadLine returns null, the
                    // comparison throws, and the catch reports the culvert as incomplete.
                    CurLine = reader.ReadLine();
                    while (!CurLine.Equals("END DESCRIPTION:", StringComparison.OrdinalIgnoreCase))
                    {
                        if (Desc.Length > 0) Desc += System.Environment.NewLine;
                        Desc += CurLine;
                        CurLine = reader.ReadLine();
                    }
                    // The END DESCRIPTION: line was consumed directly rather than through the
                    // helper, so bLabel is cleared before the next scan.
                    bLabel = false;
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                }
                if (bLabels[2])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[2] + "=",
                        ref EndS, bLabels[2], ref CurLine, ref bLabel, 1, out sValues, ref msgS, ref bytesCount))
                        return msgS;
                    NodeName = sValues[0];
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                }
                if (bLabels[3])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[3] + "=",
                        ref EndS, bLabels[3], ref CurLine, ref bLabel, 1, out sValues, ref msgS, ref bytesCount))
                        return msgS;
                    LastEdited = sValues[0];
                }

                // Required: the five integer options after Bridge Culvert-.
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, "Bridge Culvert-",
                    ref EndS, false, ref CurLine, ref bLabel, BridgeCulvertOptions.Length, out sValues, out BridgeCulvertOptions, ref msgS, ref bytesCount))
                    return msgS;
                // Discards the column-title row that Write emits as Deck Dist Width WeirC …, so
                // the next read sees the numeric row.
                CurLine = reader.ReadLine();

                // With an empty label, the 14 deck parameters are read as a bare comma-separated
                // row. Index 4 and index 5 then give the point counts that size the deck arrays
                // below, so this row must be read before them.
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, "",
                    ref EndS, false, ref CurLine, ref bLabel, BridgeCulvertParam.Length, out sValues, out BridgeCulvertParam, ref msgS, ref bytesCount))
                    return msgS;
                // Deck rows are fixed-width: 8-character fields, at most 10 per line, and each
                // array starts on a new line. For 23 points the loop reads lines of 10, 10 and 3
                // values; only at i = 20 is i + 10 >= 23, so MaxValuesPerLine drops to 23 - 20. A
                // count of 0 gives an empty array and reads no line.
                nNumUp = (int)BridgeCulvertParam[4];
                UpSta = new float[nNumUp];
                int MaxValuesPerLine = 10, ii;
                for (i = 0; i < nNumUp; i += 10)
                {
                    if (i + 10 >= nNumUp) MaxValuesPerLine = nNumUp - i;
                    if (!HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 8, MaxValuesPerLine,
                        ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount))
                        return msgS;
                    for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j++)
                        UpSta[ii] = fValues[j];
                }

                // MaxValuesPerLine is reset to 10 before every array because the shrink on the
                // last line of the previous array is never undone. High-chord rows follow the
                // station rows directly.
                UpHighChord = new float[nNumUp];
                MaxValuesPerLine = 10;
                for (i = 0; i < nNumUp; i += 10)
                {
                    if (i + 10 >= nNumUp) MaxValuesPerLine = nNumUp - i;
                    if (!HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 8, MaxValuesPerLine,
                        ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount))
                        return msgS;
                    for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j++)
                        UpHighChord[ii] = fValues[j];
                }

                // Low-chord rows come third, in the same 10-per-line layout.
                UpLowChord = new float[nNumUp];
                MaxValuesPerLine = 10;
                for (i = 0; i < nNumUp; i += 10)
                {
                    if (i + 10 >= nNumUp) MaxValuesPerLine = nNumUp - i;
                    if (!HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 8, MaxValuesPerLine,
                       ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount))
                        return msgS;
                    for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j++)
                        UpLowChord[ii] = fValues[j];
                }

                // The downstream count comes from index 5, and the three downstream arrays repeat
                // the upstream layout in the same order.
                nNumDn = (int)BridgeCulvertParam[5];
                DnSta = new float[nNumDn];
                MaxValuesPerLine = 10;
                for (i = 0; i < nNumDn; i += 10)
                {
                    if (i + 10 >= nNumDn) MaxValuesPerLine = nNumDn - i;
                    if (!HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 8, MaxValuesPerLine,
                        ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount))
                        return msgS;
                    for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j++)
                        DnSta[ii] = fValues[j];
                }

                DnHighChord = new float[nNumDn];
                MaxValuesPerLine = 10;
                for (i = 0; i < nNumDn; i += 10)
                {
                    if (i + 10 >= nNumDn) MaxValuesPerLine = nNumDn - i;
                    if (!HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 8, MaxValuesPerLine,
                        ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount))
                        return msgS;
                    for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j++)
                        DnHighChord[ii] = fValues[j];
                }

                DnLowChord = new float[nNumDn];
                MaxValuesPerLine = 10;
                for (i = 0; i < nNumDn; i += 10)
                {
                    if (i + 10 >= nNumDn) MaxValuesPerLine = nNumDn - i;
                    if (!HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 8, MaxValuesPerLine,
                        ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount))
                        return msgS;
                    for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j++)
                        DnLowChord[ii] = fValues[j];
                }

                // These keys may appear in any order and may repeat; the loop keeps scanning until
                // a line matches none of them. Each Culvert or Multiple Barrel Culv key takes the
                // next free slot, and its count is incremented only after all of its lines were
                // read, so an early return does not count a partial entry.
                sLabels = new string[] { "BR Coef", "WSPro", "Culvert", "Multiple Barrel Culv" };
                doOnce = true;
                while (doOnce)
                {

                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                    if (bLabels[0])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[0] + "=",
                            ref EndS, bLabels[0], ref CurLine, ref bLabel, BrCoef.Length, out sValues, out BrCoef, ref msgS, ref bytesCount))
                            return msgS;
                    }
                    else if (bLabels[1])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[1] + "=",
                            ref EndS, bLabels[1], ref CurLine, ref bLabel, WSPro.Length, out sValues, out WSPro, ref msgS, ref bytesCount))
                            return msgS;
                    }
                    else if (bLabels[2])
                    {
                        // The 16 fields are stored as text without parsing; ParseCulvertParam
                        // interprets them later.
                        CulvertParam[nCulverts] = new string[16];
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[2] + "=",
                            ref EndS, bLabels[2], ref CurLine, ref bLabel, CulvertParam[nCulverts].Length, out CulvertParam[nCulverts], ref msgS, ref bytesCount))
                            return msgS;

                        // A Culvert Bottom n= line is required right after each Culvert= row. The
                        // two keys after it are optional but are recognised only in the order
                        // Depth then Blocked, and a missing one keeps its NaN default.
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, "Culvert Bottom n=",
                            ref EndS, false, ref CurLine, ref bLabel, 1, out sValues, out fValues, ref msgS, ref bytesCount))
                            return msgS;
                        CulvertBottom_n[nCulverts] = fValues[0];

                        string[] sLabels2 = new string[] { "Culvert Bottom Depth", "Culvert Depth Blocked" };
                        bool[] bLabels2 = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels2, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                        if (bLabels2[0])
                        {
                            if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels2[0] + "=",
                                ref EndS, bLabels2[0], ref CurLine, ref bLabel, 1, out sValues, out fValues, ref msgS, ref bytesCount))
                                return msgS;
                            CulvertBottom_Depth[nCulverts] = fValues[0];
                            bLabels2 = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels2, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                        }
                        if (bLabels2[1])
                        {
                            if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels2[1] + "=",
                                ref EndS, bLabels2[1], ref CurLine, ref bLabel, 1, out sValues, out fValues, ref msgS, ref bytesCount))
                                return msgS;
                            CulvertBottom_Blocked[nCulverts] = fValues[0];
                        }

                        nCulverts++;
                    }
                    else if (bLabels[3])
                    {
                        // 15 fields for a multi-barrel group. Field 11 is the barrel count and is
                        // parsed with int.Parse, so a non-integer there throws and the catch ends
                        // the read.
                        MultBaCulvParam[nMultBaCulv] = new string[15];

                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[3] + "=",
                            ref EndS, bLabels[3], ref CurLine, ref bLabel, MultBaCulvParam[nMultBaCulv].Length, out MultBaCulvParam[nMultBaCulv], ref msgS, ref bytesCount))
                            return msgS;

                        // Each barrel contributes an upstream and a downstream centreline station.
                        // Three barrels mean 6 values on one line; six barrels mean 12 values,
                        // split into lines of 10 and 2.
                        int npts = int.Parse(MultBaCulvParam[nMultBaCulv][11]) * 2;
                        MultBaCulvSta[nMultBaCulv] = new float[npts];

                        MaxValuesPerLine = 10;
                        for (i = 0; i < npts; i += 10)
                        {
                            if (i + 10 >= npts) MaxValuesPerLine = npts - i;
                            if (!HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 8, MaxValuesPerLine,
                                ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount))
                                return msgS;
                            for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j++)
                                MultBaCulvSta[nMultBaCulv][ii] = fValues[j];
                        }

                        // The same required n line and optional Depth/Blocked pair as for a single
                        // culvert, stored in the MultBaCulv arrays at this group's slot.
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, "Culvert Bottom n=",
                            ref EndS, false, ref CurLine, ref bLabel, 1, out sValues, out fValues, ref msgS, ref bytesCount))
                            return msgS;
                        MultBaCulvBottom_n[nMultBaCulv] = fValues[0];

                        string[] sLabels2 = new string[] { "Culvert Bottom Depth", "Culvert Depth Blocked" };
                        bool[] bLabels2 = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels2, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                        if (bLabels2[0])
                        {
                            if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels2[0] + "=",
                                ref EndS, bLabels2[0], ref CurLine, ref bLabel, 1, out sValues, out fValues, ref msgS, ref bytesCount))
                                return msgS;
                            MultBaCulvBottom_Depth[nMultBaCulv] = fValues[0];
                            bLabels2 = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels2, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                        }
                        if (bLabels2[1])
                        {
                            if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels2[1] + "=",
                                ref EndS, bLabels2[1], ref CurLine, ref bLabel, 1, out sValues, out fValues, ref msgS, ref bytesCount))
                                return msgS;
                            MultBaCulvBottom_Blocked[nMultBaCulv] = fValues[0];
                        }

                        nMultBaCulv++;
                    }
                    else
                        doOnce = false;
                }

                // Upstream section keys, again in any order and repeatable until a line matches
                // none of them.
                sLabels = new string[] { "BR U #Sta/Elev", "BR U #Mann", "BR U Banks" };
                doOnce = true;
                while (doOnce)
                {
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                    if (bLabels[0])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[0] + "=",
                            ref EndS, bLabels[0], ref CurLine, ref bLabel, 1, out sValues, out iValues, ref msgS, ref bytesCount))
                            return msgS;
                        // Pairs are laid out as station then value, five pairs (10 fields of 8
                        // characters) per line. For 7 points the first line gives 10 values; at i
                        // = 5 the test 5 + 4 >= 7 shrinks the read to (7 - 5) * 2 = 4 values, and
                        // the copy loop advances ii once per pair.
                        nBrUp = iValues[0];
                        BrUpStaE = new float[nBrUp];
                        BrUpElev = new float[nBrUp];
                        MaxValuesPerLine = 10;
                        for (i = 0; i < nBrUp; i += 5)
                        {
                            if (i + 4 >= nBrUp) MaxValuesPerLine = (nBrUp - i) * 2;
                            HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 8, MaxValuesPerLine,
                                ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount);
                            for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j += 2)
                            {
                                BrUpStaE[ii] = fValues[j];
                                BrUpElev[ii] = fValues[j + 1];
                            }
                        }
                    }
                    else if (bLabels[1])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[1] + "=",
                            ref EndS, bLabels[1], ref CurLine, ref bLabel, 1, out sValues, out iValues, ref msgS, ref bytesCount))
                            return msgS;
                        // Station/Manning's n pairs use the same five-pairs-per-line layout as the
                        // station/elevation block.
                        nBrUpMann = iValues[0];
                        BrUpStaM = new float[nBrUpMann];
                        BrUpMann = new float[nBrUpMann];
                        MaxValuesPerLine = 10;
                        for (i = 0; i < nBrUpMann; i += 5)
                        {
                            if (i + 4 >= nBrUpMann) MaxValuesPerLine = (nBrUpMann - i) * 2;
                            HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 8, MaxValuesPerLine,
                                ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount);
                            for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j += 2)
                            {
                                BrUpStaM[ii] = fValues[j];
                                BrUpMann[ii] = fValues[j + 1];
                            }
                        }
                    }
                    else if (bLabels[2])
                    {
                        // Exactly two bank stations on one line.
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[2] + "=",
                            ref EndS, bLabels[2], ref CurLine, ref bLabel, BrUpStaB.Length, out sValues, out BrUpStaB, ref msgS, ref bytesCount))
                            return msgS;
                    }
                    else
                        doOnce = false;
                }

                // Downstream counterpart of the loop above, with the same keys, layouts and
                // line-count rule.
                sLabels = new string[] { "BR D #Sta/Elev", "BR D #Mann", "BR D Banks" };
                doOnce = true;
                while (doOnce)
                {
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                    if (bLabels[0])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[0] + "=",
                            ref EndS, bLabels[0], ref CurLine, ref bLabel, 1, out sValues, out iValues, ref msgS, ref bytesCount))
                            return msgS;
                        nBrDn = iValues[0];
                        BrDnStaE = new float[nBrDn];
                        BrDnElev = new float[nBrDn];
                        MaxValuesPerLine = 10;
                        for (i = 0; i < nBrDn; i += 5)
                        {
                            if (i + 4 >= nBrDn) MaxValuesPerLine = (nBrDn - i) * 2;
                            HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 8, MaxValuesPerLine,
                                ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount);
                            for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j += 2)
                            {
                                BrDnStaE[ii] = fValues[j];
                                BrDnElev[ii] = fValues[j + 1];
                            }
                        }
                    }
                    else if (bLabels[1])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[1] + "=",
                            ref EndS, bLabels[1], ref CurLine, ref bLabel, 1, out sValues, out iValues, ref msgS, ref bytesCount))
                            return msgS;
                        nBrDnMann = iValues[0];
                        BrDnStaM = new float[nBrDnMann];
                        BrDnMann = new float[nBrDnMann];
                        MaxValuesPerLine = 10;
                        for (i = 0; i < nBrDnMann; i += 5)
                        {
                            if (i + 4 >= nBrDnMann) MaxValuesPerLine = (nBrDnMann - i) * 2;
                            HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 8, MaxValuesPerLine,
                                ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount);
                            for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j += 2)
                            {
                                BrDnStaM[ii] = fValues[j];
                                BrDnMann[ii] = fValues[j + 1];
                            }
                        }

                    }
                    else if (bLabels[2])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[2] + "=",
                            ref EndS, bLabels[2], ref CurLine, ref bLabel, BrDnStaB.Length, out sValues, out BrDnStaB, ref msgS, ref bytesCount))
                            return msgS;
                    }
                    else
                        doOnce = false;
                }

                // Required: the 11 design values. This key ends the free-order part of the block.
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, "BC Design=",
                    ref EndS, false, ref CurLine, ref bLabel, BC_Design.Length, out sValues, out BC_Design, ref msgS, ref bytesCount))
                    return msgS;

                // The HTab keys are all optional but, like the node keys at the top, are
                // recognised only in this list order, because each branch re-scans only after
                // handling its own key. Sub Flow Curves and Sub Flow Pts must come before the Sub
                // Curve(D) blocks because they size that table.
                sLabels = new string[] { "BC HTab FreeFlow Pts", "BC HTab Sub Flow Curves", "BC HTab Sub Flow Pts",
                    "BC HTab HWMax", "BC HTab TWMax", "BC HTab MaxFlow", "BC Use User HTab Curves",
                    "BC User HTab FreeFlow(D)", "BC User HTab Sub Curve(D)"
                };
                bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                if (bLabels[0])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[0] + "=",
                        ref EndS, bLabels[0], ref CurLine, ref bLabel, 1, out sValues, out iValues, ref msgS, ref bytesCount))
                        return msgS;
                    BC_HTab_FreeFlow_Pts = iValues[0];
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                }
                if (bLabels[1])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[1] + "=",
                        ref EndS, bLabels[1], ref CurLine, ref bLabel, 1, out sValues, out iValues, ref msgS, ref bytesCount))
                        return msgS;
                    BC_HTab_Sub_Flow_Curves = iValues[0];
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                }
                if (bLabels[2])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[2] + "=",
                        ref EndS, bLabels[2], ref CurLine, ref bLabel, 1, out sValues, out iValues, ref msgS, ref bytesCount))
                        return msgS;
                    BC_HTab_Sub_Flow_Pts = iValues[0];
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                }
                if (bLabels[3])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[3] + "=",
                        ref EndS, bLabels[3], ref CurLine, ref bLabel, 1, out sValues, out fValues, ref msgS, ref bytesCount))
                        return msgS;
                    BC_HTab_HWMax = fValues[0];
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                }
                if (bLabels[4])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[4] + "=",
                        ref EndS, bLabels[4], ref CurLine, ref bLabel, 1, out sValues, out fValues, ref msgS, ref bytesCount))
                        return msgS;
                    BC_HTab_TWMax = fValues[0];
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                }
                if (bLabels[5])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[5] + "=",
                        ref EndS, bLabels[5], ref CurLine, ref bLabel, 1, out sValues, out fValues, ref msgS, ref bytesCount))
                        return msgS;
                    BC_HTab_MaxFlow = fValues[0];
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                }
                if (bLabels[6])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[6] + "=",
                        ref EndS, bLabels[6], ref CurLine, ref bLabel, 1, out sValues, out fValues, ref msgS, ref bytesCount))
                        return msgS;
                    // Read as a float and kept as one, which is why Write formats it with a
                    // decimal pattern.
                    BC_Use_User_HTab_Curves = fValues[0];
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                }
                if (bLabels[7])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[7] + "=",
                        ref EndS, bLabels[7], ref CurLine, ref bLabel, 1, out sValues, out iValues, ref msgS, ref bytesCount))
                        return msgS;
                    // The count is of (x, y) pairs stored as doubles, two pairs per line in
                    // 16-character fields. For 5 pairs, i = 0 and i = 2 each read 4 values; at i =
                    // 4 the test 4 + 2 >= 5 shrinks the read to (5 - 4) * 2 = 2 values.
                    BC_User_HTab_FreeFlowD = iValues[0];
                    BC_User_HTab_FreeFlowA = new double[BC_User_HTab_FreeFlowD, 2];
                    MaxValuesPerLine = 4;
                    for (i = 0; i < BC_User_HTab_FreeFlowD; i += 2)
                    {
                        if (i + 2 >= BC_User_HTab_FreeFlowD)
                            MaxValuesPerLine = (BC_User_HTab_FreeFlowD - i) * 2;
                        HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 16, MaxValuesPerLine,
                            ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount);
                        for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j += 2)
                        {
                            BC_User_HTab_FreeFlowA[ii, 0] = fValues[j];
                            BC_User_HTab_FreeFlowA[ii, 1] = fValues[j + 1];
                        }
                    }
                    bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                }
                if (bLabels[8])
                {
                    // One Sub Curve(D) key is read per curve, exactly BC_HTab_Sub_Flow_Curves
                    // times. The first pass uses the match found above, and each later pass relies
                    // on the re-scan at the end of the loop body. Each curve's own count goes into
                    // BC_User_HTab_Sub_CurveD, and its pairs fill that curve's slice from row 0.
                    BC_User_HTab_Sub_CurveD = new int[BC_HTab_Sub_Flow_Curves];
                    BC_User_HTab_Sub_CurveA = new double[BC_HTab_Sub_Flow_Curves, BC_HTab_Sub_Flow_Pts, 2];
                    for (l = 0; l < BC_HTab_Sub_Flow_Curves; l++)
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, labelForErrors, sLabels[8] + "=",
                            ref EndS, bLabels[8], ref CurLine, ref bLabel, 1, out sValues, out iValues, ref msgS, ref bytesCount))
                            return msgS;
                        BC_User_HTab_Sub_CurveD[l] = iValues[0];
                        MaxValuesPerLine = 4;
                        for (i = 0; i < BC_User_HTab_Sub_CurveD[l]; i += 2)
                        {
                            if (i + 2 >= BC_User_HTab_Sub_CurveD[l])
                                MaxValuesPerLine = (BC_User_HTab_Sub_CurveD[l] - i) * 2;

                            HECRAS4p10_File.ReadValuesFx(reader, labelForErrors, 16, MaxValuesPerLine,
                                ref bLabel, out sValues, out fValues, ref msgS, ref bytesCount);
                            for (ii = i, j = 0; j < MaxValuesPerLine; ii++, j += 2)
                            {
                                BC_User_HTab_Sub_CurveA[l, ii, 0] = fValues[j];
                                BC_User_HTab_Sub_CurveA[l, ii, 1] = fValues[j + 1];
                            }
                        }
                        bLabels = HECRAS4p10_File.ReadStringAfterEq(reader, sLabels, out EndS, ref CurLine, ref bLabel, ref bytesCount);
                    }
                }

            }
            catch (Exception exc)
            {
                // Any exception lands here, including a parse failure or a 21st culvert of one
                // kind running past the 20 slots. Fields read so far stay filled, and the returned
                // text says the read was incomplete.
                msgS += System.Environment.NewLine + "  Error while reading the file. " + exc.Message + " => Culvert parameters not read completely.";
            }
            // Reached both on normal completion and after a caught exception.
            return msgS;
        }//read

        /// <summary>
        /// Emits the block in the order Read expects. It returns false if any exception occurs, and
        /// by then part of the block may already be in the writer. Counts, not array lengths,
        /// decide how many deck, culvert and section values are written.
        /// </summary>
        public bool Write(System.IO.StreamWriter writer)
        {
            // Stays true unless the catch runs.
            bool success = true;
            try
            {
                // The first line carries the station padded to 8 characters. Read takes the
                // station from values passed to it rather than reading this line.
                writer.WriteLine("Type RM Length L Ch R = 2 ," + sStation.PadRight(8) + ",,,");

                string sVal;
                int ii, i, j, k;
                float[] fValues;

                // Optional node keys are skipped when empty. Last Edited is always written, so an
                // empty value yields a bare key.
                if (NodePhoto.Length > 0) writer.WriteLine("Node Photo=" + NodePhoto);
                if (Desc.Length > 0)
                {
                    writer.WriteLine("BEGIN DESCRIPTION:");
                    writer.WriteLine(Desc);
                    writer.WriteLine("END DESCRIPTION:");
                }
                if (NodeName.Length > 0) writer.WriteLine("Node Name=" + NodeName);
                writer.WriteLine("Node Last Edited Time=" + LastEdited);

                // A space goes before each non-negative option from the third on, and one more
                // trails the line. For example, {0, 0, 1, 0, -1} becomes "Bridge Culvert-0,0, 1,
                // 0,-1 ".
                sVal = "Bridge Culvert-";
                for (j = 0; j < BridgeCulvertOptions.Length; j++)
                {
                    if (j > 1 && BridgeCulvertOptions[j] >= 0) sVal += " ";
                    sVal += BridgeCulvertOptions[j].ToString("0", CultureInfo.InvariantCulture);
                    if (j + 1 < BridgeCulvertOptions.Length) sVal += ",";
                }
                sVal += " ";
                writer.WriteLine(sVal);
                // Read skips exactly one line after the options line, so nothing may be inserted
                // between the options line and this title row.
                writer.WriteLine("Deck Dist Width WeirC Skew NumUp NumDn MinLoCord MaxHiCord MaxSubmerge Is_Ogee");

                // Non-negative values get a leading space; NaN fails the >= 0 test and gets none.
                sVal = "";
                for (j = 0; j < BridgeCulvertParam.Length; j++)
                {
                    if (BridgeCulvertParam[j] >= 0) sVal += " ";
                    sVal += HECRAS4p10_File.ValueToString(BridgeCulvertParam[j]);
                    if (j + 1 < BridgeCulvertParam.Length) sVal += ",";
                }
                writer.WriteLine(sVal);

                // Values are written in chunks of up to 10, with ii as the last index of the
                // chunk. For 23 points the chunks are 0–9, 10–19 and 20–22, which matches the
                // 10-per-line reads in Read.
                for (j = 0; j < nNumUp; j += 10)
                {
                    ii = j + 9 < nNumUp ? j + 9 : nNumUp - 1;
                    fValues = Math1D.Copy(UpSta, j, ii);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, fValues.Length, fValues);
                }

                for (j = 0; j < nNumUp; j += 10)
                {
                    ii = j + 9 < nNumUp ? j + 9 : nNumUp - 1;
                    fValues = Math1D.Copy(UpHighChord, j, ii);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, fValues.Length, fValues);
                }

                for (j = 0; j < nNumUp; j += 10)
                {
                    ii = j + 9 < nNumUp ? j + 9 : nNumUp - 1;
                    fValues = Math1D.Copy(UpLowChord, j, ii);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, fValues.Length, fValues);
                }

                for (j = 0; j < nNumDn; j += 10)
                {
                    ii = j + 9 < nNumDn ? j + 9 : nNumDn - 1;
                    fValues = Math1D.Copy(DnSta, j, ii);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, fValues.Length, fValues);
                }

                for (j = 0; j < nNumDn; j += 10)
                {
                    ii = j + 9 < nNumDn ? j + 9 : nNumDn - 1;
                    fValues = Math1D.Copy(DnHighChord, j, ii);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, fValues.Length, fValues);
                }

                for (j = 0; j < nNumDn; j += 10)
                {
                    ii = j + 9 < nNumDn ? j + 9 : nNumDn - 1;
                    fValues = Math1D.Copy(DnLowChord, j, ii);
                    HECRAS4p10_File.WriteValuesFx(writer, 8, fValues.Length, fValues);
                }

                // Omitted whenever every element is equal, as with the all-zero default. Read then
                // keeps the zero-filled array built by the constructor.
                if (BrCoef.Max() != BrCoef.Min())
                    writer.WriteLine("BR Coef=" + HECRAS4p10_File.ToStringCom(BrCoef));

                if (WSPro.Max() != WSPro.Min())
                    writer.WriteLine("WSPro=" + HECRAS4p10_File.ToStringCom(WSPro));

                // Each culvert writes its row, then its required n line, then Depth and Blocked
                // only when greater than zero. Both NaN and 0 fail that test, so a depth of 0 is
                // read back as NaN.
                for (j = 0; j < nCulverts; j++)
                {
                    writer.WriteLine("Culvert=" + HECRAS4p10_File.ToStringCom(CulvertParam[j]));
                    writer.WriteLine("Culvert Bottom n=" + CulvertBottom_n[j].ToString("0.########", CultureInfo.InvariantCulture));
                    if (CulvertBottom_Depth[j] > 0) writer.WriteLine("Culvert Bottom Depth=" + CulvertBottom_Depth[j].ToString("0.########", CultureInfo.InvariantCulture));
                    if (CulvertBottom_Blocked[j] > 0) writer.WriteLine("Culvert Depth Blocked=" + CulvertBottom_Blocked[j].ToString("0.########", CultureInfo.InvariantCulture));
                }

                // Station values follow each Multiple Barrel Culv row in chunks of 10, matching
                // the 2 × barrel-count values Read expects.
                for (j = 0; j < nMultBaCulv; j++)
                {
                    writer.WriteLine("Multiple Barrel Culv=" + HECRAS4p10_File.ToStringCom(MultBaCulvParam[j]));
                    for (i = 0; i < MultBaCulvSta[j].Length; i += 10)
                    {
                        ii = i + 9 < MultBaCulvSta[j].Length ? i + 9 : MultBaCulvSta[j].Length - 1;
                        fValues = Math1D.Copy(MultBaCulvSta[j], i, ii);
                        HECRAS4p10_File.WriteValuesFx(writer, 8, fValues.Length, fValues);
                    }
                    writer.WriteLine("Culvert Bottom n=" + MultBaCulvBottom_n[j].ToString("0.########", CultureInfo.InvariantCulture));
                    if (MultBaCulvBottom_Depth[j] > 0) writer.WriteLine("Culvert Bottom Depth=" + MultBaCulvBottom_Depth[j].ToString("0.########", CultureInfo.InvariantCulture));
                    if (MultBaCulvBottom_Blocked[j] > 0) writer.WriteLine("Culvert Depth Blocked=" + MultBaCulvBottom_Blocked[j].ToString("0.########", CultureInfo.InvariantCulture));
                }


                // The j - i <= 4 bound limits a line to five pairs, and j < nBrUp ends the last
                // line early. The station goes through Math0D.ToStringPad; the second value is
                // formatted to at most four decimals and left-padded to 8 characters.
                if (nBrUp > 0)
                {
                    writer.WriteLine("BR U #Sta/Elev=" + nBrUp.ToString());
                    for (i = 0; i < nBrUp; i += 5)
                    {
                        sVal = "";
                        for (j = i; j - i <= 4 && j < nBrUp; j++)
                            sVal += Math0D.ToStringPad(BrUpStaE[j], 4, 0, 8, true) + BrUpElev[j].ToString("0.####", CultureInfo.InvariantCulture).PadLeft(8);
                        writer.WriteLine(sVal);
                    }
                }
                if (nBrUpMann > 0)
                {
                    writer.WriteLine("BR U #Mann=" + nBrUpMann.ToString());
                    for (i = 0; i < nBrUpMann; i += 5)
                    {
                        sVal = "";
                        for (j = i; j - i <= 4 && j < nBrUpMann; j++)
                            sVal += Math0D.ToStringPad(BrUpStaM[j], 4, 0, 8, true) + BrUpMann[j].ToString("0.####", CultureInfo.InvariantCulture).PadLeft(8);
                        writer.WriteLine(sVal);
                    }
                }
                // Banks are written if either upstream pair list exists, as two stations separated
                // by a comma.
                if (nBrUp > 0 || nBrUpMann > 0)
                    writer.WriteLine("BR U Banks=" + BrUpStaB[0].ToString("0.####", CultureInfo.InvariantCulture) + "," + BrUpStaB[1].ToString("0.####", CultureInfo.InvariantCulture));

                // Downstream pairs and banks follow the same rules as the upstream ones above.
                if (nBrDn > 0)
                {
                    writer.WriteLine("BR D #Sta/Elev=" + nBrDn.ToString());
                    for (i = 0; i < nBrDn; i += 5)
                    {
                        sVal = "";
                        for (j = i; j - i <= 4 && j < nBrDn; j++)
                            sVal += Math0D.ToStringPad(BrDnStaE[j], 4, 0, 8, true) + BrDnElev[j].ToString("0.####", CultureInfo.InvariantCulture).PadLeft(8);
                        writer.WriteLine(sVal);
                    }
                }

                if (nBrDnMann > 0)
                {
                    writer.WriteLine("BR D #Mann=" + nBrDnMann.ToString());
                    for (i = 0; i < nBrDnMann; i += 5)
                    {
                        sVal = "";
                        for (j = i; j - i <= 4 && j < nBrDnMann; j++)
                            sVal += Math0D.ToStringPad(BrDnStaM[j], 4, 0, 8, true) + BrDnMann[j].ToString("0.####", CultureInfo.InvariantCulture).PadLeft(8);
                        writer.WriteLine(sVal);
                    }
                }
                if (nBrDn > 0 || nBrDnMann > 0)
                    writer.WriteLine("BR D Banks=" + BrDnStaB[0].ToString("0.####", CultureInfo.InvariantCulture) + "," + BrDnStaB[1].ToString("0.####", CultureInfo.InvariantCulture));

                // Always written, matching the required read.
                writer.WriteLine("BC Design=" + HECRAS4p10_File.ToStringCom(BC_Design));

                // Counts are written only when positive, and HWMax, TWMax and MaxFlow only when
                // non-zero, so zero defaults produce no line. Use User HTab Curves is written
                // every time.
                if (BC_HTab_FreeFlow_Pts > 0) writer.WriteLine("BC HTab FreeFlow Pts=" + BC_HTab_FreeFlow_Pts.ToString("0", CultureInfo.InvariantCulture));
                if (BC_HTab_Sub_Flow_Curves > 0) writer.WriteLine("BC HTab Sub Flow Curves=" + BC_HTab_Sub_Flow_Curves.ToString("0", CultureInfo.InvariantCulture));
                if (BC_HTab_Sub_Flow_Pts > 0) writer.WriteLine("BC HTab Sub Flow Pts=" + BC_HTab_Sub_Flow_Pts.ToString("0", CultureInfo.InvariantCulture));
                if (BC_HTab_HWMax != 0) writer.WriteLine("BC HTab HWMax=" + BC_HTab_HWMax.ToString("0.########", CultureInfo.InvariantCulture));
                if (BC_HTab_TWMax != 0) writer.WriteLine("BC HTab TWMax=" + BC_HTab_TWMax.ToString("0.########", CultureInfo.InvariantCulture));
                if (BC_HTab_MaxFlow != 0) writer.WriteLine("BC HTab MaxFlow=" + BC_HTab_MaxFlow.ToString("0.########", CultureInfo.InvariantCulture));
                writer.WriteLine("BC Use User HTab Curves=" + BC_Use_User_HTab_Curves.ToString("0.########", CultureInfo.InvariantCulture));
                // The test passes for the default 0, so with no user table the key is still
                // written with a count of 0 and no pair lines.
                if (BC_HTab_FreeFlow_Pts >= 0)
                {
                    writer.WriteLine("BC User HTab FreeFlow(D)= " + BC_User_HTab_FreeFlowD.ToString("0", CultureInfo.InvariantCulture) + " ");
                    for (i = 0; i < BC_User_HTab_FreeFlowD; i += 2)
                    {
                        sVal = "";
                        // At most two pairs per line, each value in a 16-character field, matching
                        // the four values per line that Read takes.
                        for (j = i; j - i <= 1 && j < BC_User_HTab_FreeFlowD; j++)
                        {
                            sVal += Math0D.ToStringPad(BC_User_HTab_FreeFlowA[j, 0], 14, 0, 16, true);
                            sVal += Math0D.ToStringPad(BC_User_HTab_FreeFlowA[j, 1], 14, 0, 16, true);
                        }
                        writer.WriteLine(sVal);
                    }
                }
                // One key and pair block per submerged curve. The null test skips the loop when no
                // Sub Curve(D) key was read.
                for (k = 0; BC_User_HTab_Sub_CurveD != null && k < BC_HTab_Sub_Flow_Curves; k++)
                {
                    writer.WriteLine("BC User HTab Sub Curve(D)= " + BC_User_HTab_Sub_CurveD[k].ToString("0", CultureInfo.InvariantCulture) + " ");
                    for (i = 0; i < BC_User_HTab_Sub_CurveD[k]; i += 2)
                    {
                        sVal = "";
                        for (j = i; j - i <= 1 && j < BC_User_HTab_Sub_CurveD[k]; j++)
                        {
                            sVal += Math0D.ToStringPad(BC_User_HTab_Sub_CurveA[k, j, 0], 14, 0, 16, true);
                            sVal += Math0D.ToStringPad(BC_User_HTab_Sub_CurveA[k, j, 1], 14, 0, 16, true);
                        }
                        writer.WriteLine(sVal);
                    }
                }
                // A blank line closes the block, and Flush pushes the text to the stream before
                // returning.
                writer.WriteLine();

                writer.Flush();
            }
            catch
            {
                success = false;
            }

            return success;
        }//write


        /// <summary>
        /// Turns the 16-field single-culvert row into typed values and returns one message line per
        /// field that failed to parse. The integer fields fall back to shape 1, chart 8 and scale 1
        /// on failure. Field 13 becomes the trimmed name, and field 14 is not read. A span failure
        /// is reported only for shape 2, the shape ImportFromMIKE11 gives to geometry type 0.
        /// </summary>
        public static string ParseCulvertParam(string[] culvertParam, out int shapeType,
            out float rectH, out float rectW, out float len, out float nManning, out float inLossCoeff, out float outLossCoeff,
            out int chartNo, out int scaleNo, out float elevUp, out float centerLineUp, out float elevDn, out float centerLineDn,
            out string culvertName, out float dUpstream)
        {
            string msgS = "";
            if (!int.TryParse(culvertParam[0], out shapeType)) { shapeType = 1; msgS += System.Environment.NewLine + "  Shape type= '" + culvertParam[0] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[1], 1, out rectH)) { msgS += System.Environment.NewLine + "  Rise/Diameter= '" + culvertParam[1] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[2], rectH, out rectW)) { if (shapeType == 2) msgS += System.Environment.NewLine + "  Span= '" + culvertParam[2] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[3], 10, out len)) { msgS += System.Environment.NewLine + "  Length= '" + culvertParam[3] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[4], 0.01f, out nManning)) { msgS += System.Environment.NewLine + "  Manning's n for Top= '" + culvertParam[4] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[5], 0.1f, out inLossCoeff)) { msgS += System.Environment.NewLine + " Entrance Loss Coeff.= '" + culvertParam[5] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[6], 0.1f, out outLossCoeff)) { msgS += System.Environment.NewLine + " Exit Loss Coeff.= '" + culvertParam[6] + "' not parsed."; }
            if (!int.TryParse(culvertParam[7], out chartNo)) { chartNo = 8; msgS += System.Environment.NewLine + "  Chart #= '" + culvertParam[7] + "' not parsed."; }
            if (!int.TryParse(culvertParam[8], out scaleNo)) { scaleNo = 1; msgS += System.Environment.NewLine + "  Scale #= '" + culvertParam[8] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[9], 0, out elevUp)) { msgS += System.Environment.NewLine + "  Upstream Invert Elevation= '" + culvertParam[9] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[10], 0, out centerLineUp)) { msgS += System.Environment.NewLine + "  Center Line Station Upstream= '" + culvertParam[10] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[11], 0, out elevDn)) { msgS += System.Environment.NewLine + "  Downstream Invert Elevation= '" + culvertParam[11] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[12], 0, out centerLineDn)) { msgS += System.Environment.NewLine + "  Center Line Station Downstream= '" + culvertParam[12] + "' not parsed."; }
            // Trim is called without a null test, so a null name field throws here.
            culvertName = culvertParam[13].Trim();
            if (!Math0D.TryParse(culvertParam[15], 0, out dUpstream)) { msgS += System.Environment.NewLine + "  Distance to Upstream X-section= '" + culvertParam[15] + "' not parsed."; }
            return msgS;
        }//ParseCulvertParam

        /// <summary>
        /// Same as ParseCulvertParam, but for the 15-field multi-barrel row, which has no
        /// centreline stations. Field 10 is the downstream invert, field 11 the barrel count (1 if
        /// unparsable), field 12 the name and field 14 the upstream distance; field 13 is not read.
        /// </summary>
        public static string ParseMultBaCulvertParam(string[] culvertParam, out int shapeType,
           out float rectH, out float rectW, out float len, out float nManning, out float inLossCoeff, out float outLossCoeff,
           out int chartNo, out int scaleNo, out float elevUp, out float elevDn, out int nBarrels,
           out string culvertName, out float dUpstream)
        {
            string msgS = "";
            if (!int.TryParse(culvertParam[0], out shapeType)) { shapeType = 1; msgS += System.Environment.NewLine + "  Shape type= '" + culvertParam[0] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[1], 1, out rectH)) { msgS += System.Environment.NewLine + "  Rise/Diameter= '" + culvertParam[1] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[2], rectH, out rectW)) { if (shapeType == 2) msgS += System.Environment.NewLine + "  Span= '" + culvertParam[2] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[3], 10, out len)) { msgS += System.Environment.NewLine + "  Length= '" + culvertParam[3] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[4], 0.01f, out nManning)) { msgS += System.Environment.NewLine + "  Manning's n for Top= '" + culvertParam[4] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[5], 0.1f, out inLossCoeff)) { msgS += System.Environment.NewLine + " Entrance Loss Coeff.= '" + culvertParam[5] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[6], 0.1f, out outLossCoeff)) { msgS += System.Environment.NewLine + " Exit Loss Coeff.= '" + culvertParam[6] + "' not parsed."; }
            if (!int.TryParse(culvertParam[7], out chartNo)) { chartNo = 8; msgS += System.Environment.NewLine + "  Chart #= '" + culvertParam[7] + "' not parsed."; }
            if (!int.TryParse(culvertParam[8], out scaleNo)) { scaleNo = 1; msgS += System.Environment.NewLine + "  Scale #= '" + culvertParam[8] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[9], 0, out elevUp)) { msgS += System.Environment.NewLine + "  Upstream Invert Elevation= '" + culvertParam[9] + "' not parsed."; }
            if (!Math0D.TryParse(culvertParam[10], 0, out elevDn)) { msgS += System.Environment.NewLine + "  Downstream Invert Elevation= '" + culvertParam[10] + "' not parsed."; }
            if (!int.TryParse(culvertParam[11], out nBarrels)) { nBarrels = 1; msgS += System.Environment.NewLine + "  nBarrels= '" + culvertParam[11] + "' not parsed."; }
            culvertName = culvertParam[12].Trim();
            if (!Math0D.TryParse(culvertParam[14], 0, out dUpstream)) { msgS += System.Environment.NewLine + "  Distance to Upstream X-section= '" + culvertParam[14] + "' not parsed."; }
            return msgS;
        }//ParseMultBaCulvertParam


        /// <summary>
        /// Derives a table of deck levels and widths from the high-chord profiles of both deck
        /// faces. It needs UpSta, DnSta and both high-chord arrays, as set by Read or
        /// ImportFromMIKE11, and each face must yield at least one level because element 0 is
        /// indexed. tol serves both the profile helper and the merging of near-equal levels.
        /// </summary>
        public void GetDeckLevelWidth(float tol)
        {
            float[] DeckLevelUp, DeckWidthUp;
            HECRAS4p10_Xsection.GetLevelWidthFromProfile(UpSta, UpHighChord, nNumUp, tol, out DeckLevelUp, out DeckWidthUp);
            float[] DeckLevelDn, DeckWidthDn;
            HECRAS4p10_Xsection.GetLevelWidthFromProfile(DnSta, DnHighChord, nNumDn, tol, out DeckLevelDn, out DeckWidthDn);
            // Levels from both faces are merged, and repeats within tol are removed.
            DeckLevel = Math1D.DeleteRepeated(Math1D.Concate(DeckLevelUp, DeckLevelDn), tol);
            // Math1D.Bound gets the larger of the two faces' first levels as its lower limit and
            // float.MaxValue as its upper limit.
            DeckLevel = Math1D.Bound(DeckLevel, new float[] { DeckLevelUp[0], DeckLevelDn[0] }.Max(), float.MaxValue);
            // Repeats are removed again after bounding.
            DeckLevel = Math1D.DeleteRepeated(DeckLevel, tol);
            DeckWidth = new float[DeckLevel.Length];

            for (int i = 0; i < DeckLevel.Length; i++)
            {
                float[] a = HECRAS4p10_Xsection.GetParametersFromWaterLevel(DeckWidthUp, DeckLevelUp, DeckLevelUp.Length, DeckLevel[i]);
                float[] b = HECRAS4p10_Xsection.GetParametersFromWaterLevel(DeckWidthDn, DeckLevelDn, DeckLevelDn.Length, DeckLevel[i]);
                // At each level the narrower face governs: with 12 upstream and 10 downstream,
                // DeckWidth takes 10.
                DeckWidth[i] = (a[0] < b[0]) ? a[0] : b[0];
            }
        }//GetDeckLevelWidth

        /// <summary>
        /// Appends one culvert built from C, scaling lengths and elevations by fElev and rounding
        /// them to 3 decimals, and returns any notes trimmed. C.number equal to 1 fills the next
        /// single-culvert slot; any other value fills a multi-barrel slot with that many barrels.
        /// The first culvert on this node also builds the deck, while later ones only check that
        /// their lengths agree. The centreline stations passed in are used as given.
        /// </summary>
        public string ImportFromMIKE11(MIKE11_Culvert C, float fElev, float centerLineUp, float centerLineDn, float upStreamDist)
        {
            string msgS = "";
            int shapeType;
            // Geometry 1 maps to shape 1 and geometry 0 to shape 2; any other type falls back to
            // shape 1 with a note. Only geometry 1 takes its size from the diameter, so a fallback
            // still uses the rectangular height and width.
            if (C.geometryType == 1) shapeType = 1;
            else if (C.geometryType == 0) shapeType = 2;//box
            else
            {
                shapeType = 1;
                msgS += "Culvert of geometry type '" + C.GetGeometryTypeS() + "' is not converted to HEC-RAS. A circular shape is assumed. ";
            }

            float rectH = (float)Math.Round((C.geometryType == 1 ? C.circularDiameter : C.rectangularHeight) * fElev, 3);//rectangular height or circular diameter
            float rectW = (float)Math.Round((C.geometryType == 1 ? C.circularDiameter : C.rectangularWidth) * fElev, 3);
            float len = (float)Math.Round(C.length * fElev, 3);
            // The distance passed in is reduced by half the scaled culvert length and floored at
            // zero. A distance of 12 with a length of 4 gives 10; a distance of 1 with a length of
            // 4 gives 0.
            upStreamDist = upStreamDist - len / 2f;
            if (upStreamDist < 0) upStreamDist = 0;
            // Manning's n is rounded to 4 decimals and, unlike the lengths and inverts, is not
            // scaled by fElev.
            float nManning = (float)Math.Round(C.mannings_n, 4);
            // Entrance and exit loss, chart and scale take fixed values here rather than values
            // from C.
            float inLossCoeff = 0.2f;
            float outLossCoeff = 0.3f;
            int chartNo = 8;
            int scaleNo = 1;
            float upStreamInverLevel = (float)Math.Round(C.upStreamInvert * fElev, 3);
            float dnStreamInverLevel = (float)Math.Round(C.dnStreamInvert * fElev, 3);

            int ic;
            if (C.number == 1)
            {
                // The count is incremented before the name is built, so the name numbers the
                // culvert among all culverts on the node; the first import gets "Culvert #1".
                // Field 14 stays null.
                ic = nCulverts;
                ++nCulverts;

                CulvertParam[ic] = new string[16];
                CulvertParam[ic][0] = shapeType.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][1] = rectH.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][2] = rectW.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][3] = len.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][4] = nManning.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][5] = inLossCoeff.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][6] = outLossCoeff.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][7] = chartNo.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][8] = scaleNo.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][9] = upStreamInverLevel.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][10] = centerLineUp.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][11] = dnStreamInverLevel.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][12] = centerLineDn.ToString(CultureInfo.InvariantCulture);
                CulvertParam[ic][13] = "Culvert #" + (nCulverts + nMultBaCulv).ToString();
                CulvertParam[ic][15] = upStreamDist.ToString(CultureInfo.InvariantCulture);
                // The bottom n copies the top n, and the bottom depth and blocked values stay NaN.
                CulvertBottom_n[ic] = nManning;
            }
            else
            {
                // Same slot logic for a multi-barrel group; field 11 carries C.number, and field
                // 13 stays null.
                ic = nMultBaCulv;
                ++nMultBaCulv;
                MultBaCulvParam[ic] = new string[15];
                MultBaCulvParam[ic][0] = shapeType.ToString(CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][1] = rectH.ToString(CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][2] = rectW.ToString(CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][3] = len.ToString(CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][4] = nManning.ToString(CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][5] = inLossCoeff.ToString(CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][6] = outLossCoeff.ToString(CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][7] = chartNo.ToString(CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][8] = scaleNo.ToString(CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][9] = upStreamInverLevel.ToString(CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][10] = dnStreamInverLevel.ToString(CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][11] = C.number.ToString(CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][12] = "Culvert #" + (nCulverts + nMultBaCulv).ToString();
                MultBaCulvParam[ic][14] = upStreamDist.ToString(CultureInfo.InvariantCulture);
                MultBaCulvSta[ic] = new float[2 * C.number];

                // Barrel centres are one span apart and centred on the given centrelines, stored
                // as upstream/downstream pairs. For 3 barrels of width 2 and an upstream
                // centreline of 10, pUc = 10 - 1 × 2 = 8, so the upstream stations 8, 10 and 12
                // sit at indices 0, 2 and 4; the downstream stations fill indices 1, 3 and 5 the
                // same way.
                int iic = 0;
                float culvertDist = rectW;
                float pUc = centerLineUp - culvertDist / 2f * (C.number - 1);
                float pDc = centerLineDn - culvertDist / 2f * (C.number - 1);
                for (int lc = 0; lc < C.number; lc++)
                {
                    if (iic == 0)
                    {
                        MultBaCulvSta[ic][iic] = pUc; iic++;
                        MultBaCulvSta[ic][iic] = pDc; iic++;
                    }
                    else
                    {
                        // Each later barrel takes the station two slots back, on the same face,
                        // and adds one span.
                        MultBaCulvSta[ic][iic] = MultBaCulvSta[ic][iic - 2] + culvertDist; iic++;
                        MultBaCulvSta[ic][iic] = MultBaCulvSta[ic][iic - 2] + culvertDist; iic++;
                    }
                }
                MultBaCulvBottom_n[ic] = nManning;
            }

            // Only the first culvert on the node builds a two-point deck on each face spanning all
            // its barrels. With inverts of 100 and 99.5 and a rise of 1.2, the low chord is 99.5 -
            // 1.2 = 98.3 and the high chord 100 + 2.4 = 102.4. With 3 barrels of width 2 on
            // centreline 10, the deck stations are 7 and 13, and both faces get the same chords.
            if (nCulverts + nMultBaCulv == 1)
            {
                BridgeCulvertParam[0] = upStreamDist;
                BridgeCulvertParam[1] = len;
                BridgeCulvertParam[4] = 2;
                BridgeCulvertParam[5] = 2;
                float[] invLevels = new float[] { upStreamInverLevel, dnStreamInverLevel };

                float minLowChord = (float)Math.Round(invLevels.Min() - rectH, 3);
                float maxHighChord = (float)Math.Round((invLevels.Max() + 2 * rectH), 3);
                nNumUp = (int)BridgeCulvertParam[4];
                UpSta = new float[2] { (float)Math.Round(centerLineUp - C.number * rectW / 2f, 3), (float)Math.Round(centerLineUp + C.number * rectW / 2f, 3) };
                UpHighChord = new float[2] { maxHighChord, maxHighChord };
                UpLowChord = new float[2] { minLowChord, minLowChord };

                nNumDn = (int)BridgeCulvertParam[5];
                DnSta = new float[2] { (float)Math.Round(centerLineDn - C.number * rectW / 2f, 3), (float)Math.Round(centerLineDn + C.number * rectW / 2f, 3) };
                DnHighChord = Math1D.Copy(UpHighChord);
                DnLowChord = Math1D.Copy(UpLowChord);

            }
            else
            {
                // Later culverts leave the deck alone and only compare lengths. Every stored row,
                // including the one just added, is parsed back from its invariant-culture text. A
                // spread above 0.1 in scaled units adds a note whose range is divided by fElev and
                // labelled in metres.
                float minLen = len;
                float maxLen = len;
                for (ic = 0; ic < nCulverts; ic++)
                {
                    len = float.Parse(CulvertParam[ic][3], CultureInfo.InvariantCulture);
                    if (len < minLen) minLen = len;
                    if (len > maxLen) maxLen = len;
                }
                for (ic = 0; ic < nMultBaCulv; ic++)
                {
                    len = float.Parse(MultBaCulvParam[ic][3], CultureInfo.InvariantCulture);
                    if (len < minLen) minLen = len;
                    if (len > maxLen) maxLen = len;
                }
                if (maxLen - minLen > 0.1) msgS += "Culvert length differs from previous; length range=[" + (minLen / fElev).ToString("0.###") + "," + (maxLen / fElev).ToString("0.###") + "]m.";
            }
            return msgS.Trim();
        }//ImportFromMIKE11

        /// <summary>
        /// Lays every barrel on the node side by side, single culverts first and then each
        /// multi-barrel group in slot order, centred on the mean of all current barrel centrelines
        /// and handled separately for the upstream and downstream faces. Adjacent barrels are 0.01
        /// apart. A two-point deck on a face is reset to span exactly the whole row, while decks
        /// with other point counts keep their stations.
        /// </summary>
        public void RedefineCenterlines()
        {
            // The test counts entries, not barrels, so a node holding one multi-barrel group and
            // nothing else keeps that group's own spacing.
            if (nCulverts + nMultBaCulv <= 1) return;

            float meanPu = 0;
            float meanPd = 0;
            int nPu = 0;
            float totalWidth = 0;
            int ic;
            float rectW, pU, pD;
            // Each single culvert counts as one barrel; each multi-barrel group adds one per
            // barrel, read from its interleaved station pairs.
            for (ic = 0; ic < nCulverts; ic++)
            {
                rectW = float.Parse(CulvertParam[ic][2], CultureInfo.InvariantCulture);
                pU = float.Parse(CulvertParam[ic][10], CultureInfo.InvariantCulture);
                pD = float.Parse(CulvertParam[ic][12], CultureInfo.InvariantCulture);
                meanPu += pU; meanPd += pD;
                nPu++;
                totalWidth += rectW;
            }

            int nic;
            for (ic = 0; ic < nMultBaCulv; ic++)
            {
                rectW = float.Parse(MultBaCulvParam[ic][2], CultureInfo.InvariantCulture);
                nic = int.Parse(MultBaCulvParam[ic][11]);
                int j = 0;
                for (int k = 0; k < nic; k++)
                {
                    pU = MultBaCulvSta[ic][j]; pD = MultBaCulvSta[ic][j + 1]; j += 2;
                    meanPu += pU; meanPd += pD;
                    nPu++;
                    totalWidth += rectW;
                }

            }
            // Example with two single culverts of spans 2 and 3 and upstream centrelines 10 and
            // 20: the mean is 15 and the row width 2 + 3 + 0.01 = 5.01, so the row starts at 15 -
            // 2.505 = 12.495. The first centre becomes 13.495, the next edge 13.495 + 1 + 0.01 =
            // 14.505, and the second centre 16.005; the upstream deck spans 12.495 to 17.505.
            meanPu /= nPu; meanPd /= nPu;
            float gap = 0.01f;
            // Gaps lie only between barrels, so there are nPu - 1 of them.
            totalWidth = (float)Math.Round(totalWidth + (nPu - 1) * gap, 3);
            // The row starts half its width to the left of the mean. Both faces use the same width
            // but each uses its own mean.
            float nextValUp = (float)Math.Round(meanPu - totalWidth / 2f, 3);
            float nextValDn = (float)Math.Round(meanPd - totalWidth / 2f, 3);
            if (nNumUp == 2) UpSta = new float[] { nextValUp, nextValUp + totalWidth };
            if (nNumDn == 2) DnSta = new float[] { nextValDn, nextValDn + totalWidth };
            // Each centre lies half a span past the running edge, rounded to 3 decimals, and the
            // edge then moves to the far side plus the gap. The field is written in invariant
            // culture so later float.Parse calls read it back.
            for (ic = 0; ic < nCulverts; ic++)
            {
                rectW = float.Parse(CulvertParam[ic][2], CultureInfo.InvariantCulture);

                pU = (float)Math.Round(nextValUp + rectW / 2f, 3);
                CulvertParam[ic][10] = pU.ToString(CultureInfo.InvariantCulture);
                nextValUp = pU + rectW / 2f + gap;

                pD = (float)Math.Round(nextValDn + rectW / 2f, 3);
                CulvertParam[ic][12] = pD.ToString(CultureInfo.InvariantCulture);
                nextValDn = pD + rectW / 2f + gap;
            }
            for (ic = 0; ic < nMultBaCulv; ic++)
            {
                rectW = float.Parse(MultBaCulvParam[ic][2], CultureInfo.InvariantCulture);
                nic = int.Parse(MultBaCulvParam[ic][11]);
                int j = 0;
                for (int k = 0; k < nic; k++)
                {
                    // Multi-barrel groups continue from where the single culverts ended, so they
                    // sit to their right. Writes alternate between upstream and downstream slots,
                    // following the interleaved layout.
                    MultBaCulvSta[ic][j] = (float)Math.Round(nextValUp + rectW / 2f, 3); nextValUp = MultBaCulvSta[ic][j] + rectW / 2f + gap; j++;
                    MultBaCulvSta[ic][j] = (float)Math.Round(nextValDn + rectW / 2f, 3); nextValDn = MultBaCulvSta[ic][j] + rectW / 2f + gap; j++;
                }
            }
        }//RedefineCenterlines

        /// <summary>
        /// Scans the first nCS culverts for one whose first river-reach name equals riverName,
        /// ignoring case, and whose Chainage is within chainTol of M11chain. The loop does not stop
        /// at a match, so the last matching index is returned; -1 means no match.
        /// </summary>
        public static int GetIndexUpM11chain(string riverName, double M11chain, double chainTol, HECRAS4p10_Culvert[] CS, int nCS)
        {
            int i1 = -1;
            int ic;
            for (ic = 0; ic < nCS; ic++)
                if (riverName.Equals(CS[ic].RiverReachNames[0], StringComparison.OrdinalIgnoreCase) && Math0D.IsEqualTol(CS[ic].Chainage, M11chain, chainTol))
                    i1 = ic;

            return i1;
        }//GetIndexUpM11chain

        /// <summary>
        /// Shifts every stored upstream distance by d: the deck distance in BridgeCulvertParam[0],
        /// field 15 of each single culvert and field 14 of each multi-barrel group. Those fields
        /// are parsed with invariant culture, so they must hold such text, as ImportFromMIKE11
        /// writes; the sum is stored back the same way.
        /// </summary>
        public void addUpstreamDistance(float d)
        {
            BridgeCulvertParam[0] += d;
            for (int ic = 0; ic < nCulverts; ic++)
            {
                float currentVal = float.Parse(CulvertParam[ic][15], CultureInfo.InvariantCulture);
                CulvertParam[ic][15] = (currentVal + d).ToString(CultureInfo.InvariantCulture);
            }
            for (int ic = 0; ic < nMultBaCulv; ic++)
            {
                float currentVal = float.Parse(MultBaCulvParam[ic][14], CultureInfo.InvariantCulture);
                MultBaCulvParam[ic][14] = (currentVal + d).ToString(CultureInfo.InvariantCulture);
            }

        }//addUpstreamDistance

    }//class HECRAS4p10_Culvert
}
