/*
 * Holds one river cross-section in a labelled text geometry format and converts it to and from a
 * MIKE11_Xsection. Read parses a block after its caller has consumed the header line, and Write
 * emits the same labels in the same order, so the two must change together. Convert2MIKE11 first
 * cleans and densifies the profile with ImproveProfiles, then derives markers and resistance.
 * ImportFromMIKE11 goes the other way and refines banks and bottom with AdjustBankStations and
 * AdjustBottomStation. Static helpers compute wetted width, perimeter and area, resample or merge
 * profiles, and find, insert or delete entries in a cross-section array while keeping kXsectionUp
 * links and lengths consistent.
 */
using System;
using System.IO;
using System.Linq;
using System.Globalization;

namespace EvnoMex
{
    public class HECRAS4p10_Xsection
    {
        /// <summary>
        /// River name at index 0 and reach name at index 1. Convert2MIKE11 joins them with an
        /// underscore as the default branch name, and the lookup helpers compare them
        /// case-insensitively.
        /// </summary>
        public string[] RiverReachNames;
        /// <summary>
        /// Numeric and text forms of the same station, both taken from token 1 of the header line.
        /// GetKSA matches either the nearest fStation or the exact sStation text.
        /// </summary>
        public float fStation;
        public string sStation;
        /// <summary>
        /// Three lengths taken from tokens 2 to 4 of the header line and written back after the
        /// station. InsertCrossSection and DeleteCrossSection split and merge them between
        /// neighbouring entries.
        /// </summary>
        public float[] DnLengths;
        //---
        public string NodeName, NodePhoto, Desc;
        /// <summary>
        /// Number of cut-line points. Write emits the block only when this is positive, and
        /// Convert2MIKE11 keeps only the first and last point.
        /// </summary>
        public int nXS_GIS_CutLine;
        public PointL[] XS_GIS_CutLine;
        public string LastEdited;
        /// <summary>
        /// StaE and Elev hold one point per entry and are kept the same length as nStaElev.
        /// ImproveProfiles and ImportFromMIKE11 replace all three together.
        /// </summary>
        public int nStaElev;
        public float[] StaE, Elev;
        /// <summary>
        /// Triplet count of the #Mann line. nStaMannP holds the two integers that follow it on that
        /// line; they are written back unchanged.
        /// </summary>
        public int nStaMann;
        public int[] nStaMannP;
        /// <summary>
        /// Manning breakpoints: StaM is where a value takes effect, Mann is the value and MannP the
        /// third column of each triplet. Convert2MIKE11 switches to the next value once StaM passes
        /// a profile station.
        /// </summary>
        public float[] StaM, Mann, MannP;
        /// <summary>
        /// Raw comma-separated tokens of the Levee line, kept so that Write can echo them. Tokens 1
        /// and 4 are parsed into StaLevee.
        /// </summary>
        public string[] LeveeS;
        /// <summary>
        /// Left and right levee stations, NaN when absent or blank. Convert2MIKE11 uses them for
        /// bits 1 and 4 of ProfileC4_M and falls back to the profile ends for NaN.
        /// </summary>
        public float[] StaLevee;
        /// <summary>
        /// nIneff is the number of station/station/elevation triplets. nIneffP is the extra integer
        /// after the comma on the header line, stored only to be written back.
        /// </summary>
        public int nIneff, nIneffP;
        public float[] StaIneff1, StaIneff2, ElevIneff;
        /// <summary>
        /// One flag per ineffective area, read from and written as T/F fields on the line after the
        /// "Permanent Ineff=" label.
        /// </summary>
        public bool[] PermIneff;
        public int nBlockObs, nBlockObsP;
        public float[] StaBlockObs1, StaBlockObs2, ElevBlockObs;
        public int nXSLidP;
        public float[] StaXSLid, HighElevXSLid, LowElevXSLid;
        /// <summary>
        /// Left and right bank stations. ImproveProfiles inserts both into StaE so that
        /// Convert2MIKE11 can find them within dTol as profile points.
        /// </summary>
        public float[] StaBank;
        public int[] RatingCurve;
        public float SedElev;
        /// <summary>
        /// Vertical n table. Vert_n_Elev holds nVert_n_Elev elevations, and row r of Vert_n holds
        /// one value per elevation for station Vert_n_Sta[r]. Only the first nVert_n_Sta rows are
        /// filled.
        /// </summary>
        public int nVert_n_Elev;
        public float[] Vert_n_Elev;
        /// <summary>
        /// nVert_n_Sta_Max is the row capacity that Read allocates before it counts "Vertical n for
        /// Station" blocks.
        /// </summary>
        public int nVert_n_Sta, nVert_n_Sta_Max;
        public float[] Vert_n_Sta;
        public float[][] Vert_n;
        public int nVert_n_Flow;
        /// <summary>
        /// Three values on the "XS HTab Starting El and Incr" line. ImportFromMIKE11 fills them as
        /// start elevation, step and level count. Write skips the line when the largest of them is
        /// exactly zero.
        /// </summary>
        public float[] HTab;
        /// <summary>
        /// Three integers that Write emits only when iProgramVersion is at least 500.
        /// </summary>
        public float[] HTabDist;
        public float SkewAngle;
        public float[] PilotChannel;
        public float MinorLossCoeff;
        /// <summary>
        /// Two coefficients that default to 0.3 and 0.1 in the constructor. They are always written
        /// as the last label of a block.
        /// </summary>
        public float[] ExpCntr;
        /// <summary>
        /// kXsectionUp is an index into the caller's cross-section array, or -1 for none.
        /// InsertCrossSection and DeleteCrossSection renumber it whenever entries shift.
        /// </summary>
        public int kRiverReaches, kXsectionUp;

        //---                                                                                                        
        public double ChainageFromGIS_CutLine;

        /// <summary>
        /// Both chainages stay NaN until they are computed or imported. Any comparison with NaN is
        /// false, so GetIndexUpM11chain and GetIndexDnM11chain never select such an entry.
        /// </summary>
        public double Chainage;

        //---
        public MIKE11_Xsection Xs;
        /// <summary>
        /// Station of the channel bottom. It is set by ImportFromMIKE11, AdjustBottomStation or
        /// EvaluateBottomStation, and stays unchanged when they find nothing.
        /// </summary>
        public float StaBottom;
        /// <summary>
        /// Point where the cut line meets the reach polyline, stored by
        /// EvaluateChainageFromGIS_CutLine.
        /// </summary>
        public PointL P0;
        
        //-----------------------------------------------------
        //begin constructors ... ... ...                                                                                                        
        //-----------------------------------------------------
        public HECRAS4p10_Xsection(string[] riverReachNames0, int kRiverReaches0, int kXsectionUp0)
        {
            // The fixed-size arrays get their final lengths here because Read fills DnLengths in
            // place, and Write indexes DnLengths, StaBank, RatingCurve, HTab, HTabDist,
            // PilotChannel and ExpCntr without null checks. Variable-length tables stay null until
            // Read or an import sizes them.
            RiverReachNames = riverReachNames0;
            fStation = 0;
            sStation = "";
            DnLengths = new float[3];
            //---
            NodeName = "";
            NodePhoto = "";
            Desc = "";
            nXS_GIS_CutLine = 0;
            XS_GIS_CutLine = null;
            LastEdited = "";
            nStaElev = 0;
            StaE = null;
            Elev = null;
            nStaMann = 0;
            nStaMannP = new int[2];
            StaM = null;
            Mann = null;
            MannP = null;
            LeveeS = null;
            // NaN means "no levee". Read restores NaN for blank tokens, and Convert2MIKE11 tests
            // for it before comparing stations.
            StaLevee = new float[] { float.NaN, float.NaN };
            nIneff = 0;
            nIneffP = 0;
            StaIneff1 = null;
            StaIneff2 = null;
            ElevIneff = null;
            PermIneff = null;
            nBlockObs = 0;
            nBlockObsP = 0;
            StaBlockObs1 = null;
            StaBlockObs2 = null;
            ElevBlockObs = null;
            nXSLidP = 0;
            StaXSLid = null;
            HighElevXSLid = null;
            LowElevXSLid = null;
            StaBank = new float[2];
            RatingCurve = new int[2];
            SedElev = 0;
            nVert_n_Elev = 0;
            Vert_n_Elev = null;
            nVert_n_Sta = 0;
            // Capacity of Vert_n_Sta and Vert_n. Read allocates this many rows when the "Vertical
            // n Elevations" block appears.
            nVert_n_Sta_Max = 100;
            Vert_n_Sta = null;
            Vert_n = null;
            nVert_n_Flow = 0;
            HTab = new float[3];
            HTabDist = new float[3];
            SkewAngle = 0;
            PilotChannel = new float[3];
            MinorLossCoeff = 0;
            ExpCntr = new float[] { 0.3f, 0.1f };
            kRiverReaches = kRiverReaches0;
            kXsectionUp = kXsectionUp0;
            //---
            ChainageFromGIS_CutLine = double.NaN;
            // Chainage and ChainageFromGIS_CutLine both start as NaN, so code can tell that
            // neither has been set yet.
            Chainage = double.NaN;
            Xs = null;
            StaBottom = 0;
            P0 = new PointL();
        }

        /// <summary>
        /// Builds a field-by-field duplicate through the constructor. Array fields go through
        /// Math1D.Copy, PointL1D.Copy or Copy on the contained objects, and scalars are assigned
        /// directly.
        /// </summary>
        public HECRAS4p10_Xsection Copy()
        {
            // The constructor receives this object's RiverReachNames array reference, so the copy
            // refers to the same names array.
            HECRAS4p10_Xsection Cp = new HECRAS4p10_Xsection(RiverReachNames, kRiverReaches, kXsectionUp);

            Cp.fStation = fStation;
            Cp.sStation = sStation;
            Cp.DnLengths = Math1D.Copy(DnLengths);
            //---
            Cp.NodeName = NodeName;
            Cp.NodePhoto = NodePhoto;
            Cp.Desc = Desc;
            Cp.nXS_GIS_CutLine = nXS_GIS_CutLine;
            // The cut line stays null in the copy when this object has none, because the
            // constructor sets it to null.
            if (XS_GIS_CutLine != null)
                Cp.XS_GIS_CutLine = PointL1D.Copy(XS_GIS_CutLine);
            Cp.LastEdited = LastEdited;
            Cp.nStaElev = nStaElev;
            Cp.StaE = Math1D.Copy(StaE);
            Cp.Elev = Math1D.Copy(Elev);
            Cp.nStaMann = nStaMann;
            Cp.nStaMannP = Math1D.Copy(nStaMannP);
            Cp.StaM = Math1D.Copy(StaM);
            Cp.Mann = Math1D.Copy(Mann);
            Cp.MannP = Math1D.Copy(MannP);
            Cp.LeveeS = Math1D.Copy(LeveeS);
            Cp.StaLevee = Math1D.Copy(StaLevee);
            Cp.nIneff = nIneff;
            Cp.nIneffP = nIneffP;
            Cp.StaIneff1 = Math1D.Copy(StaIneff1);
            Cp.StaIneff2 = Math1D.Copy(StaIneff2);
            Cp.ElevIneff = Math1D.Copy(ElevIneff);
            Cp.PermIneff = Math1D.Copy(PermIneff);
            Cp.nBlockObs = nBlockObs;
            Cp.nBlockObsP = nBlockObsP;
            Cp.StaBlockObs1 = Math1D.Copy(StaBlockObs1);
            Cp.StaBlockObs2 = Math1D.Copy(StaBlockObs2);
            Cp.ElevBlockObs = Math1D.Copy(ElevBlockObs);
            Cp.nXSLidP = nXSLidP;
            Cp.StaXSLid = Math1D.Copy(StaXSLid);
            Cp.HighElevXSLid = Math1D.Copy(HighElevXSLid);
            Cp.LowElevXSLid = Math1D.Copy(LowElevXSLid);
            Cp.StaBank = Math1D.Copy(StaBank);
            Cp.RatingCurve = Math1D.Copy(RatingCurve);
            Cp.SedElev = SedElev;
            Cp.nVert_n_Elev = nVert_n_Elev;
            Cp.Vert_n_Elev = Math1D.Copy(Vert_n_Elev);
            Cp.nVert_n_Sta = nVert_n_Sta;
            Cp.nVert_n_Sta_Max = nVert_n_Sta_Max;
            Cp.Vert_n_Sta = Math1D.Copy(Vert_n_Sta);
            Cp.Vert_n = Vert_n;
            Cp.nVert_n_Flow = nVert_n_Flow;
            Cp.HTab = Math1D.Copy(HTab);
            Cp.HTabDist = Math1D.Copy(HTabDist);
            Cp.SkewAngle = SkewAngle;
            Cp.PilotChannel = Math1D.Copy(PilotChannel);
            Cp.MinorLossCoeff = MinorLossCoeff;
            Cp.ExpCntr = Math1D.Copy(ExpCntr);
            //---
            Cp.ChainageFromGIS_CutLine = ChainageFromGIS_CutLine;
            Cp.Chainage = Chainage;
            //---
            if (Xs != null)
                Cp.Xs = Xs.Copy();
            Cp.StaBottom = StaBottom;
            Cp.P0 = P0.Copy();
            //---
            return Cp;
        }

        /// <summary>
        /// Parses one cross-section block whose header line the caller has already read and split:
        /// sValues[1] and fValues[1] give the station, and fValues[2..4] give the three lengths.
        /// Labels are taken in a fixed order, with optional ones probed by ReadStringAfterEq, so
        /// reordering a step breaks files that Write produces. Returns an empty string on success
        /// and a message otherwise. An exception ends parsing and appends a note, leaving later
        /// fields at their current values.
        /// </summary>
        public string Read(StreamReader reader, string[] sValues, float[] fValues, ref long bytesCount, int iProgramVersion)
        {
            // Messages from the helper reads accumulate here and are returned as soon as a read
            // reports failure.
            string MSG = "";
            //ASSUMES its 1st line has been read!                                                                                                        
            //---
            fStation = fValues[1];
            sStation = sValues[1];
            //---
            for (int k = 0; k < 3; k++)
                DnLengths[k] = fValues[2 + k];
            //---
            string Descr = "X-section at Station=" + sStation;
            //---
            try
            {
                //---
                string line = "";
                string lineLabel;
                // First group of optional labels. loc[j] is set when the probed line carries
                // labels[j], and each handled block probes again so that the next test sees the
                // following line.
                string[] labels = { "Node Photo", "BEGIN DESCRIPTION:", "Node Name", "XS GIS Cut Line",
                    "Node Last Edited Time" };
                bool okP = false;
                bool[] loc;
                int[] iValues;
                loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                if (loc[0])
                {
                    // On a false return the method stops at once with MSG. Fields read so far keep
                    // their new values.
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[0] + "=", ref lineLabel, loc[0],
                          ref line, ref okP, 1, out sValues, ref MSG, ref bytesCount))
                        return MSG;
                    NodePhoto = sValues[0];
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                }
                //---
                if (loc[1])
                {
                    // The description is free text between the two marker lines, read raw with
                    // ReadLine. Lines are joined with Environment.NewLine, and the end marker is
                    // matched case-insensitively.
                    line = reader.ReadLine();
                    while (!line.Equals("END DESCRIPTION:", StringComparison.OrdinalIgnoreCase))
                    {
                        //---
                        if (Desc.Length > 0)
                            Desc = Desc + Environment.NewLine;
                        Desc = Desc + line;
                        //---
                        line = reader.ReadLine();
                    }
                    //---
                    okP = false;
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                }
                //---
                if (loc[2])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[2] + "=", ref lineLabel, loc[2],
                          ref line, ref okP, 1, out sValues, ref MSG, ref bytesCount))
                        return MSG;
                    NodeName = sValues[0];
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                }
                //---
                if (loc[3])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[3] + "=", ref lineLabel, loc[3],
                            ref line, ref okP, 1, out sValues, out iValues, ref MSG, ref bytesCount))
                        return MSG;
                    // Cut-line points come two per line, which is four values. np5 shrinks only on
                    // the last line: with 3 points, k=0 reads 4 values (points 0 and 1) and k=2
                    // reads (3-2)*2=2 values (point 2).
                    nXS_GIS_CutLine = iValues[0];
                    XS_GIS_CutLine = new PointL[nXS_GIS_CutLine];
                    //---
                    int np5 = 4;
                    for (int k = 0; k < nXS_GIS_CutLine; k += 2)
                    {
                        if (k + 2 >= nXS_GIS_CutLine)
                            np5 = (nXS_GIS_CutLine - k) * 2;
                        HECRAS4p10_File.ReadValuesFx(reader, Descr, 16, np5, ref okP, out sValues, out double[] dValues,
                            ref MSG, ref bytesCount);
                        for (int i = k, m = 0; m < np5; i++, m += 2)
                            XS_GIS_CutLine[i] = new PointL(dValues[m], dValues[m + 1]);
                    }
                    //---
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                }
                //---
                if (loc[4])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[4] + "=", ref lineLabel, loc[4],
                        ref line, ref okP, 1, out sValues, ref MSG, ref bytesCount))
                        return MSG;
                    LastEdited = sValues[0];
                }
                //---
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, "#Sta/Elev=", ref lineLabel, false,
                        ref line, ref okP, 1, out sValues, out iValues, ref MSG, ref bytesCount))
                    return MSG;
                //---
                nStaElev = iValues[0];
                // #Sta/Elev= is required, so it is read with false instead of a probe result. The
                // count then sizes both arrays.
                StaE = new float[nStaElev];
                Elev = new float[nStaElev];
                //---
                int np = 10;
                // Pairs come five per line, which is ten values, and np drops only on the last
                // line. With 12 points, k=0 and k=5 read 10 values each and k=10 reads
                // (12-10)*2=4.
                for (int k = 0; k < nStaElev; k += 5)
                {
                    if (k + 4 >= nStaElev)
                        np = (nStaElev - k) * 2;
                    HECRAS4p10_File.ReadValuesFx(reader, Descr, 8, np, ref okP, out sValues, out fValues, ref MSG, ref bytesCount);
                    for (int i = k, m = 0; m < np; i++, m += 2)
                    {
                        StaE[i] = fValues[m];
                        Elev[i] = fValues[m + 1];
                    }
                }
                //---
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, "#Mann=", ref lineLabel, false, ref line, ref okP,
                    3, out sValues, out iValues, ref MSG, ref bytesCount))
                    return MSG;
                //---
                nStaMann = iValues[0]; nStaMannP[0] = iValues[1]; nStaMannP[1] = iValues[2];
                // Each Manning row is a station, a value and a third column, so one array is
                // allocated per column.
                StaM = new float[nStaMann];
                Mann = new float[nStaMann];
                MannP = new float[nStaMann];
                //---
                np = 9;
                // Triplets come three per line, which is nine values. With 7 rows, k=0 and k=3
                // read 9 values each and k=6 reads (7-6)*3=3.
                for (int k = 0; k < nStaMann; k += 3)
                {
                    if (k + 2 >= nStaMann)
                        np = (nStaMann - k) * 3;
                    HECRAS4p10_File.ReadValuesFx(reader, Descr, 8, np, ref okP, out sValues, out fValues, ref MSG,
                        ref bytesCount);
                    for (int i = k, m = 0; m < np; i++, m += 3)
                    {
                        StaM     [i] = fValues[m];
                        Mann     [i] = fValues[m+1];
                        MannP    [i] = fValues[m+2];
                    }
                }
                //---
                labels = new string[] { "Levee", "#XS Ineff", "#Block Obstruct", "#XS Lid", "Bank Sta" };
                // Second group of labels: four optional blocks in file order, then Bank Sta
                // (labels[4]), which must follow them.
                loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                if (loc[0])
                {
                    // The whole Levee line is kept as 8 raw tokens in LeveeS, so Write can
                    // reproduce fields this class does not interpret.
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[0] + "=", ref lineLabel, loc[0],
                        ref line, ref okP, 8, out LeveeS, ref MSG, ref bytesCount))
                        return MSG;
                    //---
                    if (LeveeS[1].Trim().Length > 0)
                        StaLevee[0] = float.Parse(LeveeS[1], CultureInfo.InvariantCulture);
                    else
                        StaLevee[0] = float.NaN;
                    // A blank right-hand token becomes NaN, which Convert2MIKE11 treats as no
                    // levee on that side.
                    if (LeveeS[4].Trim().Length > 0)
                        StaLevee[1] = float.Parse(LeveeS[4], CultureInfo.InvariantCulture);
                    else
                        StaLevee[1] = float.NaN;
                    //---
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                }
                if (loc[1])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[1] + "=", ref lineLabel, loc[1],
                        ref line, ref okP, 2, out sValues, out iValues, ref MSG, ref bytesCount))
                        return MSG;
                    //---
                    nIneff      = iValues[0];
                    nIneffP     = iValues[1];
                    // The four arrays are sized by the count before the triplet lines are read;
                    // PermIneff is replaced by the later flag read.
                    StaIneff1   = new float[nIneff];
                    StaIneff2   = new float[nIneff];
                    ElevIneff   = new float[nIneff];        
                    PermIneff   = new bool[nIneff];                                                            
                    //---
                    np = 9;
                    // Same three-per-line triplet layout as the Manning table, with np shrinking
                    // on the last line.
                    for (int k = 0; k < nIneff; k += 3)
                    {
                        if (k + 2 >= nIneff)
                            np = (nIneff - k) * 3;
                        HECRAS4p10_File.ReadValuesFx(reader, Descr, 8, np, ref okP, out sValues, out fValues,
                            ref MSG, ref bytesCount);
                        for (int i = k, m = 0; m < np; i++, m += 3)
                        {
                            StaIneff1  [i] = fValues[m];
                            StaIneff2  [i] = fValues[m + 1];
                            ElevIneff  [i] = fValues[m + 2];
                        }
                    }
                    //---
                    reader.ReadLine();
                    // The skipped line is the "Permanent Ineff=" label that Write puts before the
                    // flags. ReadValuesSp then reads nIneff T/F values into PermIneff.
                    HECRAS4p10_File.ReadValuesSp(reader, Descr, nIneff, ref okP, out sValues, out PermIneff, ref MSG, ref bytesCount);//: PermIneff = {true false} 
                    //---
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line,
                        ref okP, ref bytesCount);
                }
                //---
                if (loc[2])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[2] + "=", ref lineLabel, loc[2], ref line, ref okP,
                        2, out sValues, out iValues, ref MSG, ref bytesCount))
                        return MSG;
                    //---
                    nBlockObs       = iValues[0];
                    nBlockObsP      = iValues[1];
                    StaBlockObs1    = new float[nBlockObs];
                    StaBlockObs2    = new float[nBlockObs];
                    ElevBlockObs    = new float[nBlockObs];                                            
                    //---
                    np = 9;
                    // Block obstructions use the same three-triplets-per-line layout, and the loop
                    // is the same as for ineffective areas.
                    for (int k = 0; k < nBlockObs; k += 3)
                    {
                        if (k + 2 >= nBlockObs)
                            np = (nBlockObs - k) * 3;
                        HECRAS4p10_File.ReadValuesFx(reader, Descr, 8, np, ref okP, out sValues, out fValues,
                            ref MSG, ref bytesCount);
                        for (int i = k, m = 0; m < np; i++, m += 3)
                        {
                            StaBlockObs1[i]    = fValues[m + 0];
                            StaBlockObs2[i]    = fValues[m + 1];
                            ElevBlockObs[i]    = fValues[m + 2];
                        }
                    }
                    //---
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                }
                if (loc[3])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[3] + "=", ref lineLabel, loc[3], ref line, ref okP,
                        1, out sValues, out iValues, ref MSG, ref bytesCount))
                        return MSG;
                    //---
                    nXSLidP      = iValues[0];
                    StaXSLid     = new float[nXSLidP];
                    HighElevXSLid= new float[nXSLidP];
                    LowElevXSLid = new float[nXSLidP];
                    //---                                        
                    np = 9;
                    // Lid rows are station, high elevation and low elevation triplets, again three
                    // per line.
                    for (int k = 0; k < nXSLidP; k += 3)
                    {
                        if (k + 2 >= nXSLidP)
                            np = (nXSLidP - k) * 3;
                        HECRAS4p10_File.ReadValuesFx(reader, Descr, 8, np, ref okP, out sValues, out fValues,
                            ref MSG, ref bytesCount);
                        for (int i = k, m = 0; m < np; i++, m += 3)
                        {
                            StaXSLid            [i] = fValues[m];
                            HighElevXSLid       [i] = fValues[m + 1];
                            LowElevXSLid        [i] = fValues[m + 2];                            
                        }
                    }
                    //---
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                }
                //---
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[4] + "=", ref lineLabel, loc[4],
                    ref line, ref okP, 2, out sValues, out StaBank, ref MSG, ref bytesCount))
                    return MSG;
                //---
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, "XS Rating Curve=", ref lineLabel, false,
                    ref line, ref okP, 2, out sValues, out RatingCurve, ref MSG, ref bytesCount))
                    return MSG;
                //---
                labels = new string[] { "Sediment Elevation", "Vertical n Elevations", "Vertical n for Station", "Vertical n Flow" };
                // Bank Sta and XS Rating Curve above are required and replace StaBank and
                // RatingCurve through out parameters. This third group is optional. "Vertical n
                // for Station" can repeat, and "Vertical n Flow" is looked for only after vertical
                // n elevations were found.
                loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                if (loc[0])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[0] + "=", ref lineLabel, loc[0],
                        ref line, ref okP, 1, out sValues, out fValues, ref MSG, ref bytesCount))
                        return MSG;
                    SedElev = fValues[0];
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                }
                //---
                if (loc[1])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[1] + "=", ref lineLabel, loc[1],
                    ref line, ref okP, 1, out sValues, out iValues, ref MSG, ref bytesCount))
                        return MSG;
                    nVert_n_Elev = iValues[0];
                    Vert_n_Elev = new float[nVert_n_Elev];
                    //---
                    Vert_n_Sta = new float[nVert_n_Sta_Max];
                    Vert_n = new float[nVert_n_Sta_Max][];
                    nVert_n_Sta = 0;
                    //---
                    np = 10;
                    // Ten values per line. k advances by np, and on the last line np shrinks so
                    // that k lands exactly on nVert_n_Elev: for 25 elevations the reads are 10, 10
                    // and 5.
                    for (int k = 0; k < nVert_n_Elev; k += np)
                    {
                        if (k + np >= nVert_n_Elev)
                            np = nVert_n_Elev - k;
                        HECRAS4p10_File.ReadValuesFx(reader, Descr, 8, np, ref okP, out sValues, out fValues,
                            ref MSG, ref bytesCount);
                        for (int i = k, m = 0; m < np; i++, m += 1)
                            Vert_n_Elev[i] = fValues[m];
                    }
                    //---
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                    // Each repetition stores one station and its nVert_n_Elev values in the next
                    // free row, counts it, then probes the next line.
                    while (loc[2])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[2] + "=", ref lineLabel,
                            loc[2], ref line, ref okP, 1, out sValues, out fValues, ref MSG, ref bytesCount))
                            return MSG;
                        Vert_n_Sta[nVert_n_Sta] = fValues[0];
                        Vert_n[nVert_n_Sta] = new float[nVert_n_Elev];
                        //---
                        np = 10;
                        for (int k = 0; k < nVert_n_Elev; k += np)
                        {
                            if (k + np >= nVert_n_Elev)
                                np = nVert_n_Elev - k;
                            HECRAS4p10_File.ReadValuesFx(reader, Descr, 8, np, ref okP, out sValues, out fValues,
                                ref MSG, ref bytesCount);
                            for (int i = k, m = 0; m < np; i++, m += 1)
                                Vert_n[nVert_n_Sta][i] = fValues[m];
                        }
                        nVert_n_Sta++;
                        loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                    }
                    //---
                    if (loc[3])
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[3] + "=", ref lineLabel,
                            loc[3], ref line, ref okP, 1, out sValues, out iValues, ref MSG, ref bytesCount))
                            return MSG;
                        nVert_n_Flow = iValues[0];
                        loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                    }
                }
                //---
                labels = new string[] { "XS HTab Starting El and Incr", "XS HTab Horizontal Distribution", "Skew Angle", 
                    "Pilot Channel", "Minor Loss Coefficient", "Exp/Cntr"};
                // Last group of labels. Exp/Cntr (labels[5]) closes the block and is read into
                // ExpCntr even when no optional label came before it.
                loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                if (loc[0])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[0] + "=", ref lineLabel, loc[0],
                        ref line, ref okP, 3, out sValues, out HTab, ref MSG, ref bytesCount))
                        return MSG;
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                }
                if (loc[1])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[1] + "=", ref lineLabel, loc[1],
                        ref line, ref okP, 3, out sValues, out HTabDist, ref MSG, ref bytesCount))
                        return MSG;
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                }
                if (loc[2])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[2] + "=", ref lineLabel, loc[2],
                        ref line, ref okP, 1, out sValues, out fValues, ref MSG, ref bytesCount))
                        return MSG;
                    SkewAngle = fValues[0];
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                }
                if (loc[3])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[3] + "=", ref lineLabel, loc[3],
                        ref line, ref okP, 3, out sValues, out PilotChannel, ref MSG, ref bytesCount))
                        return MSG;
                    loc = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out lineLabel, ref line, ref okP, ref bytesCount);
                }
                if (loc[4])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[4] + "=", ref lineLabel, loc[4],
                        ref line, ref okP, 1, out sValues, out fValues, ref MSG, ref bytesCount))
                        return MSG;
                    MinorLossCoeff = fValues[0];
                }
                if(!HECRAS4p10_File.ReadValuesAfterLabel(reader, Descr, labels[5] + "=", ref lineLabel, loc[5],
                    ref line, ref okP, 2, out sValues, out ExpCntr, ref MSG, ref bytesCount))
                    return MSG;
                //---
            }
            catch (Exception exc)
            {
                // The note is appended to whatever MSG already held, and Read still returns
                // normally rather than rethrowing.
                MSG += Environment.NewLine + "  Error while reading the file. " + exc.Message +
                    " => X-sections parameters not read completely.";
            }
            //---
            return MSG;
        }
        //end Sub


        public bool Write(StreamWriter writer, int iProgramVersion)
        {
            // Writes the block in the order Read expects and returns false if any write throws.
            // Optional blocks are written only when they hold data, so a later Read leaves those
            // fields at constructor defaults.
            bool okS = true;
            string s;
            int j, j1;
            //---
            try
            {
                //---
                writer.WriteLine("Type RM Length L Ch R = 1 ," + sStation.PadRight(8) + "," +
                    DnLengths[0].ToString("0.###", CultureInfo.InvariantCulture).Replace("NaN", "") + "," +
                    DnLengths[1].ToString("0.###", CultureInfo.InvariantCulture).Replace("NaN", "") + "," +
                    DnLengths[2].ToString("0.###", CultureInfo.InvariantCulture).Replace("NaN", ""));
                //---
                if (NodePhoto.Length > 0)
                {
                    writer.WriteLine("Node Photo=" + NodePhoto);
                }
                //---
                if (Desc.Length > 0)
                {
                    writer.WriteLine("BEGIN DESCRIPTION:");
                    writer.WriteLine(Desc);
                    writer.WriteLine("END DESCRIPTION:");
                }
                //---
                if (NodeName.Length > 0)
                {
                    writer.WriteLine("Node Name=" + NodeName);
                }
                //---
                if (nXS_GIS_CutLine > 0)
                {
                    // Points are written two per line to match the four-value lines Read expects.
                    // An odd count leaves one point alone on the last line.
                    writer.WriteLine("XS GIS Cut Line=" + nXS_GIS_CutLine.ToString("0", CultureInfo.InvariantCulture));
                    for (int j0 = 0; j0 < nXS_GIS_CutLine; j0 += 2)
                    {
                        s = "";
                        for (j = j0; (j - j0 <= 1) && (j < nXS_GIS_CutLine); j++)
                        {
                            s += Math0D.ToStringPad(XS_GIS_CutLine[j].X, 14, 0, 16, false);
                            s += Math0D.ToStringPad(XS_GIS_CutLine[j].Y, 14, 0, 16, false);
                        }
                        writer.WriteLine(s);
                    }
                }
                //---
                writer.WriteLine("Node Last Edited Time=" + LastEdited);
                //---
                writer.WriteLine("#Sta/Elev= " + nStaElev.ToString("0", CultureInfo.InvariantCulture) + " ");
                // Five station/elevation pairs per line, matching Read's ten-value lines.
                for (int j0 = 0; j0 < nStaElev; j0 += 5)
                {
                    s = "";
                    for (j = j0; (j - j0 <= 4) && (j < nStaElev); j++)
                        s += Math0D.ToStringPad(StaE[j], 4, 0, 8) + 
                            Elev[j].ToString("0.####", CultureInfo.InvariantCulture).PadLeft(8);
                    writer.WriteLine(s);
                }
                //---
                s = "#Mann= " + nStaMann.ToString("0", CultureInfo.InvariantCulture) + " ,";
                // A space is added only for a non-negative value, so that a minus sign takes its
                // place: p0=0 gives "#Mann= 3 , 0 , 0 " and p0=-1 gives "#Mann= 3 ,-1 , 0 ".
                if (nStaMannP[0] >= 0)
                    s += " ";
                s += nStaMannP[0].ToString("0", CultureInfo.InvariantCulture) + " , " + nStaMannP[1].ToString("0", CultureInfo.InvariantCulture) + " ";
                writer.WriteLine(s);
                //---
                for (int j0 = 0; j0 < nStaMann; j0 += 3)
                {
                    // "NaN" text is replaced by three spaces of the same length, so a missing
                    // value leaves its column blank without shifting the rest of the row.
                    s = "";
                    for (j = j0; (j - j0 <= 2) && (j < nStaMann); j++)
                        s += Math0D.ToStringPad(StaM[j], 4, 0, 8) + 
                            Math0D.ToStringPad(Mann[j], 5, 0, 8) + 
                            Math0D.ToStringPad(MannP[j], 5, 0, 8);
                    //---
                    writer.WriteLine(s.Replace("NaN", "   "));
                }
                //---
                if (LeveeS != null)
                {
                    // The raw Levee tokens are re-joined by ToStringCom. Edits to StaLevee alone
                    // are therefore not written unless LeveeS is updated too.
                    writer.WriteLine("Levee=" + HECRAS4p10_File.ToStringCom(LeveeS));
                }
                //---
                if (nIneff > 0)
                {
                    // Same sign-aligned spacing as the #Mann header, applied to nIneffP.
                    s = "#XS Ineff= " + nIneff.ToString("0", CultureInfo.InvariantCulture) + " ,";
                    if (nIneffP >= 0)
                        s += " ";
                    s += nIneffP.ToString("0", CultureInfo.InvariantCulture) + " ";
                    writer.WriteLine(s);
                    //---
                    for (int j0 = 0; j0 < nIneff; j0 += 3)
                    {
                        s = "";
                        for (j = j0; (j - j0 <= 2) && (j < nIneff); j++)
                            s += Math0D.ToStringPad(StaIneff1[j], 4,0,8) + 
                                Math0D.ToStringPad(StaIneff2[j], 4,0,8) +
                                Math0D.ToStringPad(ElevIneff[j], 4, 0, 8);
                        //---
                        writer.WriteLine(s.Replace("NaN", "   "));
                    }
                    //---
                    writer.WriteLine("Permanent Ineff=");
                    // Each flag is an 8-character field, seven spaces then T or F, and all flags
                    // go on the single line after the label.
                    s = "";
                    for (j = 0; j < nIneff; j++)
                    {
                        if (PermIneff[j])
                            s += "       T";
                        else
                            s += "       F";
                    }
                    writer.WriteLine(s);
                }
                //---
                if (nBlockObs > 0)
                {
                    s = "#Block Obstruct= " + nBlockObs.ToString("0", CultureInfo.InvariantCulture) + " ,";
                    if (nBlockObsP >= 0)
                        s += " ";
                    s += nBlockObsP.ToString("0", CultureInfo.InvariantCulture) + " ";
                    writer.WriteLine(s);
                    for (int j0 = 0; j0 < nBlockObs; j0 += 3)
                    {
                        s = "";
                        for (j = j0; (j - j0 <= 2) && (j < nBlockObs); j++)
                            s += Math0D.ToStringPad(StaBlockObs1 [j], 4, 0, 8) + 
                                Math0D.ToStringPad(StaBlockObs2 [j], 4, 0, 8) + 
                                Math0D.ToStringPad(ElevBlockObs [j], 4, 0, 8);
                        //---
                        writer.WriteLine(s.Replace("NaN", "   "));
                    }
                }
                //---
                if (nXSLidP > 0)
                {
                    // The lid header has a single count, matching the one integer Read takes for
                    // #XS Lid.
                    s = "#XS Lid= " + nXSLidP.ToString("0", CultureInfo.InvariantCulture);
                    writer.WriteLine(s);
                    for (int j0 = 0; j0 < nXSLidP; j0 += 3)
                    {
                        s = "";
                        for (j = j0; (j - j0 <= 2) && (j < nXSLidP); j++)
                            s += Math0D.ToStringPad(StaXSLid[j], 4, 0, 8) + 
                                Math0D.ToStringPad(HighElevXSLid[j], 4, 0, 8) + 
                                Math0D.ToStringPad(LowElevXSLid[j], 4, 0, 8);
                        //---
                        writer.WriteLine(s.Replace("NaN", "   "));
                    }
                }
                //---
                writer.WriteLine("Bank Sta=" + StaBank[0].ToString("0.####", CultureInfo.InvariantCulture) + "," + StaBank[1].ToString("0.####", CultureInfo.InvariantCulture));
                //---
                writer.WriteLine("XS Rating Curve= " + RatingCurve[0].ToString("0", CultureInfo.InvariantCulture) + " ," + RatingCurve[1].ToString("0", CultureInfo.InvariantCulture));
                //---
                if(SedElev != 0 || (nBlockObs > 0 && iProgramVersion >= 500)  )
                {
                   // Sediment Elevation is written when it is nonzero, or when there are block
                   // obstructions and iProgramVersion is at least 500; in that second case a zero
                   // value is written too.
                   writer.WriteLine("Sediment Elevation=" + SedElev.ToString("0.###", CultureInfo.InvariantCulture));
                }
                //---
                if (nVert_n_Elev > 0)
                {
                    // Elevations are written ten per line, matching Read's ten-value chunks.
                    writer.WriteLine("Vertical n Elevations=" + nVert_n_Elev.ToString());
                    for (int j0 = 0; j0 < nVert_n_Elev; j0 += 10)
                    {
                        s = "";
                        for (j = j0; (j - j0 <= 9) && (j < nVert_n_Elev); j++)
                            s += Math0D.ToStringPad(Vert_n_Elev[j], 4, 0, 8);
                        //---
                        writer.WriteLine(s);
                    }
                    //---
                    for (j1 = 0; j1 < nVert_n_Sta; j1++)
                    {
                        // Each filled station row repeats the ten-per-line layout of the
                        // elevations, with missing values blanked.
                        writer.WriteLine("Vertical n for Station=" + Vert_n_Sta[j1].ToString("0.###", CultureInfo.InvariantCulture));
                        for (int j0 = 0; j0 < nVert_n_Elev; j0 += 10)
                        {
                            s = "";
                            for (j = j0; (j - j0 <= 9) && (j < nVert_n_Elev); j++)
                                s += Math0D.ToStringPad(Vert_n[j1][j], 6, 0, 8);
                            //---
                            writer.WriteLine(s.Replace("NaN", "   "));
                        }
                    }
                    // Vertical n Flow is written whenever vertical n elevations exist, which is
                    // the only case in which Read looks for it.
                    writer.WriteLine("Vertical n Flow=" + nVert_n_Flow.ToString());
                }
                //---
                if (HTab.Max() != 0)
                {
                    // This is skipped only when the largest HTab entry is exactly zero, for
                    // example the constructor's all-zero default.
                    writer.WriteLine("XS HTab Starting El and Incr=" + HTab[0].ToString("0.#####", CultureInfo.InvariantCulture) + "," + 
                        HTab[1].ToString("0.###", CultureInfo.InvariantCulture) + ", " + HTab[2].ToString("0.###", CultureInfo.InvariantCulture) + " ");
                }
                //---
                if(iProgramVersion >=500)
                    writer.WriteLine("XS HTab Horizontal Distribution= " + HTabDist[0].ToString("0", CultureInfo.InvariantCulture) + " , " + 
                        HTabDist[1].ToString("0", CultureInfo.InvariantCulture) + " , " + HTabDist[2].ToString("0", CultureInfo.InvariantCulture) + " ");
                //---
                if (SkewAngle > 0)
                    writer.WriteLine("Skew Angle= " + SkewAngle.ToString("0.###", CultureInfo.InvariantCulture));
                //---
                if (PilotChannel.Max() != 0)
                    writer.WriteLine("Pilot Channel=" + PilotChannel[0].ToString("0.#######", CultureInfo.InvariantCulture) + "," + 
                        PilotChannel[1].ToString("0.###", CultureInfo.InvariantCulture) + "," + PilotChannel[2].ToString("0.###", CultureInfo.InvariantCulture));
                //---
                if (MinorLossCoeff != 0)
                    writer.WriteLine("Minor Loss Coefficient=" + MinorLossCoeff.ToString("0.#######", CultureInfo.InvariantCulture));
                //---
                writer.WriteLine("Exp/Cntr=" + ExpCntr[0].ToString("0.###", CultureInfo.InvariantCulture) + "," + ExpCntr[1].ToString("0.###", CultureInfo.InvariantCulture));
                // A blank line ends the block, and the writer is flushed before returning.
                writer.WriteLine();
                //---
                writer.Flush();
                //---
            }
            catch
            {
                // Any exception gives false, and lines already written stay in the stream.
                okS = false;
            }
            return okS;
        }


        /// <summary>
        /// Builds a new MIKE11_Xsection in Xs and returns warnings. Chainage and cut-line
        /// coordinates are scaled by fXY and rounded to dDec decimals. Stations and elevations are
        /// scaled by fElev only at the end, after markers and resistance are found in the original
        /// units, so dTol is in StaE's units. Manning values are rounded to nDec decimals and
        /// compared with nTol. ImproveProfiles runs first and changes this object's profile and
        /// Manning arrays in place.
        /// </summary>
        public string Convert2MIKE11(string branchName, string topoId, double fXY, float fElev, int dDec, int nDec, float dTol, float nTol)
        {
            string MSG = "";

            Xs = new MIKE11_Xsection();
            // An empty branchName falls back to river and reach joined by an underscore.
            Xs.BranchName = branchName == "" ? RiverReachNames[0] + "_" + RiverReachNames[1] : branchName;
            Xs.TopoId = topoId;
            Xs.XsId = sStation;
            Xs.Chainage = Math.Round(Chainage * fXY, dDec);
            //---
            if (nXS_GIS_CutLine > 1)
            {
                // CoordOp is set to 2 only when the cut line has at least two points. Only its
                // first and last point are kept, so interior vertices are not carried over.
                Xs.CoordOp = 2;
                Xs.coordXY[0] = XS_GIS_CutLine[0].X* fXY;
                Xs.coordXY[1] = XS_GIS_CutLine[0].Y* fXY;
                int xsli = nXS_GIS_CutLine - 1;
                Xs.coordXY[2] = XS_GIS_CutLine[xsli].X* fXY;
                Xs.coordXY[3] = XS_GIS_CutLine[xsli].Y* fXY;
            }
            //---
            ImproveProfiles(dTol);
            //---
            Xs.ProfileN = nStaElev;
            // ProfileN is taken after ImproveProfiles, so it counts the bank and Manning stations
            // that were inserted there.
            Xs.ProfileC1_X = new double[Xs.ProfileN];
            Xs.ProfileC2_Z = new double[Xs.ProfileN];
            Xs.ProfileC3_R = new double[Xs.ProfileN];
            Xs.ProfileC4_M = new byte[Xs.ProfileN];
            Xs.ProfileC5 = new int[Xs.ProfileN];
            Xs.ProfileC6 = new double[Xs.ProfileN];
            Xs.ProfileC7 = new int[Xs.ProfileN];
            //---
            int kChannelMin = 0, kMann = 0;
            // oneLeftBank keeps the first point within dTol of StaBank[0] and oneRightBank the
            // last point within dTol of StaBank[1]. kChannelMin is the first lowest point because
            // the comparison is strict. kIneff and kIneff2 default to the two ends.
            int oneLeftBank = -1, oneRightBank = -1;
            int kIneff = 0, kIneff2 = Xs.ProfileN - 1;
            int k2m;
            //---
            for (int i = 0; i < Xs.ProfileN; i++)
            {
                //---
                Xs.ProfileC1_X[i] = StaE[i];
                Xs.ProfileC2_Z[i] = Elev[i];
                //---
                if (Xs.ProfileC2_Z[i] < Xs.ProfileC2_Z[kChannelMin])
                    kChannelMin = i;
                //---
                if (oneLeftBank == -1 && Math0D.IsEqualTol(Xs.ProfileC1_X[i], StaBank[0], dTol))
                    oneLeftBank = i;
                if (Math0D.IsEqualTol(Xs.ProfileC1_X[i], StaBank[1], dTol))
                    oneRightBank = i;
                // kIneff becomes the first point of the last distinct station at or left of the
                // left levee. Duplicate points at one station keep the earlier index, because
                // StaE[i] then equals StaE[kIneff].
                if (float.IsNaN(StaLevee[0]) == false && StaE[i] <= StaLevee[0] && StaE[i] != StaE[kIneff])
                    kIneff = i;
                // k2m walks from the right end, so kIneff2 ends as the last point of the leftmost
                // station at or right of the right levee.
                k2m = Xs.ProfileN - 1 - i;
                if (float.IsNaN(StaLevee[1]) == false &&  StaLevee[1] <= StaE[k2m] && StaE[k2m] != StaE[kIneff2])
                    kIneff2 = k2m;                    
                //---                
                while (kMann + 1 < nStaMann && StaM[kMann + 1] - dTol < StaE[i] && 
                    (!(i==oneRightBank && i !=Xs.ProfileN-1) || !(Math0D.IsEqualTol(StaE[i], StaE[i + 1], dTol))))
                {
                    // kMann advances while the next breakpoint starts before this point, less
                    // dTol. The exception is the right bank when the next point has the same
                    // station: there the current value is held for that vertical step.
                    kMann++; 
                }
                //---
                if (i == 0)
                    Xs.ProfileC3_R[i] = Math.Round(Mann[kMann], nDec);
                // Slot i+1 gets the value current at point i, and slot 0 copies the first value.
                // Example with a small dTol: StaM {0,50}, Mann {0.05,0.03} and StaE {0,25,50,75}
                // give {0.05,0.05,0.05,0.03}, since kMann moves to 1 only at i=2.
                if (i < Xs.ProfileN - 1)
                    Xs.ProfileC3_R[i + 1] = Math.Round(Mann[kMann], nDec);
            }
            //---
            Xs.ProfileC4_M[kIneff] = (byte) (Xs.ProfileC4_M[kIneff] | 1);
            Xs.ProfileC4_M[kChannelMin] = (byte) (Xs.ProfileC4_M[kChannelMin] | 2);
            Xs.ProfileC4_M[kIneff2] = (byte) (Xs.ProfileC4_M[kIneff2] | 4);
            if (oneLeftBank!=-1)
                Xs.ProfileC4_M[oneLeftBank] = (byte) (Xs.ProfileC4_M[oneLeftBank] | 8);
            else
                MSG += Environment.NewLine + "  Left bank marker 4 not found.";
            if (oneRightBank != -1)
                Xs.ProfileC4_M[oneRightBank] = (byte) (Xs.ProfileC4_M[oneRightBank] | 16);
            else
                MSG += Environment.NewLine + "  Right bank marker 5 not found.";
            //---
            Xs.ResistanceNuOp[0] = 2;
            // ResistanceNuOp[0] stays 2 unless both banks were found and every value matches,
            // within nTol, the value at the end of its zone. The zones are left overbank up to
            // oneLeftBank, channel up to oneRightBank and right overbank to the last point; if all
            // match it becomes 1.
            if (oneLeftBank!=-1 && oneRightBank!=-1)
            {
                bool okComp = true;
                for (int i = 0; i < Xs.ProfileN; i++)
                {
                    if (i <= oneLeftBank)
                        okComp = okComp && Math0D.IsEqualTol(Xs.ProfileC3_R[i], Xs.ProfileC3_R[oneLeftBank], nTol);
                    else if (i <= oneRightBank)
                        okComp = okComp && Math0D.IsEqualTol(Xs.ProfileC3_R[i], Xs.ProfileC3_R[oneRightBank], nTol);
                    else
                        okComp = okComp && Math0D.IsEqualTol(Xs.ProfileC3_R[i], Xs.ProfileC3_R[Xs.ProfileN - 1], nTol);
                }
                if (okComp)
                    Xs.ResistanceNuOp[0] = 1;
            }
            Xs.ResistanceNuOp[1] = 1;//always Manning's n
            // The five ResistanceNuX entries take the resistance at the lowest point, the first
            // point, the lowest point again, the last point and the lowest point once more.
            Xs.ResistanceNuX[0] = Xs.ProfileC3_R[kChannelMin];
            Xs.ResistanceNuX[1] = Xs.ProfileC3_R[0];
            Xs.ResistanceNuX[2] = Xs.ProfileC3_R[kChannelMin];
            Xs.ResistanceNuX[3] = Xs.ProfileC3_R[Xs.ProfileN - 1];
            Xs.ResistanceNuX[4] = Xs.ProfileC3_R[kChannelMin];
            //---
            for (int i = 0; i < Xs.ProfileN; i++)
            {
                // Scaling is done last so that the tolerance comparisons above used unscaled
                // stations.
                Xs.ProfileC1_X[i] = Math.Round(Xs.ProfileC1_X[i] * fElev, dDec);
                Xs.ProfileC2_Z[i] = Math.Round(Xs.ProfileC2_Z[i] * fElev, dDec);
            }
            //---
            return MSG;
        }


        /// <summary>
        /// Replaces this section's geometry with that of Xs0 and returns warnings. With okMarkers13
        /// the profile is trimmed to the points between markers 1 and 3, and the cut line is
        /// shortened to match. Stations, elevations and cut-line coordinates are scaled by fElev
        /// and rounded to 3 decimals. Manning rows are built per point and collapsed where the
        /// value does not change. Banks, bottom and HTab are then derived from the new profile.
        /// </summary>
        public string ImportFromMIKE11(MIKE11_Xsection Xs0, float fElev, bool okMarkers13)
        {
            string MSG = "";
            //---            
            Xs = Xs0;
            Chainage = Xs0.Chainage;
            // Xs refers to the same object as Xs0, so Check and GetErrorMsg act on the caller's
            // object.
            Xs.Check();
            Xs.GetErrorMsg(false, true);
            //---
            if (Xs.KMarkers[0] == -1)
                Xs.KMarkers[0] = 0;
            if (Xs.KMarkers[2] == -1)
                Xs.KMarkers[2] = Xs.ProfileN - 1;
            // Without okMarkers13 the whole profile is kept, from index 0 to the last point.
            int kLeftDefault = okMarkers13 ? Xs.KMarkers[0] : 0;
            int kRightDefault = okMarkers13 ? Xs.KMarkers[2] : Xs.ProfileN - 1;
            //---
            if (Xs.CoordOp == 2)
            {
                // Only a two-point cut line is produced, from the two coordinate pairs in coordXY.
                nXS_GIS_CutLine = 2;
                XS_GIS_CutLine = new PointL[nXS_GIS_CutLine];
                XS_GIS_CutLine[0] = new PointL(Math.Round(Xs.coordXY[0] * fElev, 3), Math.Round(Xs.coordXY[1] * fElev, 3));
                XS_GIS_CutLine[1] = new PointL(Math.Round(Xs.coordXY[2] * fElev, 3), Math.Round(Xs.coordXY[3] * fElev, 3));
                //---
                SegmentL seg = new SegmentL(XS_GIS_CutLine[0], XS_GIS_CutLine[1], 1E-10);
                if (seg.D12 > 0)
                {
                    if (okMarkers13)
                    {
                        // When trimming, each end is moved with seg.V12 by the station span cut
                        // off at that end, scaled by fElev. The right-hand offset is negative
                        // because ProfileC1_X[kRightDefault] is not beyond the last station.
                        if (kLeftDefault > 0)
                            XS_GIS_CutLine[0] = XS_GIS_CutLine[0].VectorSum(seg.V12, 
                                (Xs.ProfileC1_X[kLeftDefault] - Xs.ProfileC1_X[0]) * fElev);
                        if (kRightDefault < Xs.ProfileN - 1)
                            XS_GIS_CutLine[1] = XS_GIS_CutLine[1].VectorSum(seg.V12, 
                                (Xs.ProfileC1_X[kRightDefault] - Xs.ProfileC1_X[Xs.ProfileN - 1]) * fElev);
                        //---
                        seg = new SegmentL(XS_GIS_CutLine[0], XS_GIS_CutLine[1], 1E-10);
                    }
                    if (seg.D12 > 0)
                    {
                        // r is the difference between the imported station span and the line
                        // length, and it is used to move the end point: a span of 100 over a line
                        // of 98 gives r=2.
                        double r = (Xs.ProfileC1_X[kRightDefault] - Xs.ProfileC1_X[kLeftDefault]) * fElev - seg.D12;
                        if (r != 0)
                            XS_GIS_CutLine[1] = XS_GIS_CutLine[1].VectorSum(seg.V12, r);
                    }
                }
            }
            //---
            nStaElev = kRightDefault - kLeftDefault + 1;
            //---
            StaE = new float[nStaElev];
            Elev = new float[nStaElev];
            //---
            nStaMann = nStaElev;
            StaM = new float[nStaMann];
            Mann = new float[nStaMann];
            MannP = new float[nStaMann];
            //---
            for (int i = 0, k = kLeftDefault; k <= kRightDefault; i++, k++)
            {
                StaE[i] = (float) Math.Round(Xs.ProfileC1_X[k] * fElev, 3);
                Elev[i] = (float) Math.Round(Xs.ProfileC2_Z[k] * fElev, 3);
                //---
                StaM[i] = StaE[i];
                // The value for point k is read from slot k+1, except at the last point. This
                // mirrors Convert2MIKE11, which writes each value one slot ahead. With
                // ResistanceNuOp[1] equal to 2 the stored value is inverted.
                int l = k == Xs.ProfileN - 1 ? k : k + 1;
                if (Xs.ResistanceNuOp[1] == 1)
                    Mann[i] = (float) Math.Round(Xs.ProfileC3_R[l], 4);
                else if (Xs.ResistanceNuOp[1] == 2)
                    Mann[i] = (float) Math.Round(1 / Xs.ProfileC3_R[l], 4);
            }
            //---
            if (Xs.ResistanceNuOp[1] == 1 || Xs.ResistanceNuOp[1] == 2)
            {
                //---
                int i2 = 0;
                // Consecutive equal values are collapsed, so a breakpoint remains only where n
                // changes. StaM {0,10,20,30,40} with Mann {0.03,0.03,0.05,0.05,0.03} becomes StaM
                // {0,20,40}, Mann {0.03,0.05,0.03} and nStaMann 3. MannP is left at zero.
                for (int l = 1; l < nStaElev; l++)
                    if (Mann[l] != Mann[l - 1])
                    {
                        i2++;
                        StaM[i2] = StaM[l];
                        Mann[i2] = Mann[l];
                    }
                nStaMann = i2 + 1;
            }
            else
            {
                // For other resistance types a warning is prefixed unless MSG already holds text,
                // and nStaMann 0 means no Manning rows.
                if (MSG.Length == 0)
                    MSG = "Warning: " + Xs.GetErrorMsg(true, true);
                MSG += " Resistance coefficient is not specified as Manning's n or M, and therefore, it is not imported." +
                    Environment.NewLine;
                nStaMann = 0;
            }
            //---
            StaBank = new float[] { StaE[Xs.KMarkers[0] - kLeftDefault], StaE[Xs.KMarkers[2] - kLeftDefault] };
            AdjustBankStations();
            //---
            StaBottom = Xs.KMarkers[1] > -1 ? StaE[Xs.KMarkers[1] - kLeftDefault] : (StaBank[0] + StaBank[1]) / 2;
            AdjustBottomStation(0.15f, true);
            //---
            int nLevels = Xs0.nHLevels;
            if (nLevels < 50)
                nLevels = 50;
            else if (nLevels > 500)
                nLevels = 500;
            float elevMin = Elev.Min();
            float dLevelsX = (Elev.Max() - elevMin)/nLevels;
            // A minimum step of 0.001 keeps a flat profile from giving a zero increment.
            if (dLevelsX < 0.001f)
                dLevelsX = 0.001f;
            HTab = new float[] { elevMin + dLevelsX, dLevelsX, nLevels };
            //---
            Xs = Xs0.Copy();
            return MSG;
        }

        /// <summary>
        /// Moves each bank station to a local high point of the profile. The left bank climbs right
        /// while the next point is higher, then left while the previous point is higher; the right
        /// bank does the same, starting leftwards. Example: Elev {5,3,4,6,2} with the left bank at
        /// index 1 ends at index 3. The new stations are kept only when the left index stays below
        /// the right one.
        /// </summary>
        public void AdjustBankStations()
        {
            // FindIndex returns positions as floats, which are truncated to int point indices.
            float[] res3 = Math1D.FindIndex(StaE, StaBank);
            int k = (int) res3[0];
            while (k + 1 < nStaElev && Elev[k] < Elev[k + 1])
            {
                k++;
            }
            while (k > 0 && Elev[k] < Elev[k - 1])
            {
                k--;
            }
            int k1 = (int) res3[1];
            while (k1 > 0 && Elev[k1] < Elev[k1 - 1])
            {
                k1--;
            }
            while (k1 + 1 < nStaElev && Elev[k1] < Elev[k1 + 1])
            {
                k1++;
            }
            if (k < k1)
            {
                StaBank = new float[] { StaE[k], StaE[k1] };
            }
        }

        /// <summary>
        /// Sets StaBottom from where the profile between the banks crosses a level slightly above
        /// the lowest point. With okRel the offset is depthFactor times the elevation range,
        /// otherwise depthFactor itself: a range 100 to 110 with factor 0.15 gives 101.5. One
        /// crossing is used directly, several give the midpoint of the first and last, and none
        /// leaves StaBottom unchanged.
        /// </summary>
        public void AdjustBottomStation(float depthFactor, bool okRel)
        {
            float depthFactor0 = depthFactor, elevMin = Elev.Min();
            if (okRel)
            {
                float elevMax = Elev.Max();
                depthFactor0 = (elevMax - elevMin) * depthFactor;
            }
            //---
            float elevChannel = elevMin + depthFactor0;           
            float[] sta = GetStationsForElevation(elevChannel, true);
            int n = sta.Length;
            if (n == 1)
                StaBottom = sta[0];
            else if(n>1)
                StaBottom = (sta[0] + sta[n - 1]) / 2;
        }

        /// <summary>
        /// Returns the index of the lowest point whose station lies within the banks, inclusive,
        /// and stores its station in StaBottom. Ties keep the first point. It returns -1 and leaves
        /// StaBottom unchanged when no point is between the banks.
        /// </summary>
        public int EvaluateBottomStation()
        {
            int k = -1;
            for (int i0 = 0; i0 < nStaElev; i0++)
            {
                if (StaBank[0] <= StaE[i0] && StaE[i0] <= StaBank[1])
                {
                    if (k ==-1 || Elev[i0] < Elev[k])
                        k = i0;
                }
            }
            //---
            if(k!=-1)
               StaBottom = StaE[k];
            return k;           
        }

        /// <summary>
        /// Returns the stations where the profile meets elev0: exact points plus linear crossings
        /// between neighbours. Example: StaE {0,10,20}, Elev {5,1,5} and elev0 3 give {5,15}. A
        /// level outside the elevation range returns an empty array.
        /// </summary>
        public float[] GetStationsForElevation(float elev0, bool okBetweenBanks)
        {
            float[] stations = new float[nStaElev];
            int n = 0;
            //---
            float elevMin = Elev.Min(), elevMax = Elev.Max();
            if (elevMin <= elev0 && elev0 <= elevMax)
            {
                for (int i = 0; i < nStaElev; i++)
                {
                    bool okC1 = Elev[i] == elev0;
                    bool ok1 = i+1 < nStaElev;
                    bool okC2= ok1 && Elev[i + 1] == elev0;
                    if (okC1 || okC2)
                    {
                        if (okC1)
                        {
                            stations[n] = StaE[i];
                            n++;
                        }
                        if (okC2)
                        {
                            stations[n] = StaE[i + 1];
                            n++;
                            // The matched next point is skipped so that it is not counted again as
                            // an exact match on the following pass.
                            i++;
                        }
                    }
                    else if (ok1 && ((Elev[i]<elev0 && elev0<Elev[i+1]) || 
                        (Elev[i+1]<elev0 && elev0<Elev[i])))
                    {
                        // Linear interpolation of the station between points i and i+1 at elev0.
                        // The strict inequalities above guarantee that the two elevations differ.
                        stations[n] = (StaE[i + 1] - StaE[i]) * (elev0 - Elev[i]) / 
                            (Elev[i + 1] - Elev[i]) + StaE[i];
                        n++;
                    }
                }
            }
            //---
            stations = Math1D.ReDim(stations, n);
            // With okBetweenBanks the result is passed through Math1D.DeleteBound with the two
            // bank stations.
            if(okBetweenBanks)
                stations = Math1D.DeleteBound(stations, StaBank[0], StaBank[1]);
            return stations;
        }

        
        /// <summary>
        /// Prepares the profile for conversion. Points with NaN station or elevation are dropped,
        /// and Manning rows with NaN fields or a non-positive value are dropped. Then the bank
        /// stations and every Manning breakpoint are inserted as profile stations, and elevations
        /// are resampled onto the new station list. Arrays and counts are replaced in place, and
        /// tol is passed to InsertNew.
        /// </summary>
        public void ImproveProfiles(float tol)
        {
            int k = 0;
            for (int i = 0; i < nStaElev; i++)
            {
                // The first pass counts valid points, and the arrays are rebuilt only when some
                // are invalid.
                if (float.IsNaN(StaE[i]) == false && float.IsNaN(Elev[i]) == false) 
                    k++;
            }
            if (k < nStaElev)
            {
                var sta1 = new float[k];
                var elev1 = new float[k];
                int y = 0;
                for (int i = 0; i < nStaElev; i++)
                {
                    if (float.IsNaN(StaE[i]) == false && float.IsNaN(Elev[i]) == false)
                    {
                        sta1[y] = StaE[i];
                        elev1[y] = Elev[i];
                        y++;
                    }
                }
                nStaElev = k;
                StaE = sta1;
                Elev = elev1;
            }
            k = 0;
            for (int i = 0; i < nStaMann; i++)
            {
                // A Manning row needs a numeric station and a positive value. MannP is carried
                // along but not checked.
                if (float.IsNaN(StaM[i]) == false && float.IsNaN(Mann[i]) == false && Mann[i] > 0)
                    k++;
            }
            if (k < nStaMann)
            {
                var statM1 = new float[k];
                var mann1 = new float[k];
                var mannP1 = new float[k];
                int y = 0;
                for (int i = 0; i < nStaMann; i++)
                {
                    if (float.IsNaN(StaM[i]) == false && float.IsNaN(Mann[i]) == false && Mann[i] >0)
                    {
                        statM1[y] = StaM[i];
                        mann1[y] = Mann[i];
                        mannP1[y] = MannP[i];
                        y++;
                    }
                }
                nStaMann = k;
                StaM = statM1;
                Mann = mann1;
                MannP = mannP1;
            }
            //---
            float[] sta2 = Math1D.InsertNew(StaE, StaBank[0], tol);
            // Inserting the banks and breakpoints makes them real profile points, which
            // Convert2MIKE11 needs in order to set bank markers and switch Manning values.
            sta2 = Math1D.InsertNew(sta2, StaBank[1], tol);
            //---------
            for (int i = 0; i < nStaMann; i++)
            {
                sta2 = Math1D.InsertNew(sta2, StaM[i], tol);
            }
            //---------            
            if (sta2.Length > nStaElev)
            {
                // Elevations are resampled only when stations were added, and the old StaE is
                // still used as the source before it is replaced.
                float[] elev2 = Math1D.Resampling(Elev, StaE, sta2, float.MaxValue,
                    float.MaxValue, float.NaN);
                Elev = elev2;
                StaE = sta2;
                nStaElev = sta2.Length;
            }
        }



        /// <summary>
        /// Finds where the cut line crosses the reach polyline and sets ChainageFromGIS_CutLine to
        /// the reach chainage at the start vertex plus the distance along that reach segment.
        /// Zero-length segments on either line are skipped. The first crossing found stops both
        /// loops. With no crossing the chainage stays NaN and P0 keeps its previous value.
        /// </summary>
        public void EvaluateChainageFromGIS_CutLine(HECRAS4p10_RiverReach riverReach, double presXY)
        {
            double dist1 = 0, dist2 = 0;
            ChainageFromGIS_CutLine = double.NaN;
            //---
            for (int i = 0; i < nXS_GIS_CutLine - 1; i++)
            {
                SegmentL seg = new SegmentL(XS_GIS_CutLine[i], XS_GIS_CutLine[i + 1], presXY);
                if (seg.D12 > 0)
                {
                    for (int k = 0; k < riverReach.nVertices - 1; k++)
                    {
                        SegmentL seg1 = new SegmentL(riverReach.Vertices[k], riverReach.Vertices[k + 1], presXY);
                        if (seg1.D12 > 0)
                        {
                            // The intersection of the two infinite lines is accepted only if
                            // IsPointOnSegment confirms it lies on both segments within presXY;
                            // dist1 is filled by that call.
                            PointL p = seg1.LE.IntersectionPointWith(seg.LE);
                            if (seg1.IsPointOnSegment(p, presXY, ref dist1) && seg.IsPointOnSegment(p, presXY, ref dist2))
                            {
                                P0 = p.Copy();
                                ChainageFromGIS_CutLine = riverReach.ChainagesFromXY[k] + dist1;
                                // Both loop counters are pushed past their bounds to leave the
                                // nested loops.
                                k = riverReach.nVertices;
                                i = nXS_GIS_CutLine;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Sums three values over every segment whose lower end is below WL: signed wetted width,
        /// wetted length along the ground and area. A segment above WL at both ends is cut at WL
        /// with Math0D.Interpolate. Example: segment (0,2)–(10,6) with WL 8 adds width 10, the
        /// distance between those two points, and area 10*(8-4)=40.
        /// </summary>
        public static float[] GetParametersFromWaterLevel(float[] staE, float[] elev, int nStaElev, float WL)
        {
            float[] res3 = new float[3];
            for (int i = 0; i < nStaElev - 1; i++)
            {
                float d1, d2;
                if (elev[i] < elev[i + 1])
                {
                    d1 = elev[i];
                    d2 = elev[i + 1];
                }
                else
                {
                    d1 = elev[i + 1];
                    d2 = elev[i];
                }
                // d1 is the lower end of the segment. Segments touching WL only at their lower end
                // contribute nothing.
                if (d1 < WL)
                {
                    float sta1 = 0;
                    float sta2 = Math.Abs(staE[i + 1] - staE[i]);
                    if (WL < d2)
                    {
                        sta2 = Math0D.Interpolate(WL, d1, sta1, d2, sta2);
                        d2 = WL;
                    }
                    // Descending stations give negative width and area, so a profile drawn right
                    // to left still nets the correct totals when it doubles back.
                    int sgn = Math.Sign(staE[i + 1] - staE[i]);
                    res3[0] +=  sgn * (sta2 - sta1);
                    res3[1] += Math0D.Distance(sta1, d1, sta2, d2);
                    res3[2] += sgn * (sta2 - sta1) * (WL - (d2 + d1) / 2);
                }
            }
            return res3;
        }

        /// <summary>
        /// Evaluates GetParametersFromWaterLevel at nlevels levels from level0 in steps of dlevel.
        /// op selects the result: 0 width, 1 wetted length, 2 area.
        /// </summary>
        public static float[] GetAreaFromProfile(float[] staE, float[] elev, int nStaElev,
            float level0, float dlevel, int nlevels, int op)
        {
            float[] res = new float[nlevels];
            for (int i = 0; i < nlevels; i++)
            {
                float[] res3 = HECRAS4p10_Xsection.GetParametersFromWaterLevel(staE, elev, nStaElev, level0);
                res[i] = res3[op];
                level0 += dlevel;
            }
            return res;
        }

        /// <summary>
        /// Builds a level/width table with one width per distinct elevation of the profile. Both
        /// outputs are null when nStaElev is not positive.
        /// </summary>
        public static void GetLevelWidthFromProfile(float[] staE, float[] elev, int nStaElev, float tol,
            out float[] level, out float[] width)
        {
            if (nStaElev <= 0)
            {
                level = null;
                width = null;
                return;
            }
            // The inputs are trimmed to their first nStaElev entries before the levels are taken.
            if (staE.Length > nStaElev)
                staE = Math1D.Copy(staE, 0, nStaElev - 1);
            if (elev.Length > nStaElev)
                elev = Math1D.Copy(elev, 0, nStaElev - 1);
            // The levels are the distinct elevations given by Math1D.DeleteRepeated with tolerance
            // tol.
            level = Math1D.DeleteRepeated(elev, tol, 0, 1.1f * tol);
            //---
            width = new float[level.Length];
            for (int i = 0; i < level.Length; i++)
            {
                var data5 = HECRAS4p10_Xsection.GetParametersFromWaterLevel(staE, elev, nStaElev, level[i]);
                width[i] = data5[0];
            }
        }

        /// <summary>
        /// Builds a profile centred on station 0 from a level/width table, listed from the highest
        /// level down on the left and mirrored on the right. A zero width at index 0 gives a single
        /// bottom point. Example: levels {0,2} and widths {0,10} give stations {-5,0,5} and
        /// elevations {2,0,2}.
        /// </summary>
        public static void GetProfileFromLevelWidth(float[] level, float[] width, int nlw,
            out float[] staE, out float[] elev)
        {
            if (nlw <= 0)
            {
                staE = null;
                elev = null;
                return;
            }
            //---
            int n = 2 * nlw;
            if(width[0]==0)
                n--;
            staE = new float[n];
            elev = new float[n];
            //---
            for (int i = 0, k = nlw - 1; k >= 0; i++, k--)
            {
                staE[i] = - width[k] / 2;
                elev[i] = level[k];
                int p = n - 1 - i;
                // The mirror is skipped when the two positions meet, which happens only at the
                // single bottom point.
                if (p > i)
                {
                    staE[p] = - staE[i];
                    elev[p] = elev[i];                    
                }
            }
        }

        /// <summary>
        /// Returns z at station xi: the end value outside the range, the average over a run of
        /// equal stations on an exact hit, and linear interpolation otherwise. Example: x
        /// {0,10,10,20}, z {1,2,4,5} and xi 10 give 3. With no points it returns NaN.
        /// </summary>
        public static float GetValueFromSta(float xi, float[] x, float[] z, int nXZ)
        {
            float result = float.NaN;
            if (nXZ > 0)
            {
                if (xi <= x[0])
                    result = z[0];
                else if (x[nXZ - 1] <= xi)
                    result = z[nXZ - 1];
                else
                {
                    for (int i = 1; i < nXZ; i++)
                    {
                        if (xi == x[i])
                        {
                            int k = i;
                            // k extends over the following points that share station x[i], so a
                            // vertical step returns the mean of its elevations.
                            while (k < nXZ - 1 && x[i] == x[k + 1])
                                k++;
                            result = k == i ? z[i] : Math1D.Copy(z, i, k).Average();
                            i = nXZ;
                        }
                        else if (xi < x[i])
                        {
                            result = Math0D.Interpolate(xi, x[i - 1], z[i - 1], x[i], z[i]);
                            i = nXZ;
                        }
                    }
                }
            }
            return result;
        }

        public static void GetNewProfileWithAddStations(float[] x, float[] z, int nXZ,
            float[] xa, int nXZa, bool okExtrap, out float[] xn, out float[] zn, out int nXZn)
        {
            // Assumes x and xa are ascending. The first nXZa stations of xa are deduplicated first.
            // Added stations equal to an existing station are skipped. Stations outside the x range
            // are kept only when okExtrap is set, and then they take the end elevation. Example:
            // x {0,10}, z {0,10} and xa {-5,5} give {-5:0, 0:0, 5:5, 10:10} with okExtrap, and
            // {0:0, 5:5, 10:10} without it.
            float[] xa0 = Math1D.DeleteRepeated(Math1D.Copy(xa, 0, nXZa - 1), 0);
            int nXZa0 = xa0.Length;
            // The capacity covers every original and added station, then nXZn is reused as the
            // fill counter and the arrays are cut to it.
            nXZn = nXZ + nXZa0;
            xn = new float[nXZn];
            zn = new float[nXZn];
            //---
            nXZn = 0;
            int k = 0;
            while (k < nXZa0 && nXZ > 0 && xa0[k] < x[0])
            {
                if (okExtrap)
                {
                    xn[nXZn] = xa0[k]; zn[nXZn] = z[0]; nXZn++;
                }
                k++;
            }
            //---------
            for (int i = 0; i < nXZ; i++)
            {
                xn[nXZn] = x[i]; zn[nXZn] = z[i]; nXZn++;
                if (i + 1 < nXZ && k < nXZa0)
                {
                    // Added stations equal to the current original station are skipped, so no
                    // duplicate point is created.
                    while (k < nXZa0 && xa0[k] == x[i])
                        k++;
                    while (k < nXZa0 && x[i] < xa0[k] && xa0[k] < x[i + 1])
                    {
                        xn[nXZn] = xa0[k];
                        // Linear interpolation between the two original points that bracket the
                        // added station.
                        zn[nXZn] = (z[i + 1] - z[i]) / (x[i + 1] - x[i]) * (xa0[k] - x[i]) + z[i];
                        nXZn++; k++;
                    }
                }
            }
            //---
            if (k < nXZa0 && nXZ > 0)
            {
                while (k < nXZa0 && xa0[k] == x[nXZ - 1])
                    k++;
                while (k < nXZa0 && nXZ > 0 && xa0[k] > x[nXZ - 1])
                {
                    if (okExtrap)
                    {
                        xn[nXZn] = xa0[k]; zn[nXZn] = z[nXZ - 1]; nXZn++;
                    }
                    k++;
                }
            }
            xn = Math1D.Copy(xn, 0, nXZn - 1);
            zn = Math1D.Copy(zn, 0, nXZn - 1);
        }


        /// <summary>
        /// Same merge as the single-value overload, carrying two value arrays over one station
        /// array. Each value array is interpolated, or extended with its own end values,
        /// independently.
        /// </summary>
        public static void GetNewProfileWithAddStations(float[] x, float[] z1, float[] z2, int nXZ,
            float[] xa, int nXZa, bool okExtrap, out float[] xn, out float[] z1n, out float[] z2n, out int nXZn)
        {
            float[] xa0 = Math1D.DeleteRepeated(Math1D.Copy(xa, 0, nXZa - 1), 0);
            int nXZa0 = xa0.Length;
            nXZn = nXZ + nXZa0;
            xn = new float[nXZn];
            z1n = new float[nXZn];
            z2n = new float[nXZn];
            //---
            nXZn = 0;
            int k = 0;
            while (k < nXZa0 && nXZ > 0 && xa0[k] < x[0])
            {
                if (okExtrap)
                {
                    xn[nXZn] = xa0[k]; z1n[nXZn] = z1[0]; z2n[nXZn] = z2[0]; nXZn++;
                }
                k++;
            }
            //---------
            for (int i = 0; i < nXZ; i++)
            {
                xn[nXZn] = x[i]; z1n[nXZn] = z1[i];  z2n[nXZn] = z2[i]; nXZn++;
                if (i + 1 < nXZ && k < nXZa0)
                {
                    while (k < nXZa0 && xa0[k] == x[i])
                        k++;
                    while (k < nXZa0 && x[i] < xa0[k] && xa0[k] < x[i + 1])
                    {
                        xn[nXZn] = xa0[k];
                        z1n[nXZn] = (z1[i + 1] - z1[i]) / (x[i + 1] - x[i]) * (xa0[k] - x[i]) + z1[i];
                        z2n[nXZn] = (z2[i + 1] - z2[i]) / (x[i + 1] - x[i]) * (xa0[k] - x[i]) + z2[i];
                        nXZn++; k++;
                    }
                }
            }
            //---
            if (k < nXZa0 && nXZ > 0)
            {
                while (k < nXZa0 && xa0[k] == x[nXZ - 1])
                    k++;
                while (k < nXZa0 && nXZ > 0 && xa0[k] > x[nXZ - 1])
                {
                    if (okExtrap)
                    {
                        xn[nXZn] = xa0[k]; z1n[nXZn] = z1[nXZ - 1];  z2n[nXZn] = z2[nXZ - 1]; nXZn++;
                    }
                    k++;
                }
            }
            xn = Math1D.Copy(xn, 0, nXZn - 1);
            z1n = Math1D.Copy(z1n, 0, nXZn - 1);
            z2n = Math1D.Copy(z2n, 0, nXZn - 1);
        }

        /// <summary>
        /// Turns both profiles into polylines, calls GetIntersectionPoints on the first with the
        /// second, and returns the first polyline's points afterwards as float arrays. The count
        /// comes from seg.nP after that call.
        /// </summary>
        public static void GetNewProfileWithIntersectionPoints(float[] x, float[] z, int nXZ,
            float[] xa, float[] za, int nXZa, out float[] xn, out float[] zn, out int nXZn, float presXY)
        {
            PolylineL seg = new PolylineL(PointL1D.GetPointLArray(x, z, nXZ), presXY);
            PolylineL seg1 = new PolylineL(PointL1D.GetPointLArray(xa, za, nXZa), presXY);
            seg.GetIntersectionPoints(seg1, true, presXY);
            nXZn = seg.nP;
            xn = new float[nXZn];
            zn = new float[nXZn];
            for (int i = 0; i < nXZn; i++)
            {
                xn[i] = System.Convert.ToSingle(seg.P[i].X);
                zn[i] = System.Convert.ToSingle(seg.P[i].Y);
            }
        }

        /// <summary>
        /// Removes point i, never the last, when its neighbours' stations are within presXY of each
        /// other, or when the next point matches it within presXY in both station and elevation.
        /// Example: x {0,0,0,5} drops index 1, since x[2]-x[0] is 0, leaving {0,0,5}.
        /// </summary>
        public static void DeleteDuplicateProfilePoints(ref float[] x, ref float[] z, ref int nXZ, float presXY)
        {
            bool[] okDel = new bool[nXZ];
            int nDup = 0;
            for (int i = 0; i < nXZ - 1; i++)
            {
                okDel[i] = (i > 0 && Math.Abs(x[i + 1] - x[i - 1]) <= presXY) ||
                    (Math.Abs(x[i + 1] - x[i]) <= presXY && Math.Abs(z[i + 1] - z[i]) <= presXY); 
                if (okDel[i])
                    nDup++;
            }
            //---
            if (nDup > 0)
            {
                int nlz = nXZ - nDup;
                float[] xn = new float[nlz];
                float[] zn = new float[nlz];
                int k = 0;
                for (int i = 0; i < nXZ; i++)
                {
                    if (!okDel[i])
                    {
                        xn[k] = x[i];
                        zn[k] = z[i];
                        k++;
                    }
                }
                x = xn;
                z = zn;
                nXZ = nlz;
            }
        }

        /// <summary>
        /// Averages z with each point weighted by half of each adjoining interval. Example: x
        /// {0,10,30}, z {1,2,3} give weights 5, 15 and 10, so the result is 65/30, about 2.17. With
        /// nXZ 0 the sum stays 0 and the result is NaN.
        /// </summary>
        public static float WeightedAverage(float[] x, float[] z, int nXZ)
        {
            float result = 0, sum = 0;
            if (nXZ == 1)
            {
                result = z[0];
                sum = 1;
            }
            else
            {
                for (int i = 0; i < nXZ; i++)
                {
                    float w;
                    if (i > 0)
                    {
                        w = Math.Abs(x[i] - x[i - 1]) / 2;
                        result += w * z[i];
                        sum += w;
                    }
                    if (i < nXZ - 1)
                    {
                        w = Math.Abs(x[i + 1] - x[i]) / 2;
                        result += w * z[i];
                        sum += w;
                    }
                }
            }
            return result / sum;
        }

        /// <summary>
        /// Merges two profiles into one over the union of their stations. First each profile gets
        /// the other's stations added, with end values extended. Then a sorted merge walk combines
        /// elevations by op: 0 takes the higher, 1 the mean, any other value the lower. Returns the
        /// point count.
        /// </summary>
        public static int CombineProfiles(float[] Sta1, float[] Elev1, int nStaElev1,
            float[] Sta2, float[] Elev2, int nStaElev2, float tol, int op, out float[] Sta, out float[] Elev)
        {
            HECRAS4p10_Xsection.GetNewProfileWithAddStations(Sta1, Elev1, nStaElev1, Sta2, nStaElev2, true,
                out float[] Sta1a, out float[] Elev1a, out int nStaElev1a);
            HECRAS4p10_Xsection.GetNewProfileWithAddStations(Sta2, Elev2, nStaElev2, Sta1, nStaElev1, true,
                out float[] Sta2a, out float[] Elev2a, out int nStaElev2a);
            int n = nStaElev1a + nStaElev2a;
            Sta = new float[n];
            Elev = new float[n];
            n = 0;
            int k = 0;
            int k2 = 0;
            while (k < nStaElev1a && k2 < nStaElev2a)
            {
                float e1, e2;
                // Equal stations pair both elevations directly. Otherwise the side without that
                // station reuses its previous elevation, or its first one at the start.
                if (Sta1a[k] == Sta2a[k2])
                {
                    Sta[n] = Sta1a[k]; e1 = Elev1a[k]; e2 = Elev2a[k2];
                    k++; k2++;
                }
                else if (Sta1a[k] < Sta2a[k2])
                {
                    Sta[n] = Sta1a[k]; e1 = Elev1a[k];
                    e2 = k2 > 0 ? Elev2a[k2 - 1] : Elev2a[k2];
                    k++;
                }
                else
                {
                    Sta[n] = Sta2a[k2];
                    e1 = k > 0 ? Elev1a[k - 1] : Elev1a[k];
                    e2 = Elev2a[k2];
                    k2++;
                }
                // Example at one shared station with elevations 3 and 5: op 0 gives 5, op 1 gives
                // 4 and op 2 gives 3.
                if (op == 0)
                    Elev[n] = (e1 < e2 ? e2 : e1);
                else if (op == 1)
                    Elev[n] = (e1 + e2) / 2;
                else
                    Elev[n] = (e1 < e2 ? e1 : e2);
                //---
                n++;
            }
            // Remaining points from whichever profile is longer are appended with their own
            // elevations.
            while (k < nStaElev1a)
            {
                Sta[n] = Sta1a[k];
                Elev[n] = Elev1a[k];
                k++; n++;
            }
            while (k2 < nStaElev2a)
            {
                Sta[n] = Sta2a[k2];
                Elev[n] = Elev2a[k2];
                k2++; n++;
            }
            Sta = Math1D.Copy(Sta, 0, n - 1);
            Elev = Math1D.Copy(Elev, 0, n - 1);
            return n; 
        }

        /// <summary>
        /// True only when the counts are equal and every station and elevation pair differs by at
        /// most tol.
        /// </summary>
        public static bool CompareProfiles(float[] Sta1, float[] Elev1, int nStaElev1,
            float[] Sta2, float[] Elev2, int nStaElev2, float tol)
        {
            bool result = nStaElev1 == nStaElev2;
            for (int i = 0; i < nStaElev1; i++)
                result = result && Math.Abs(Sta1[i] - Sta2[i]) <= tol && Math.Abs(Elev1[i] - Elev2[i]) <= tol;
            return result;
        }

        /// <summary>
        /// Returns the index of the entry on the given river and reach whose fStation is nearest
        /// fStat, or -1 if none matches. Names are compared case-insensitively, and on equal
        /// distances the first entry is kept.
        /// </summary>
        public static int GetKSA(string riverName, string reachName, float fStat, HECRAS4p10_Xsection[] xS, int nXS)
        {
            int result = -1;
            float dXS = 0;
            for (int i = 0; i < nXS; i++)
                if (riverName.Equals(xS[i].RiverReachNames[0], StringComparison.OrdinalIgnoreCase) &&
                    reachName.Equals(xS[i].RiverReachNames[1], StringComparison.OrdinalIgnoreCase))
                {
                    float df = Math.Abs(fStat - xS[i].fStation);
                    if (result == -1 || df < dXS)
                    {
                        result = i;
                        dXS = df;
                    }
                }
            return result;
        }

        /// <summary>
        /// Returns the first entry whose river, reach and station text all match
        /// case-insensitively, or -1.
        /// </summary>
        public static int GetKSA(string riverName, string reachName, string sStat, HECRAS4p10_Xsection[] xS, int nXS)
        {
            int result = -1;
            for (int i = 0; i < nXS; i++)
                if (riverName.Equals(xS[i].RiverReachNames[0], StringComparison.OrdinalIgnoreCase) &&
                    reachName.Equals(xS[i].RiverReachNames[1], StringComparison.OrdinalIgnoreCase) &&
                    sStat.Equals(xS[i].sStation, StringComparison.OrdinalIgnoreCase))
                {
                    result = i;
                    i = nXS;
                }
            return result;
        }

        /// <summary>
        /// Scans all entries and returns the last one on the river whose Chainage is below
        /// M11chain. The reach name is not compared, and -1 means none.
        /// </summary>
        public static int GetIndexUpM11chain(string riverName, double M11chain, HECRAS4p10_Xsection[] xS, int nXS)
        {
            int result = -1;
            for (int i = 0; i < nXS; i++)
                if (riverName.Equals(xS[i].RiverReachNames[0], StringComparison.OrdinalIgnoreCase) &&
                    xS[i].Chainage < M11chain)
                    result = i;
            return result;
        }

        /// <summary>
        /// Returns the first entry on the river whose Chainage exceeds M11chain, or -1. The reach
        /// name is not compared.
        /// </summary>
        public static int GetIndexDnM11chain(string riverName, double M11chain, HECRAS4p10_Xsection[] xS, int nXS)
        {
            int result = -1;
            for (int i = 0; i < nXS; i++)
            {
                if (riverName.Equals(xS[i].RiverReachNames[0], StringComparison.OrdinalIgnoreCase) &&
                    xS[i].Chainage > M11chain)
                {
                    result = i;
                    i = nXS;
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts a copy of xSi at ki. xS must have a free slot at nXS, since entries from ki
        /// onward are shifted up by one.
        /// </summary>
        public static void InsertCrossSection(HECRAS4p10_Xsection[] xS, ref int nXS, HECRAS4p10_Xsection xSi, int ki)
        {
            // Links pointing at ki or later are raised first, because those entries are about to
            // move one slot up.
            for (int i = 0; i < nXS; i++)
                if (xS[i].kXsectionUp >= ki)
                    xS[i].kXsectionUp++;
            // Entries are shifted as copies, from the end down, so no slot is overwritten before
            // it has been moved.
            for (int i = nXS; i > ki; i--)
                xS[i] = xS[i - 1].Copy();
            xS[ki] = xSi.Copy();
            xS[ki].kXsectionUp = -1;
            nXS++;
            //---
            if (ki > 0 && (xS[ki].RiverReachNames[0].Equals(xS[ki-1].RiverReachNames[0])))
            { 
                // On the same river as the previous entry, the new one links to it and takes part
                // of its lengths.
                xS[ki].kXsectionUp = ki - 1;
                for (int i = 0; i < xS[ki].DnLengths.Length; i++)
                {
                    // When the previous length is longer, the new length is subtracted from it;
                    // otherwise both get half. Example: previous 100 and new 30 give 70 and 30,
                    // while previous 100 and new 150 give 50 and 50.
                    if (xS[ki - 1].DnLengths[i] > xS[ki].DnLengths[i])
                        xS[ki - 1].DnLengths[i] -= xS[ki].DnLengths[i];
                    else
                    {
                        xS[ki].DnLengths[i] = xS[ki - 1].DnLengths[i] / 2;
                        xS[ki - 1].DnLengths[i] = xS[ki].DnLengths[i];
                    }
                }
            }
        }

        /// <summary>
        /// Removes entry ki and shifts later entries down by copying. On the same river as the
        /// previous entry, its lengths are added back to that entry.
        /// </summary>
        public static void DeleteCrossSection(HECRAS4p10_Xsection[] xS, ref int nXS, int ki)
        {
            if (ki > 0 && (xS[ki].RiverReachNames[0].Equals(xS[ki - 1].RiverReachNames[0])))
            {
                for (int i = 0; i < xS[ki].DnLengths.Length; i++)
                {
                    xS[ki - 1].DnLengths[i] += xS[ki].DnLengths[i];
                }
            }
            // Links to the removed entry are redirected to its own link, and links above ki drop
            // by one to follow the shift.
            for (int i = 0; i < nXS; i++)
            {
                if (xS[i].kXsectionUp == ki)
                    xS[i].kXsectionUp = xS[ki].kXsectionUp;
                if (xS[i].kXsectionUp > ki)
                    xS[i].kXsectionUp--; 
            }
            // Shifting is done from ki upward, and the count then drops by one.
            for (int i = ki; i < nXS - 1; i++)
                xS[i] = xS[i + 1].Copy(); 
            nXS = nXS - 1;
        }
    }
    //end Class                                           
}
//End Namespace
