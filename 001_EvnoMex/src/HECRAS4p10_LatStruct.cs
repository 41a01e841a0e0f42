/*
 * Holds one lateral structure record of a text geometry file, reads it from that file and writes
 * it back, and turns it into a short two-point MIKE11_Branch with end MIKE11_Xsection copies. Read
 * is called after the caller has split the header line, and it consumes keyed lines in a fixed
 * order, spotting optional blocks by looking ahead. Write emits the same keys in the same order
 * and skips optional lines whose fields still hold their defaults. GetM11Branch needs Chainage and
 * kXsectionDn set first and places the new branch beside a parent branch. GetWeirLevelWidth turns
 * the weir profile into level and width tables, and the two static parsers split a gate or culvert
 * parameter row into typed values.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;

namespace EvnoMex
{
    /// <summary>
    /// Most fields map one to one onto file keys so that Write can reproduce what Read consumed.
    /// The last group (Chainage, Br, XsUp, XsDn, ChainageStr, WeirLevel, WeirWidth) does not come
    /// from the file; GetM11Branch and GetWeirLevelWidth fill it.
    /// </summary>
    public class HECRAS4p10_LatStruct
    {
        public string[] RiverReachNames;
        /// <summary>
        /// fStation and sStation both come from the second header value. sStation keeps the
        /// original text, and Write puts it back padded to 8 characters.
        /// </summary>
        public float fStation;
        public string sStation;
        public string NodeName;
        public string NodePhoto;
        public string Desc;
        public string LastEdited;
        public int LW_Pos;
        /// <summary>
        /// Four text fields from the Lateral Weir End line. GetM11Branch treats [3] as a
        /// storage-area name. When [3] is empty, it uses [0] and [1] with [2], stars stripped, as
        /// the station to find a cross section. Write pads the four to 16, 16, 8 and 16 characters.
        /// </summary>
        public string[] LW_End;
        public float LW_Distance;
        public float LW_TWMultipleXS;
        public float LW_WD;
        public float LW_Coef;
        /// <summary>
        /// -1 means the optional Is Ogee line was absent, and Write omits the line while the value
        /// stays -1.
        /// </summary>
        public int LW_Is_Ogee;
        public int LW_IsSharp;
        /// <summary>
        /// Boolean form of the overflow method, read when iProgramVersion is below 505. LW_OFM and
        /// LW_OFV hold the integer method and the velocity value read from 505 on.
        /// </summary>
        public bool LW_OFMb;
        public int LW_OFM;
        public int LW_OFV;
        public int LW_WSCriteria;
        public int LW_FlapGates;
        /// <summary>
        /// Fixed-length arrays of 6, 3 and 2 values. Read passes their Length as the count to
        /// parse, so those lengths set how many values each line must supply.
        /// </summary>
        public float[] LW_HagersEQN;
        public float[] LW_SS;
        public int LW_Type;
        public float[] LW_Conn;
        /// <summary>
        /// Number of station–elevation pairs. LW_StaE and LW_Elev are parallel arrays of that
        /// length and stay null until Read allocates them.
        /// </summary>
        public int LW_nStaElev;
        public float[] LW_StaE;
        public float[] LW_Elev;
        /// <summary>
        /// Number of centerline points in LW_CL_XY. It stays 0, with an empty array, when no
        /// centerline is read.
        /// </summary>
        public int LW_CL;
        public PointL[] LW_CL_XY;
        /// <summary>
        /// Two values each for the headwater and tailwater reference lines, and the StaN fields
        /// keep the first text value of each line. Write emits both lines only when one of the
        /// arrays holds two different values.
        /// </summary>
        public float[] LW_HW_RS_Sta;
        public string LW_HW_RS_StaN;
        public float[] LW_TW_RS_Sta;
        public string LW_TW_RS_StaN;
        /// <summary>
        /// Count of culverts filled so far. It is also the slot index for the next culvert, and the
        /// optional bottom-depth and depth-blocked lines go to slot nLW_Culvs-1.
        /// </summary>
        public int nLW_Culvs;
        /// <summary>
        /// Room for 20 culverts: 15 text parameters each, plus a station array whose length is
        /// twice parameter 11.
        /// </summary>
        public string[][] LW_CulvParam;
        public float[][] LW_CulvSta;
        public float[] LW_CulvBottom_n;
        public float[] LW_CulvBottomDepth;
        public float[] LW_CulvDepthBlocked;
        /// <summary>
        /// Count of gates read. Each GateParam row holds 23 texts and each GateOpeningsSta row
        /// holds as many values as parameter 13 gives, with room for 20 gates.
        /// </summary>
        public int nGates;
        public string[][] GateParam;
        public float[][] GateOpeningsSta;
        /// <summary>
        /// Holds 3 values before version 505 and 4 from 505 on; Read replaces the array to match.
        /// </summary>
        public string[] LW_DivRC;
        /// <summary>
        /// Indexes given by the caller. kXsectionDn starts at -1 and must be set to a valid entry
        /// of the cross-section array before GetM11Branch runs.
        /// </summary>
        public int kRiverReaches;
        public int kXsectionUp;
        public int kXsectionDn;

        /// <summary>
        /// Position on the parent branch, NaN until the caller sets it. GetM11Branch subtracts the
        /// parent's first chainage from it to find the connection point.
        /// </summary>
        public double Chainage;
        public MIKE11_Branch Br;
        public MIKE11_Xsection XsUp;
        public MIKE11_Xsection XsDn;
        /// <summary>
        /// Chainage of the structure on its own two-point branch; GetM11Branch sets it to half the
        /// branch length.
        /// </summary>
        public double ChainageStr;

        /// <summary>
        /// Level and width tables built from the weir profile by GetWeirLevelWidth; they are null
        /// before that call.
        /// </summary>
        public float[] WeirLevel, WeirWidth;

        /// <summary>
        /// Where a line is optional, each field starts at the value Write treats as absent: empty
        /// strings, -1 for Is Ogee, 0 for Is Sharp and for the culvert depths. kXsections0 becomes
        /// kXsectionUp only, and the downstream index is left for the caller.
        /// </summary>
        public HECRAS4p10_LatStruct(string[] riverReachNames0, int kRiverReaches0, int kXsections0)
        {
            this.RiverReachNames = riverReachNames0;
            this.fStation = 0;
            this.sStation = "";
            this.NodeName = "";
            this.NodePhoto = "";
            this.Desc = "";
            this.LastEdited = "";
            this.LW_Pos = 0;
            this.LW_End = new string[4];
            this.LW_Distance = 0;
            this.LW_TWMultipleXS = 0;
            this.LW_WD = 0;
            this.LW_Coef = 0;
            this.LW_Is_Ogee = -1;
            this.LW_IsSharp = 0;
            this.LW_OFMb = false;
            this.LW_OFM = 0;
            this.LW_OFV = 0;
            this.LW_WSCriteria = 0;
            this.LW_FlapGates = 0;
            this.LW_HagersEQN = new float[6];
            this.LW_SS = new float[3];
            this.LW_Type = 0;
            this.LW_Conn = new float[2];
            this.LW_nStaElev = 0;
            this.LW_StaE = null;
            this.LW_Elev = null;
            this.LW_CL = 0;
            // LW_CL is 0 here, so this is an empty array rather than null, and Write's loop over
            // it runs zero times.
            this.LW_CL_XY = new PointL[this.LW_CL];
            this.LW_HW_RS_Sta = new float[2];
            this.LW_HW_RS_StaN = "";
            this.LW_TW_RS_Sta = new float[2];
            this.LW_TW_RS_StaN = "";
            this.nLW_Culvs = 0;
            this.LW_CulvParam = new string[20][];//15 parameters
            this.LW_CulvSta = new float[20][];//10 numbers per line
            this.LW_CulvBottom_n = new float[20];
            this.LW_CulvBottomDepth = new float[20];
            this.LW_CulvDepthBlocked = new float[20];
            this.nGates = 0;
            this.GateParam = new string[20][];//23 parameters
            this.GateOpeningsSta = new float[20][];//10 numbers per line
            this.LW_DivRC = new string[3];
            this.kRiverReaches = kRiverReaches0;
            this.kXsectionUp = kXsections0;
            this.kXsectionDn = -1;

            //-------------------------------------
            this.Chainage = double.NaN;
            this.Br = null;
            this.WeirLevel = null;
            this.WeirWidth = null;

            this.ChainageStr = 0;
        }
        /// <summary>
        /// Parses one lateral structure from the reader, starting just after the header line whose
        /// split values arrive in sValues and fValues (index 1 is the station). line and
        /// readLineFirst carry a buffered lookahead line between helper calls, so an optional label
        /// that is absent is left for the next check. The return value is the accumulated message
        /// text: early returns pass on what the helpers wrote into ss, and an exception appends its
        /// message and stops reading.
        /// </summary>
        public string Read(StreamReader reader, string[] sValues, float[] fValues, ref long bytesCount, int iProgramVersion)
        {
            string ss = "";
            fStation = fValues[1];
            sStation = sValues[1];
            int[] iValues;
            double[] dValues;
            bool[] okValues;
            string locationInfo = "LatStruct at Station=" + sStation;
            string str;
            string line = "";
            bool readLineFirst = false;

            try
            {
                // The four node lines are optional but ordered. okValues flags which label the
                // current line matches, and the lookahead is repeated after each one is consumed,
                // so a label is picked up only if it comes after the earlier ones in this list.
                string[] labels = new string[] { "Node Photo", "BEGIN DESCRIPTION:", "Node Name", "Node Last Edited Time" };
                okValues = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out str, ref line, ref readLineFirst, ref bytesCount);
                if (okValues[0])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[0] + "=", ref str, okValues[0], ref line, ref readLineFirst,
                            1, out sValues, ref ss, ref bytesCount))
                        return ss;
                    this.NodePhoto = sValues[0];
                    // read next
                    okValues = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out str, ref line, ref readLineFirst, ref bytesCount);
                }
                if (okValues[1])
                {
                    //  Read to "END DESCRIPTION:"
                    line = reader.ReadLine();
                    while (!line.Equals("END DESCRIPTION:", StringComparison.OrdinalIgnoreCase))
                    {
                        if (this.Desc.Length > 0) this.Desc += Environment.NewLine;
                        this.Desc += line;
                        line = reader.ReadLine();
                    }
                    // The end marker was consumed directly, so the next helper call is told to
                    // fetch a new line instead of reusing the buffered one.
                    readLineFirst = false; // Read new one
                    okValues = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out str, ref line, ref readLineFirst, ref bytesCount);
                }
                if (okValues[2])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[2] + "=", ref str, okValues[2], ref line, ref readLineFirst,
                            1, out sValues, ref ss, ref bytesCount))
                        return ss;
                    this.NodeName = sValues[0];
                    // read next
                    okValues = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out str, ref line, ref readLineFirst, ref bytesCount);
                }
                if (okValues[3])
                {
                    if(!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[3] + "=", ref str, okValues[3], ref line, ref readLineFirst,
                            1, out sValues, ref ss, ref bytesCount))
                        return ss;
                    this.LastEdited = sValues[0];
                }
                // Lateral Weir Pos
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "Lateral Weir Pos=", ref str, false, ref line, ref readLineFirst, 
                        1, out sValues, out iValues, ref ss, ref bytesCount))
                    return ss;
                // The remaining labels up to the Is Ogee group are read with no lookahead match,
                // and a failed read returns at once, so each must be present in this order.
                // GetM11Branch later uses LW_Pos: a value above 1 reverses the offset direction of
                // the new branch.
                this.LW_Pos = iValues[0];
                // Lateral Weir End
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "Lateral Weir End=", ref str, false, ref line, ref readLineFirst, 
                        this.LW_End.Length, out this.LW_End, ref ss, ref bytesCount))
                    return ss;
                // Lateral Weir Distance
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "Lateral Weir Distance=", ref str, false, ref line, ref readLineFirst, 
                        1, out sValues, out fValues, ref ss, ref bytesCount))
                    return ss;
                this.LW_Distance = fValues[0];
                // Lateral Weir TW Multiple XS=
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "Lateral Weir TW Multiple XS=", ref str, false, ref line, ref readLineFirst, 
                        1, out sValues, out fValues, ref ss, ref bytesCount))
                    return ss;
                this.LW_TWMultipleXS = fValues[0];
                // Lateral Weir WD=
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "Lateral Weir WD=", ref str, false, ref line, ref readLineFirst, 
                        1, out sValues, out fValues, ref ss, ref bytesCount))
                    return ss;
                this.LW_WD = fValues[0];
                // Lateral Weir Coef
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "Lateral Weir Coef=", ref str, false, ref line, ref readLineFirst, 
                    1, out sValues, out fValues, ref ss, ref bytesCount))
                    return ss;
                this.LW_Coef = fValues[0];
                // no label
                labels = new string[] { "Lateral Weir Is Ogee", "Lateral Weir Is Sharp", "LW OverFlow Method 2D" };
                okValues = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out str, ref line, ref readLineFirst, ref bytesCount);
                if (okValues[0])
                {
                    if(!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[0] + "=", ref str, okValues[0], ref line, ref readLineFirst,
                            1, out sValues, out iValues, ref ss, ref bytesCount))
                        return ss;
                    this.LW_Is_Ogee = iValues[0];
                    // read next
                    okValues = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out str, ref line, ref readLineFirst, ref bytesCount);
                }
                if (okValues[1])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[1] + "=", ref str, okValues[1], ref line, ref readLineFirst,
                            1, out sValues, out iValues, ref ss, ref bytesCount))
                        return ss;
                    this.LW_IsSharp = iValues[0];
                    // read next
                    okValues = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out str, ref line, ref readLineFirst, ref bytesCount);
                }
                if (okValues[2])
                {
                    // Before 505 the overflow method is a boolean. It is parsed into okValues, and
                    // the first entry is kept in LW_OFMb.
                    if (iProgramVersion < 505)
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[2] + "=", ref str, okValues[2], ref line, ref readLineFirst,
                                1, out sValues, out okValues, ref ss, ref bytesCount))
                            return ss;
                        this.LW_OFMb = okValues[0];
                    }
                    else
                    {
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[2] + "=", ref str, okValues[2], ref line, ref readLineFirst,
                                1, out sValues, out iValues, ref ss, ref bytesCount))
                            return ss;
                        this.LW_OFM = iValues[0];
                        // From 505 on the integer method is followed by the velocity line. This
                        // lookahead only advances the buffered line, and its flags are not
                        // consulted.
                        okValues = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out str, ref line, ref readLineFirst, ref bytesCount);
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "LW OverFlow Use Velocity Into 2D=", ref str, false, ref line, ref readLineFirst,
                                1, out sValues, out iValues, ref ss, ref bytesCount))
                            return ss;
                        this.LW_OFV = iValues[0];
                    }
                }
                // Lateral Weir WSCriteria=
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "Lateral Weir WSCriteria=", ref str, false, ref line, ref readLineFirst, 
                        1, out sValues, out iValues, ref ss, ref bytesCount))
                    return ss;
                this.LW_WSCriteria = iValues[0];
                // Lateral Weir Flap Gates
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "Lateral Weir Flap Gates=", ref str, false, ref line, ref readLineFirst, 
                        1, out sValues, out iValues, ref ss, ref bytesCount))
                    return ss;
                this.LW_FlapGates = iValues[0];
                // Lateral Weir Hagers EQN
                labels = new string[] { "Lateral Weir Hagers EQN" };
                // Hagers EQN is optional. When it is absent, LW_HagersEQN keeps the six zeros set
                // by the constructor.
                okValues = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out str, ref line, ref readLineFirst, ref bytesCount);
                if (okValues[0])
                {
                    if(!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[0] + "=", ref str, okValues[0], ref line, ref readLineFirst,
                            this.LW_HagersEQN.Length, out sValues, out this.LW_HagersEQN, ref ss, ref bytesCount))
                        return ss;
                }
                // Lateral Weir SS
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "Lateral Weir SS=", ref str, false, ref line, ref readLineFirst,
                        this.LW_SS.Length, out sValues, out this.LW_SS, ref ss, ref bytesCount))
                    return ss;
                // Lateral Weir Type
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "Lateral Weir Type=", ref str, false, ref line, ref readLineFirst, 
                        1, out sValues, out iValues, ref ss, ref bytesCount))
                    return ss;
                this.LW_Type = iValues[0];
                // Lateral Weir Connection Pos and Dist
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "Lateral Weir Connection Pos and Dist=", ref str, false, ref line, ref readLineFirst,
                        this.LW_Conn.Length, out sValues, out this.LW_Conn, ref ss, ref bytesCount))
                    return ss;
                // Lateral Weir SE
                if(!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "Lateral Weir SE=", ref str, false, ref line, ref readLineFirst, 
                        1, out sValues, out iValues, ref ss, ref bytesCount))
                    return ss;
                // The count line is followed by rows of 8-character fields, five pairs per row.
                // For 12 pairs, rows start at i=0, 5 and 10. On the third row i+4 >= 12, so ncol
                // becomes (12-10)*2 = 4 fields.
                this.LW_nStaElev = iValues[0];
                this.LW_StaE = new float[this.LW_nStaElev];
                this.LW_Elev = new float[this.LW_nStaElev];
                int ncol = 10;
                for (int i = 0; i < this.LW_nStaElev; i += 5)
                {
                    if (i + 4 >= this.LW_nStaElev) ncol = (this.LW_nStaElev - i) * 2;//to read the last line only, 2 in ncol
                    HECRAS4p10_File.ReadValuesFx(reader, locationInfo, 8, ncol, ref readLineFirst, out sValues, out fValues, ref ss, ref bytesCount);
                    // k steps over the station and elevation fields two at a time, while j
                    // advances one pair per step.
                    for(int j = i, k = 0; k < ncol; ++j, k+=2)
                    {
                        this.LW_StaE[j] = fValues[k];
                        this.LW_Elev[j] = fValues[k + 1];
                    }
                }
                // Read optional centerline data after Version 5.0
                if (iProgramVersion >= 500)
                {
                    // Lateral Weir Centerline
                    labels = new string[] { "Lateral Weir Centerline" };
                    okValues = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out str, ref line, ref readLineFirst, ref bytesCount);
                    if (okValues[0])
                    {
                        if(!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[0] + "=", ref str, okValues[0], ref line, ref readLineFirst,
                                1, out sValues, out fValues, ref ss, ref bytesCount))
                            return ss;
                        // The point count is parsed as a float and truncated to int before sizing
                        // LW_CL_XY.
                        this.LW_CL = (int)(fValues[0]);
                        this.LW_CL_XY = new PointL[this.LW_CL];
                        //-----------------------------------------------------------------------------
                        ncol = 4;
                        for (int i = 0; i < this.LW_CL; i += 2)
                        {
                            if (i + 1 == this.LW_CL) ncol = 2;
                            HECRAS4p10_File.ReadValuesFx(reader, locationInfo, 16, ncol, ref readLineFirst, out sValues, out dValues, ref ss, ref bytesCount);
                            for (int j = i, k = 0; k < ncol; ++j, k += 2)
                            {
                                this.LW_CL_XY[j] = new PointL(dValues[k], dValues[k + 1]);//LW_CL_XY[] is type PointL; dValues[] is type double
                            }
                        }
                    }
                }
                // Lateral Weir HW RS Station
                // Lateral Weir TW RS Station
                // LW Culv
                // LW Culv Bottom Depth
                // LW Culv Depth Blocked
                // LW Gate Name Wd,H,Inv,GCoef,Exp_T,Exp_O,Exp_H,Type,WCoef,Is_Ogee,SpillHt,DesHd,#Openings
                labels = new string[] { "Lateral Weir HW RS Station", "Lateral Weir TW RS Station", "LW Culv", "LW Culv Bottom Depth", "LW Culv Depth Blocked",
                    "LW Gate Name Wd,H,Inv,GCoef,Exp_T,Exp_O,Exp_H,Type,WCoef,Is_Ogee,SpillHt,DesHd,#Openings" };
                // The remaining blocks may repeat and come in any order. Each pass looks ahead,
                // handles the first matching label and continues. The loop ends at the first line
                // that matches none, and that line stays buffered for the Div RC read.
                bool stop = true;
                while (stop)
                {
                    okValues = HECRAS4p10_File.ReadStringAfterEq(reader, labels, out str, ref line, ref readLineFirst, ref bytesCount);
                    // Read HW Elevation used for pump station/culvert 
                    if (okValues[0])
                    {
                        this.LW_CulvParam[this.nLW_Culvs] = new string[15];
                        if(!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[0] + "=", ref str, okValues[0], ref line, ref readLineFirst,
                                this.LW_HW_RS_Sta.Length, out sValues, out this.LW_HW_RS_Sta, ref ss, ref bytesCount))
                            return ss;
                        // The first text value of the line is kept as the reference name, and the
                        // float array receives the two parsed values.
                        this.LW_HW_RS_StaN = sValues[0];
                        continue;
                    }
                    // Read TW Elevation used for pump station/culvert 
                    if (okValues[1])
                    {
                        this.LW_CulvParam[this.nLW_Culvs] = new string[15];
                        if(!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[1] + "=", ref str, okValues[1], ref line, ref readLineFirst,
                                this.LW_TW_RS_Sta.Length, out sValues, out this.LW_TW_RS_Sta, ref ss, ref bytesCount))
                            return ss;
                        this.LW_TW_RS_StaN = sValues[0];
                        continue;
                    }
                    // Read Culvert parameter
                    if (okValues[2])
                    {
                        this.LW_CulvParam[this.nLW_Culvs] = new string[15];
                        // 15 items per line
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[2] + "=", ref str, okValues[2], ref line, ref readLineFirst,
                                this.LW_CulvParam[this.nLW_Culvs].Length,  out this.LW_CulvParam[this.nLW_Culvs], ref ss, ref bytesCount))
                            return ss;

                        // # of stations in 2nd row
                        int n = (int.Parse(this.LW_CulvParam[this.nLW_Culvs][11])) * 2;
                        // Item 11 of the culvert row is the count ParseCulvertParam calls
                        // nBarrels, and twice that many station values follow. With 3, n is 6 and
                        // one row of 6 fields is read. With 7, n is 14 and rows of 10 and 4 are
                        // read. A non-integer item 11 makes int.Parse throw, which ends in the
                        // catch.
                        this.LW_CulvSta[this.nLW_Culvs] = new float[n];
                        // 10 lengths per line
                        ncol = 10;
                        for (int i = 0; i < n; i += 10)
                        {
                            if (i + 10 >= n) ncol = n - i;
                            if (!HECRAS4p10_File.ReadValuesFx(reader, locationInfo, 8, ncol, ref readLineFirst, out sValues, out fValues, ref ss, ref bytesCount))
                                return ss;
                            for (int j = i, k = 0; k < ncol; ++j, ++k)
                            {
                                this.LW_CulvSta[this.nLW_Culvs][j] = fValues[k];
                            }
                        }
                        // LW Culv Bottom n
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "LW Culv Bottom n=", ref str, false, ref line, ref readLineFirst, 
                                1, out sValues, out fValues, ref ss, ref bytesCount))
                            return ss;
                        // Every culvert must be followed by its Bottom n line. The count is
                        // advanced only after that line, so nLW_Culvs-1 in the depth blocks below
                        // refers to this culvert.
                        this.LW_CulvBottom_n[this.nLW_Culvs] = fValues[0];
                        //-----------------------------
                        this.nLW_Culvs++;
                        continue;
                    }
                    // Read Culvert bottom depth (optional)
                    if (okValues[3])
                    {
                        if(!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[3] + "=", ref str, okValues[3], ref line, ref readLineFirst,
                                1, out sValues, out fValues, ref ss, ref bytesCount))
                            return ss;
                        // The optional depth lines belong to the culvert read last, so at least
                        // one culvert must precede them.
                        this.LW_CulvBottomDepth[this.nLW_Culvs-1] = fValues[0];
                        continue;
                    }
                    // Culvert depth blocked (optional)
                    if (okValues[4])
                    {
                        if(!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, labels[4] + "=", ref str, okValues[4], ref line, ref readLineFirst,
                                1, out sValues, out fValues, ref ss, ref bytesCount))
                            return ss;
                        this.LW_CulvDepthBlocked[this.nLW_Culvs-1] = fValues[0];
                        continue;
                    }

                    // Read Gate data
                    if (okValues[5])
                    {
                        // The gate header line is only a marker. readLineFirst is reset so that
                        // the comma-separated row beneath it is read with an empty label into 23
                        // text values.
                        this.GateParam[this.nGates] = new string[23];//23 parameters
                        readLineFirst = false;
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "", ref str, false, ref line, ref readLineFirst,
                                this.GateParam[this.nGates].Length, out this.GateParam[this.nGates], ref ss, ref bytesCount))
                            return ss;
                        // # of stations
                        int n = int.Parse(this.GateParam[this.nGates][13]);
                        // Item 13 gives the number of opening values, which ParseGateParam names
                        // nOpenings. They follow in rows of up to ten 8-character fields. For 23
                        // openings the rows hold 10, 10 and 3 values; the last row comes from i+9
                        // >= 23 at i=20.
                        this.GateOpeningsSta[this.nGates] = new float[n];
                        // 10 lengths per line
                        ncol = 10;
                        for (int i = 0; i < n; i += 10)
                        {
                            if (i + 9 >= n) ncol = n - i;
                            HECRAS4p10_File.ReadValuesFx(reader, locationInfo, 8, ncol, ref readLineFirst, out sValues, out fValues, ref ss, ref bytesCount);
                            for (int j = i, k = 0; k < ncol; ++j, ++k)
                            {
                                this.GateOpeningsSta[this.nGates][j] = fValues[k];
                            }
                        }
                        this.nGates++;
                        continue;
                    }
                    // No label matched, so the repeating section is over.
                    stop = false;
                }
                // LW Div RC
                LW_DivRC = (iProgramVersion < 505) ? new string[3] : new string[4];
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, locationInfo, "LW Div RC=", ref str, false, ref line, ref readLineFirst, 
                        LW_DivRC.Length, out LW_DivRC, ref ss, ref bytesCount))
                    return ss;
                //--------------------
            }
            catch (Exception ex) { ss += Environment.NewLine + "  Error while reading the file. " + ex.Message + " => LatStruct parameters not read completely."; }
            // Exceptions during parsing, such as int.Parse on a non-numeric count or an index past
            // the 20 culvert or gate slots, land in the catch above. They are reported through ss
            // rather than rethrown.
            return ss;
        }
        /// <summary>
        /// Writes the record in the order Read expects, formatting numbers with the invariant
        /// culture so the decimal point does not follow the machine's culture. Optional lines are
        /// left out while their fields hold the constructor defaults, so a read-then-write pass
        /// drops lines that carried exactly those values. Returns false, with no message, if any
        /// write throws; the flush at the end runs only when all writes succeed.
        /// </summary>
        public bool Write(StreamWriter writer, int iProgramVersion)
        {
            bool ok = true;

            try
            {
                // The header carries the station text padded to 8 characters, and the remaining
                // header fields are written empty.
                writer.WriteLine("Type RM Length L Ch R = 6 ," + this.sStation.PadRight(8) + ",,,");
                //
                if (this.NodePhoto.Length > 0) writer.WriteLine("Node Photo=" + this.NodePhoto);
                if (this.Desc.Length > 0)
                {
                    writer.WriteLine("BEGIN DESCRIPTION:");
                    writer.WriteLine(this.Desc);
                    writer.WriteLine("END DESCRIPTION:");
                }
                if (this.NodeName.Length > 0) writer.WriteLine("Node Name=" + this.NodeName);
                // Unlike the other node lines, Last Edited is written even when empty.
                writer.WriteLine("Node Last Edited Time=" + this.LastEdited);
                writer.WriteLine("Lateral Weir Pos= " + this.LW_Pos.ToString("0", CultureInfo.InvariantCulture) + " ");
                // The four end fields are padded to 16, 16, 8 and 16 characters. They are null
                // until Read fills them, and a null entry throws here, making Write return false.
                writer.WriteLine("Lateral Weir End=" + this.LW_End[0].PadRight(16) + "," + this.LW_End[1].PadRight(16) + "," + this.LW_End[2].PadRight(8) + "," + this.LW_End[3].PadRight(16));
                writer.WriteLine("Lateral Weir Distance=" + this.LW_Distance.ToString("0.####", CultureInfo.InvariantCulture));
                writer.WriteLine("Lateral Weir TW Multiple XS=" + this.LW_TWMultipleXS.ToString("0.####", CultureInfo.InvariantCulture));
                writer.WriteLine("Lateral Weir WD=" + this.LW_WD.ToString("0.####", CultureInfo.InvariantCulture));
                writer.WriteLine("Lateral Weir Coef=" + this.LW_Coef.ToString("0.####", CultureInfo.InvariantCulture));
                // Is Ogee and Is Sharp are written only when they differ from the constructor
                // defaults, -1 and 0.
                if (this.LW_Is_Ogee != -1) writer.WriteLine("Lateral Weir Is Ogee= " + this.LW_Is_Ogee.ToString("0", CultureInfo.InvariantCulture) + " ");
                if (this.LW_IsSharp != 0) writer.WriteLine("Lateral Weir Is Sharp=" + this.LW_IsSharp.ToString("0", CultureInfo.InvariantCulture));
                // The boolean overflow line is written for versions 5.03 and 5.04. Versions 5.05 and
                // up get the integer method plus the velocity line, and older versions get neither.
                if (iProgramVersion >= 503 && iProgramVersion < 505)
                    writer.WriteLine("LW OverFlow Method 2D=" + this.LW_OFMb.ToString());
                else if (iProgramVersion >= 505)
                {
                    writer.WriteLine("LW OverFlow Method 2D=" + this.LW_OFM.ToString("0", CultureInfo.InvariantCulture));
                    writer.WriteLine("LW OverFlow Use Velocity Into 2D=" + this.LW_OFV.ToString("0", CultureInfo.InvariantCulture));
                }
                writer.WriteLine("Lateral Weir WSCriteria=" + this.LW_WSCriteria.ToString("0", CultureInfo.InvariantCulture) + " ");
                writer.WriteLine("Lateral Weir Flap Gates= " + this.LW_FlapGates.ToString("0", CultureInfo.InvariantCulture) + " ");
                writer.WriteLine("Lateral Weir Hagers EQN= " + HECRAS4p10_File.ToStringCom(this.LW_HagersEQN));
                writer.WriteLine("Lateral Weir SS=" + HECRAS4p10_File.ToStringCom(this.LW_SS));
                writer.WriteLine("Lateral Weir Type= " + this.LW_Type.ToString("0", CultureInfo.InvariantCulture) + " ");
                writer.WriteLine("Lateral Weir Connection Pos and Dist= " + HECRAS4p10_File.ToStringCom(this.LW_Conn));
                writer.WriteLine("Lateral Weir SE= " + this.LW_nStaElev.ToString("0", CultureInfo.InvariantCulture) + " ");
                // Each row holds five station–elevation pairs, every value right-aligned in 8
                // characters, matching the rows Read parses. For 7 pairs that is one row of 80
                // characters and one of 32.
                for (int i = 0; i < this.LW_nStaElev; i += 5)
                {
                    string line = "";
                    for (int j = i; (j - i) <= 4 && (j < this.LW_nStaElev); j++)
                    {
                        line += HECRAS4p10_File.ValueToString(this.LW_StaE[j]).PadLeft(8) + HECRAS4p10_File.ValueToString(this.LW_Elev[j]).PadLeft(8);
                    }
                    writer.WriteLine(line);
                }
                // The centerline count is written for version 500 and up, where Read looks for it,
                // and also for older versions when points exist. Each following row holds two
                // points in 16-character fields.
                if (iProgramVersion >= 500 || this.LW_CL > 0)
                {
                    // LW Centerline
                    writer.WriteLine("Lateral Weir Centerline= " + this.LW_CL.ToString("0", CultureInfo.InvariantCulture) + " ");
                    for (int i = 0; i < this.LW_CL; i += 2)
                    {
                        string line = "";
                        for (int j = i; (j - i) <= 1 && (j < this.LW_CL); j++)
                        {
                            line += HECRAS4p10_File.ValueToString(this.LW_CL_XY[j].X).PadLeft(16) + HECRAS4p10_File.ValueToString(this.LW_CL_XY[j].Y).PadLeft(16);
                        }
                        writer.WriteLine(line);
                    }
                }
                // Both reference lines are written together, and only when one array holds two
                // different values. With the constructor's zeros, Max and Min are both 0 and the
                // lines are skipped. Only the name and the second value of each array are written.
                if (this.LW_HW_RS_Sta.Max() != this.LW_HW_RS_Sta.Min() || this.LW_TW_RS_Sta.Max() != this.LW_TW_RS_Sta.Min())
                {
                    // LW HW Elev
                    string name = this.LW_HW_RS_StaN.Length > 0 ? this.LW_HW_RS_StaN.PadRight(8) : this.LW_HW_RS_StaN;
                    writer.WriteLine("Lateral Weir HW RS Station=" + name + "," + HECRAS4p10_File.ValueToString(this.LW_HW_RS_Sta[1]));
                    // LW TW Elev
                    string name1 = this.LW_TW_RS_StaN.Length > 0 ? this.LW_TW_RS_StaN.PadRight(8) : this.LW_TW_RS_StaN;
                    writer.WriteLine("Lateral Weir TW RS Station=" + name1 + "," + HECRAS4p10_File.ValueToString(this.LW_TW_RS_Sta[1]));
                }

                // Each culvert is written as its parameter line, then its station values ten per
                // row, then the required Bottom n line, then the two depth lines when nonzero.
                // This is the sequence Read consumes.
                for (int k = 0; k < this.nLW_Culvs; k++)
                {
                    // Culvert parameters
                    writer.WriteLine("LW Culv=" + HECRAS4p10_File.ToStringCom(this.LW_CulvParam[k]));
                    for (int i = 0; i < this.LW_CulvSta[k].Length; i += 10)
                    {
                        // iEnd is the index of the last value on this row. For 14 stations it is 9
                        // on the first row and 13 on the second.
                        int iEnd = i + 9 < this.LW_CulvSta[k].Length ? i + 9 : this.LW_CulvSta[k].Length - 1;
                        float[] values = Math1D.Copy(this.LW_CulvSta[k], i, iEnd);
                        HECRAS4p10_File.WriteValuesFx(writer, 8, values.Length, values);
                    }
                    writer.WriteLine("LW Culv Bottom n=" + this.LW_CulvBottom_n[k].ToString("0.########", CultureInfo.InvariantCulture));
                    if (this.LW_CulvBottomDepth[k] != 0)
                        writer.WriteLine("LW Culv Bottom Depth=" + this.LW_CulvBottomDepth[k].ToString("0.########", CultureInfo.InvariantCulture));
                    if (this.LW_CulvDepthBlocked[k] != 0)
                        writer.WriteLine("LW Culv Depth Blocked=" + this.LW_CulvDepthBlocked[k].ToString("0.########", CultureInfo.InvariantCulture));
                }

                // Each gate repeats the header label line, then the comma-joined parameters, then
                // its opening values, up to ten per row, right-aligned in 8 characters.
                for (int k = 0; k < this.nGates; k++)
                {
                    writer.WriteLine("LW Gate Name Wd,H,Inv,GCoef,Exp_T,Exp_O,Exp_H,Type,WCoef,Is_Ogee,SpillHt,DesHd,#Openings");
                    writer.WriteLine(HECRAS4p10_File.ToStringCom(this.GateParam[k]));
                    for (int i = 0; i < this.GateOpeningsSta[k].Length; i += 10)
                    {
                        string line = "";
                        for (int j = i; (j - i) <= 9 && j < this.GateOpeningsSta[k].Length; j++)
                        {
                            line += HECRAS4p10_File.ValueToString(this.GateOpeningsSta[k][j]).PadLeft(8);
                        }
                        writer.WriteLine(line);
                    }
                }
                // LW Div RC
                writer.WriteLine("LW Div RC= " + HECRAS4p10_File.ToStringCom(this.LW_DivRC));
                // A blank line closes the record.
                writer.WriteLine();
                writer.Flush();
            }
            catch { ok = false; }
            return ok;
        }

        /// <summary>
        /// Builds a two-point branch of chainage length 2 that stands for the structure and sets it
        /// beside the parent branch Br0. Its downstream end connects to the cross section at
        /// kXsectionDn. Its upstream end connects to a storage area or a cross section named in
        /// LW_End. The end cross sections are Copy results moved onto the new branch, with their
        /// ids suffixed by the connected branch name.
        /// </summary>
        public void GetM11Branch(string branchName, string topoId0, double fXY, MIKE11_Branch Br0, HECRAS4p10_StorArea[] SA, int nSA, HECRAS4p10_Xsection[] xS, int nXS)
        {
            // With outer 2 and inner 10, the first branch point lies 12 times dXY from the
            // connection point and the second 10 times dXY. The branch runs from chainage 0 to 2,
            // so ChainageStr is 1.
            double outerPointDist = 2;
            double innerPointDist = 10;
            this.Br = new MIKE11_Branch();
            this.Br.Name = branchName;
            this.Br.TopoId = topoId0;
            this.Br.nP = 2;
            this.Br.Px = new double[this.Br.nP];
            this.Br.Py = new double[this.Br.nP];
            this.Br.PokUserDefined = new bool[] { true, true };
            this.Br.PChainage = new double[] { 0, outerPointDist };
            this.ChainageStr = outerPointDist / 2;
            PolylineL pLine = new PolylineL(Br0.Px, Br0.Py);
            PointL p1 = new PointL(), dXY = new PointL();
            // GetPointFromPerimeter returns the point on the parent polyline at the structure's
            // distance from the parent's first chainage. It also fills dXY, which sets the
            // direction of the offset.
            PointL p = pLine.GetPointFromPerimeter(this.Chainage - Br0.PChainage[0], ref p1, ref dXY);
            // When LW_Pos is above 1, dXY is reversed, so both points are placed on the other side
            // of p.
            if (this.LW_Pos > 1)
            {
                dXY.X *= -1;
                dXY.Y *= -1;
            }
            this.Br.Px[0] = p.X + dXY.X * (innerPointDist + outerPointDist);
            this.Br.Px[1] = p.X + dXY.X * innerPointDist;
            this.Br.Py[0] = p.Y + dXY.Y * (innerPointDist + outerPointDist);
            this.Br.Py[1] = p.Y + dXY.Y * innerPointDist;

            // The downstream end is connected unconditionally to cross section kXsectionDn, so
            // that index must be valid before this call.
            this.Br.OkConnDn = true;
            this.Br.BranchNameConnDn = xS[this.kXsectionDn].Xs.BranchName;
            this.Br.BranchChainConnDn = xS[this.kXsectionDn].Xs.Chainage;

            this.XsDn = xS[this.kXsectionDn].Xs.Copy();
            this.XsDn.BranchName = this.Br.Name;
            this.XsDn.Chainage = this.Br.PChainage[this.Br.nP - 1];
            this.XsDn.XsId += "_" + this.Br.BranchNameConnDn;

            // The upstream end prefers a storage area named in LW_End[3]. It connects only if that
            // area is found and already has its own branch, and it attaches at the last chainage
            // of that branch.
            int kSA = 0;
            if (this.LW_End[3].Length > 0)
            {
                kSA = HECRAS4p10_StorArea.GetKSA(this.LW_End[3], SA, nSA);
                if (kSA != -1 && SA[kSA].Br != null)
                {
                    this.Br.OkConnUp = true;
                    this.Br.BranchNameConnUp = SA[kSA].Br.Name;
                    this.Br.BranchChainConnUp = SA[kSA].Br.PChainage[SA[kSA].Br.nP - 1];

                    this.XsUp = SA[kSA].Xs.Copy();
                    this.XsUp.BranchName = this.Br.Name;
                    this.XsUp.Chainage = this.Br.PChainage[0];
                    this.XsUp.XsId += "_" + this.Br.BranchNameConnUp;
                }
            }
            else
            {
                // Without a storage area, LW_End[0] and [1] with the station in [2] select a cross
                // section. If the station does not parse or no section matches, no upstream
                // connection is set here.
                if (this.LW_End[0].Length > 0)
                {
                    float sta = float.NaN;
                    if (this.LW_End[2].Length > 0) Math0D.TryParse(this.LW_End[2].Replace("*", ""), float.NaN, out sta);
                    if (!float.IsNaN(sta))
                    {
                        int kX = HECRAS4p10_Xsection.GetKSA(this.LW_End[0], this.LW_End[1], sta, xS, nXS);
                        if (kX >= 0)
                        {
                            this.Br.OkConnUp = true;
                            this.Br.BranchNameConnUp = xS[kX].Xs.BranchName;
                            this.Br.BranchChainConnUp = xS[kX].Xs.Chainage;

                            this.XsUp = xS[kX].Xs.Copy();
                            this.XsUp.BranchName = this.Br.Name;
                            this.XsUp.Chainage = this.Br.PChainage[0];
                            this.XsUp.XsId += "_" + this.Br.BranchNameConnUp;
                        }
                    }
                }
                else
                {
                    //2d 1d boundary, LW_End[0] empty
                }
            }
            
        }
        /// <summary>
        /// Turns the weir's station–elevation profile into level and width tables using tolerance
        /// tol. Read must have filled LW_StaE and LW_Elev first.
        /// </summary>
        public void GetWeirLevelWidth(float tol)
        {
            HECRAS4p10_Xsection.GetLevelWidthFromProfile(LW_StaE, LW_Elev, LW_nStaElev, tol, out this.WeirLevel, out this.WeirWidth);
        }
        /// <summary>
        /// Splits one gate parameter row into typed values and returns a message listing each field
        /// that did not parse. It reads indexes 0 to 15, so the row needs at least 16 entries; Read
        /// stores gate rows with 23. Integer fields that fail get values here: type 0, Is_Ogee -1,
        /// 1 opening. Float fields hand Math0D.TryParse a per-field value, such as 1 for width and
        /// 0.8 for GCoef.
        /// </summary>
        public static string ParseGateParam(string[] gateParam, out string gateName, 
            out float rectW, out float rectH, out float invElev, out float gCoef, out float expT, out float expO, out float expH, 
            out int gType, out float wCoef, out int isOgee, out float spillHt, out float desHd, out int nOpenings, out float TH, out float SOCoef)
        {
            string ss = "";
            
            gateName = gateParam[0].Trim();
            bool ok = Math0D.TryParse(gateParam[1], 1.0f, out rectW); if (!ok) ss += Environment.NewLine + "  Width= '" + gateParam[1] + "' not parsed.";
            ok = Math0D.TryParse(gateParam[2], 1.0f, out rectH); if (!ok) ss += Environment.NewLine + "  Height= '" + gateParam[2] + "' not parsed.";
            ok = Math0D.TryParse(gateParam[3], 0.0f, out invElev); if (!ok) ss += Environment.NewLine + "  Invert Elevation= '" + gateParam[3] + "' not parsed.";
            ok = Math0D.TryParse(gateParam[4], 0.8f, out gCoef); if (!ok) ss += Environment.NewLine + "  GCoef= '" + gateParam[4] + "' not parsed.";
            ok = Math0D.TryParse(gateParam[5], 0.2f, out expT); if (!ok) ss += Environment.NewLine + "  Exp_T= '" + gateParam[5] + "' not parsed.";
            ok = Math0D.TryParse(gateParam[6], 0.7f, out expO); if (!ok) ss += Environment.NewLine + "  Exp_O= '" + gateParam[6] + "' not parsed.";
            ok = Math0D.TryParse(gateParam[7], 0.7f, out expH); if (!ok) ss += Environment.NewLine + "  Exp_H= '" + gateParam[7] + "' not parsed.";
            ok = int.TryParse(gateParam[8], out gType); if (!ok) { gType = 0; ss += Environment.NewLine + "  Gate type= '" + gateParam[8] + "' not parsed."; }
            ok = Math0D.TryParse(gateParam[9], 3.0f, out wCoef); if (!ok) ss += Environment.NewLine + "  WCoef= '" + gateParam[9] + "' not parsed.";
            ok = int.TryParse(gateParam[10], out isOgee); if (!ok) { isOgee = -1; ss += Environment.NewLine + "  Is_Ogee= '" + gateParam[10] + "' not parsed."; }
            ok = Math0D.TryParse(gateParam[11], 0.0f, out spillHt); if (!ok) ss += Environment.NewLine + "  SpillHt= '" + gateParam[11] + "' not parsed.";
            ok = Math0D.TryParse(gateParam[12], 0.0f, out desHd); if (!ok) ss += Environment.NewLine + "  DesHd= '" + gateParam[12] + "' not parsed.";
            ok = int.TryParse(gateParam[13], out nOpenings); if (!ok) { nOpenings = 1; ss += Environment.NewLine + "  nOpenings= '" + gateParam[13] + "' not parsed."; }
            ok = Math0D.TryParse(gateParam[14], 0.0f, out TH); if (!ok) ss += Environment.NewLine + "  TH= '" + gateParam[14] + "' not parsed.";
            ok = Math0D.TryParse(gateParam[15], 0.8f, out SOCoef); if (!ok) ss += Environment.NewLine + "  SOCoef= '" + gateParam[15] + "' not parsed.";
            return ss;
        }
        /// <summary>
        /// Splits one culvert parameter row the same way, reading indexes 0 to 12; Read stores
        /// culvert rows with 15 entries. Item 11, the barrel count here, is the item Read doubles
        /// to size the station list.
        /// </summary>
        public static string ParseCulvertParam(string[] culvertParam, //input
            out int shapeType, out float rectH, out float rectW, out float len, out float nManning, out float inLossCoeff, out float outLossCoeff, out int chartNo,
            out int scaleNo, out float elevUp, out float elevDn, out int nBarrels, out string culvertName)
        {
            string ss = "";
            
            bool ok =  int.TryParse(culvertParam[0], out shapeType); if (!ok) { shapeType = 1; ss += Environment.NewLine + "  Shape type= '" + culvertParam[0] + "' not parsed."; }
            ok = Math0D.TryParse(culvertParam[1], 1.0f, out rectH); if (!ok) ss += Environment.NewLine + "  Rise/Diameter= '" + culvertParam[1] + "' not parsed."; 
            // The span is parsed with the rise as its second argument, and a failure is reported
            // only for shape type 2, so other shapes can leave it unparsed without a message.
            ok = Math0D.TryParse(culvertParam[2], rectH, out rectW); // Span (applies to box or arch)
            if (!ok)
            {
                if (shapeType == 2) ss += Environment.NewLine + "  Span= '" + culvertParam[2] + "' not parsed.";
            }
            ok = Math0D.TryParse(culvertParam[3], 10.0f, out len); if (!ok) ss += Environment.NewLine + "  Length= '" + culvertParam[3] + "' not parsed.";
            ok = Math0D.TryParse(culvertParam[4], 0.01f, out nManning); if (!ok) ss += Environment.NewLine + "  Manning's n for Top= '" + culvertParam[4] + "' not parsed.";
            ok = Math0D.TryParse(culvertParam[5], 0.1f, out inLossCoeff); if (!ok) ss += Environment.NewLine + " Entrance Loss Coeff.= '" + culvertParam[5] + "' not parsed.";
            ok = Math0D.TryParse(culvertParam[6], 0.1f, out outLossCoeff); if (!ok) ss += Environment.NewLine + " Exit Loss Coeff.= '" + culvertParam[6] + "' not parsed.";
            ok = int.TryParse(culvertParam[7], out chartNo); if (!ok) { chartNo = 8; ss += Environment.NewLine + "  Chart #= '" + culvertParam[7] + "' not parsed."; }
            ok = int.TryParse(culvertParam[8], out scaleNo); if (!ok) { scaleNo = 1; ss += Environment.NewLine + "  Scale #= '" + culvertParam[8] + "' not parsed."; }
            ok = Math0D.TryParse(culvertParam[9], 0.0f, out elevUp); if (!ok) ss += Environment.NewLine + "  Upstream Invert Elevation= '" + culvertParam[9] + "' not parsed.";
            ok = Math0D.TryParse(culvertParam[10], 0.0f, out elevDn); if (!ok) ss += Environment.NewLine + "  Downstream Invert Elevation= '" + culvertParam[10] + "' not parsed.";
            ok = int.TryParse(culvertParam[11], out nBarrels); if (!ok) { nBarrels = 1; ss += Environment.NewLine + "  Number of Barrels= '" + culvertParam[11] + "' not parsed."; }
            // The name is taken as text and trimmed, with no parse step and no message.
            culvertName = culvertParam[12].Trim();
            return ss;
        }
    }
}
