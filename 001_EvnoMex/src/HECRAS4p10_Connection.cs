/*
 * Holds one connection record of the HEC-RAS project format and moves it between text, memory and
 * a MIKE11 branch. Read walks the record label by label through the HECRAS4p10_File helpers. It
 * fills the public fields and adds culverts and gates to fixed 20-slot arrays. Write emits the
 * same fields in a fixed order and leaves out optional lines, such as Is Ogee, Design EG or the
 * HTab limits, while they hold their constructor defaults. GetM11Branch and GetWeirLevelWidth work
 * on what Read filled, so Read must run first. The two static parsers turn raw culvert and gate
 * string arrays into typed values with fallbacks.
 */
using System;
using System.IO;
using System.Linq;
using System.Globalization;
using LSPlib;
 
namespace EvnoMex
{
    /// <summary>
    /// There are Connections between Reaches in HECRAS model
    /// </summary>
    public class HECRAS4p10_Connection
    {
        /// <summary>
        /// Connection name, taken from the first value on the "Connection=" line; Read also puts it
        /// into the context text of every later error message.
        /// </summary>
        public string Name;
        /// <summary>
        /// Two coordinates taken from the second and third values of the "Connection=" line;
        /// GetM11Branch centres the branch on them only when there is no connection line and both
        /// are positive.
        /// </summary>
        public double[] XY;
        public string Desc;
        /// <summary>
        /// Number of points in XLine and YLine; Read allocates both arrays with this length, and
        /// Write prints them two points per text line.
        /// </summary>
        public int nLine;
        public double[] XLine;
        public double[] YLine;
        public string LastEdited;
        /// <summary>
        /// Near repeats count, read and written only for program versions 505 and above; otherwise
        /// the constructor default of 1 stays.
        /// </summary>
        public int NearR;         
        /// <summary>
        /// True when the upstream end is given by Reach, River and RS lines, false when Read found
        /// a "Connection Up SA" line instead; Write uses it to choose which form to emit. When
        /// neither label is found, Read leaves the current value, which is true by default.
        /// </summary>
        bool okRRUp;  //HECRAS 5+, if false then SA connection
        public string ReUp;  //"Reach Name"
        public string RiUp;  //"River Name"
        public string RSUp;  //"RS"
        /// <summary>
        /// Storage area name for an upstream end of the SA kind; GetM11Branch looks it up to link
        /// the branch and to copy a cross section.
        /// </summary>
        public string SAUp;  //"Reservoir Name"
        /// <summary>
        /// Same role as okRRUp for the downstream end, selecting between ReDn, RiDn and RSDn or
        /// SADn.
        /// </summary>
        bool okRRDn;
        public string ReDn, RiDn, RSDn, SADn;
        public int RoutingType;
        public bool UseRC_Family;
        public bool OverFlowMethod2D;
        public float CW_WD;
        public float CW_Coef;
        /// <summary>
        /// Minus one marks the value as absent: Read leaves it there when no "Conn Weir Is Ogee"
        /// line exists, and Write then skips that line.
        /// </summary>
        public int CW_Is_Ogee;
        public float CW_Design_EG;
        public float CW_Design_HT;
        public float SimpleSpillPosCoef;
        public float SimpleSpillNegCoef;
        /// <summary>
        /// NaN marks the value as absent; Write tests for it to skip the "Conn Simple Spill Elev"
        /// line.
        /// </summary>
        public float ConnSimpleSpillElev;  // only for HECRAS 5.06
        /// <summary>
        /// Number of weir station/elevation pairs held in CW_StaE and CW_Elev, both sized to it by
        /// Read.
        /// </summary>
        public int CW_nStaElev;
        public float[] CW_StaE;
        public float[] CW_Elev;
        /// <summary>
        /// Float values from the "Conn Weir HW RS Station" line, whose first field is kept as text
        /// in CW_HW_RS_StaN; Write prints only element 1, and only when this array or CW_TW_RS_Sta
        /// holds two different values.
        /// </summary>
        public float[] CW_HW_RS_Sta;
        public string CW_HW_RS_StaN;
        public float[] CW_TW_RS_Sta; 
        public string CW_TW_RS_StaN;
        /// <summary>
        /// Count of complete culverts read so far; it is also the index of the next free slot, and
        /// Bottom Depth and Depth Blocked lines go to slot nCW_Culvs - 1.
        /// </summary>
        public int nCW_Culvs;
        /// <summary>
        /// One string array per culvert from its "Connection Culv" line; Read doubles element 11 to
        /// get the length of that culvert's CW_CulvSta entry.
        /// </summary>
        public string[][] CW_CulvParam;  // len nCulv 15
        public float[][] CW_CulvSta;     // [nCulv][nsta_f2] float
        public float[] CW_CulvBottom_n;
        public float[] CW_CulvBottomDepth;
        public float[] CW_CulvDepthBlocked;                                   
        /// <summary>
        /// The three HTab limits are written only when nonzero, and Read accepts their lines
        /// anywhere in its trailing label loop.
        /// </summary>
        public float C_HTab_HWMax;
        public float C_HTab_TWMax;
        public float C_HTab_MaxFlow;
        /// <summary>
        /// Count of gates read; it indexes GateParam and GateOpeningsSta. Element 13 of each
        /// GateParam entry gives the length of the matching GateOpeningsSta entry.
        /// </summary>
        public int nGates;
        /// <summary>
        /// One string array per gate, 23 slots, filled from the value line that follows the gate
        /// header.
        /// </summary>
        public string[][] GateParam;  // len nGates 23
        public float[][] GateOpeningsSta; // [nGates][nOpen[i]] 
        /// <summary>
        /// Branch built by GetM11Branch; null until that method runs.
        /// </summary>
        public MIKE11_Branch Br;
        /// <summary>
        /// Cross sections copied from a linked storage area by GetM11Branch, one per end, or null
        /// when no link was made.
        /// </summary>
        public MIKE11_Xsection XsUp;
        public MIKE11_Xsection XsDn;
        /// <summary>
        /// Chainage of the branch centre, set by GetM11Branch to half the default branch length.
        /// </summary>
        public double ChainageStr;
        /// <summary>
        /// Level and width filled by GetWeirLevelWidth from the weir station/elevation table.
        /// </summary>
        public float[] WeirLevel;
        public float[] WeirWidth; 

        /// <summary>
        /// Sets the values that Read leaves for absent optional lines and that Write tests to omit
        /// them: -1 for Is Ogee, NaN for Simple Spill Elev, and 0 for the design and HTab values.
        /// Culvert and gate arrays get a fixed capacity of 20 that Read does not grow, so a 21st
        /// culvert or gate raises an index exception, which Read's catch turns into a message.
        /// </summary>
        public HECRAS4p10_Connection()
        {
            Name = "";
            XY = new double[2];
            Desc = "";
            nLine = 0;
            XLine = null;
            YLine = null;
            LastEdited = "";
            NearR = 1; 
            okRRUp = true;
            ReUp = "";
            RiUp = "";
            RSUp = "";
            SAUp = "";
            okRRDn = true;
            ReDn = "";
            RiDn = "";
            RSDn = "";
            SADn = "";
            RoutingType = 1;
            UseRC_Family = true;
            OverFlowMethod2D = true;
            CW_WD = 0;
            CW_Coef = 0;
            CW_Is_Ogee = -1;
            CW_Design_EG = 0;
            CW_Design_HT = 0;
            SimpleSpillPosCoef = 0;
            SimpleSpillNegCoef = 0;
            ConnSimpleSpillElev = float.NaN;
            CW_nStaElev = 0;
            CW_StaE = null;
            CW_Elev = null;
            CW_HW_RS_Sta = new float[2];
            CW_HW_RS_StaN = "";
            CW_TW_RS_Sta = new float[2];
            CW_TW_RS_StaN = "";
            nCW_Culvs = 0;
            CW_CulvParam = new string[20][]; 
            CW_CulvSta = new float[20][];
            CW_CulvBottom_n = new float[20];
            CW_CulvBottomDepth = new float[20];
            CW_CulvDepthBlocked = new float[20];
            C_HTab_HWMax = 0;
            C_HTab_TWMax = 0;
            C_HTab_MaxFlow = 0;
            nGates = 0;
            GateParam = new string[20][]; 
            GateOpeningsSta = new float[20][];
            Br = null;
            XsUp = null;
            XsDn = null;
            WeirLevel = null;
            WeirWidth = null;
            ChainageStr = 0;                                                                        
        }

        /// <summary>
        /// Reads hydraulic structure from HECRAS4p10 project file
        /// </summary>
        /// <param name="reader"></param> 
        /// <param name="s1"></param> string starting with 'Connection='
        /// <param name="bytesCount"></param> 
        /// <param name="iProgramVersion"></param>
        /// <returns></returns> "" or message text
        public string Read(StreamReader reader, string s1, ref long bytesCount, int iProgramVersion)
        {
            // Accumulated message text, passed by reference to every helper; it is empty on
            // success, and Read returns it as soon as a helper reports failure.
            string fnRet = "";
            string[] fields;
            float[] ff;
            double[] fd;
            int[] fi;
            bool[] fb;
            string line = "";
            bool extraLabelsOffAllowed = false;
            string errsMisc;
            int PS, n, count;
            bool[] sb;
            // Index of the opening count in a gate parameter array, matching the "#Openings"
            // column of the gate header; lenCulvParam0 is the index whose doubled value sizes a
            // culvert station array.
            int lenGateParam0 = 13; 
            int lenCulvParam0 = 11;
            // The caller has already read the "Connection=" line into s1, so the flag is true
            // here, as in the branches below where ReadStringAfterEq has just loaded s1; labels
            // requested in fixed order pass false. Three values are expected: the name and the two
            // coordinates.
            bool fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, "Connection=", ref s1, true, ref line, ref extraLabelsOffAllowed, 3, out fields, ref fnRet, ref bytesCount);
            if (!fOk) return fnRet;

            Name = fields[0];
            // Prefix given to every later helper call, so that a failure message names the
            // connection.
            errsMisc = "Connection " + Name;  
            try
            { 
                // HECRAS 4.1, esompio:
                //Connection=                                                                              
                //Connection Desc=
                //Connection Line= 6                                                                       

                //Connection Last Edited Time=Mar/14/2011 15:39:07                                         
                //Connection Up Reach=3                Reach 1          Head Outlet                    
                //Connection Up River=Cene                                                               
                //Connection Up RS=7.634                                                              <<
                //Connection Dn Reach=3esv             Bypass Channel   Tail Inlet                     
                //Connection Dn River=Cene                                                              <<
                //Connection Dn RS=4.022 = 4 / center                                                                                                     <<
                //Conn Routing Type= 1                                                                     
                //Conn Use RC Family=True                                                                  
                //Conn OverFlow Method 2D=True (HecRas=505, ma compare anche in vers=410/420/430)      
                //Conn Weir WD=7.1666                                                                      
                //Conn Weir Coef=1.7                                                                       
                //Conn Weir Is Ogee= 0                                                                     
                //Conn Weir Design EG=0                                                                    
                //Conn Weir Design HT=0                                                                    
                //Conn Simple Spill Pos Coef=1.7                                                           
                //Conn Simple Spill Neg Coef=0.025                                                         
                //Conn Weir SE= 7                                                                          
                // 480 0   483.4 4.19 487.5 3.73 489.5 5.97 490.5 7.11                                     
                // 491.5 11                                                                                
                //Conn HTab HWMax= 20.000000                                                               
                //Conn HTab TWMax= 20.000000                                                               
                //Conn HTab MaxFlow= 100000.000000
                //Conn Weir HW RS Station=         480                                                    
                //Conn Weir TW RS Station=      232.0                                                     
                //Connection Culv= 1                 1,20,20     1     0.013  0.3    0.484         0.484
                //   8            0         0          4.4                                                
                //Conn Culv Bottom n=   0.016                                                              
                //Conn Culv Bottom Depth=  0.0762 
                //Conn Culv Depth Blocked=         0     
                //Conn Gate Name Wd,H,Inv,GCoef,Exp_T,Exp_O,Exp_H,Type,WCoef,Is_Ogee,SpillHt,DesHd,#Openings
                //Gate1              ,4   ,-100  ,0.8   ,0.2   ,0.7   ,0.7   ,0   ,3   ,-1  ,0   ,0   ,10
                //      0.1     0.5     1     1.5     2     2.5       3     3.5       4     4.5
                //       5     5.5       6     6.5       7     7.5       8     8.5       9     9.5

                // HECRAS 4.0:
                //Connection=                                                                              
                //Connection Desc=S2                                                                       
                //Connection Line= 8                                                                       
                //Connection Last Edited Time=Jun/26/2008 15:18:39                                         
                //Connection Up Reach=NF                                                                   
                //Connection Up River=TEST                                                                 
                //Connection Up RS=263.49                                                                  
                //Connection Dn Reach=NF                                                                   
                //Connection Dn River=TEST                                                                 
                //Connection Dn RS=262.11                                                                  
                //Conn Routing Type= 1                                                                     
                //Conn Use RC Family=True                                                                  
                //Conn Weir WD=7.1666                                                                      
                //Conn Weir Coef= 3                                                                        
                //Conn Weir Is Ogee= 0                                                                     
                //Conn Weir Design EG=0                                                                    
                //Conn Weir Design HT=0                                                                    
                //Conn Simple Spill Pos Coef=1.7                                                           
                //Conn Simple Spill Neg Coef=0.025                                                         
                //Conn Weir SE= 7                                                                          
                // 0   486        0.9   489.5       1.3   491.5      2.7   494.1      3.2
                // 608.68 487
                //Conn HTab HWMax= 20                                                                      
                //Conn HTab TWMax= 20                                                                      
                //Conn HTab MaxFlow=100000 ma nsta=11/7?!?                                                 
                //Conn Gate Name Wd,H,Inv,GCoef,Exp_T,Exp_O,Exp_H,Type,WCoef,Is_Ogee,SpillHt,DesHd,#Openings
                //GATED_GP           ,10,5  ,0.8,0.2,0.7,0.7,0   ,3    ,-1  ,0   ,0   ,1
                // 2

                // HECRAS 4.0:
                //< HR 4.10>                                                                                
                //Connection=PE                  ,1 Desc=SL_DOWN_PE                                          
                //Connection Line= 8                                                                       
                //Connection Last Edited Time=Sep/26/2001 11:12:18                                         
                //Connection Up Reach=RF-K                                                                 
                //Connection Up RS=6.18                                                                    
                //Connection Dn Reach=RI-C                                                                 
                //Connection Dn RS=11                                                                      
                //Conn Routing Type= 1                                                                     
                //Conn Use RC Family=True                                                                  
                //Conn Weir WD=7.1666                                                                      
                //Conn Weir Coef= 3                                                                        
                //Conn Weir Is Ogee=-1 (or 0 for HECRAS 5.0)                                               
                //Conn Weir SE= 7                                                                          
                //Conn Weir HW RS Station=0.000  Reserv trib1 pos=>0  
                //Conn Weir TW RS Station=40.000 Reserv trib2 pos=>0  // one or none of these two conds
                // 0   483.61       1.47  486.61      2.4 488.61    2 490.61    3.5
                // 573.44 820.48
                //Conn HTab HWMax=0                                                                        
                //Conn HTab TWMax=0                                                                        
                //Conn HTab MaxFlow=40                                                                     
                //Conn Gate Name     Wd,H,Inv,GCoef,Exp_T,Exp_O,Exp_H,Type,WCoef,Is_Ogee,SpillHt,DesHd,#Openings 
                //Gate1              ,3,1,486.61,3.0 ,3.2,1    ,1 ,1.0  ,0 ,0   ,0   ,1                          
                // 2                                                                                       

                //Connection=LR_HTAB             Desc=Lowhead inlet                                        
                //Connection Line= 6                                                                       
                //Connection Last Edited Time=Sep/26/2001 11:12:18                                         
                //Connection Up Reach=RF-K                                                                 
                //Connection Up RS=2.36                                                                    
                //Connection Dn Reach=LR                                                                   
                //Connection Dn RS=7.264                                                                   
                //Conn Routing Type= 1                                                                     
                //Conn Use RC Family=True                                                                  
                //Conn Weir SE= 3                                                                          
                //Conn Weir Design EG=0                                                                    
                //Conn Weir Design HT=0                                                                    
                //Conn Weir WD=1                                                                           
                //Conn Weir Coef=0                                                                         
                //Conn Weir HW RS Station=3.000  Reserv trib1 pos=>0(??)                                   
                //Conn Weir TW RS Station=3.000  Reserv trib2 pos=>0                                       
                // 0   458   15   483.61   18   487.61                                                     
                // 573.44 820.48                                                                           
                //Conn HTab HWMax=470                                                                      
                //Conn HTab TWMax=475                                                                      
                //Conn HTab MaxFlow=650   
                //Conn HTab Water Course Esti=0 esti=100       Apply estimations X 100                                                

                XY[0] = double.Parse(fields[1], CultureInfo.InvariantCulture);
                // Both coordinates are parsed with the invariant culture, so a dot is the decimal
                // separator whatever the machine locale. Text that does not parse throws into the
                // catch at the end, and every later field keeps its constructor value.
                XY[1] = double.Parse(fields[2], CultureInfo.InvariantCulture);

                // From here the labels are requested in a fixed order, and any failed call returns
                // the collected message at once, leaving the remaining fields at their defaults.
                fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Connection Desc=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, ref fnRet, ref bytesCount);
                if (!fOk) return fnRet;
                Desc = fields[0];
                fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Connection Line=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, out fi, ref fnRet, ref bytesCount);
                if (!fOk) return fnRet;
                nLine = fi[0];

                XLine = new double[nLine];  // XLine, YLine: from inlet to outlet - not a polyline!
                YLine = new double[nLine];
                // Each text line holds up to two x,y points as four 16-character fields, and PS
                // shrinks for a lone last point. For nLine = 5 the loop reads points 0-1 and 2-3;
                // then, with count = 4, 4 + 1 >= 5 sets PS = 2 for point 4 alone. For nLine = 6,
                // PS stays 4 throughout.
                PS = 4;
                count = 0;
                while (count < nLine)
                {
                    if (count + 1 >= nLine) PS = (nLine - count) * 2;
                    fOk = HECRAS4p10_File.ReadValuesFx(reader, errsMisc, 16, PS, ref extraLabelsOffAllowed, out fields, out fd, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    XLine[count] = fd[0];
                    YLine[count] = fd[1];
                    // Only a full line carries a second point; with PS = 2 there is no fd[2], and
                    // count + 1 would be past the end of the arrays.
                    if (PS == 4)
                    {
                        XLine[count + 1] = fd[2];
                        YLine[count + 1] = fd[3];
                    }
                    count += 2;
                }
                fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Connection Last Edited Time=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, ref fnRet, ref bytesCount);
                if (!fOk) return fnRet;
                LastEdited = fields[0];

                // Near Repeats is expected only from version 505 on; Write applies the same
                // threshold to its own version argument.
                if (iProgramVersion >= 505)
                {
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Conn Near Repeats=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, out fi, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    NearR = fi[0]; 
                }
                // The upstream end is either a reach, described by three lines, or a storage area,
                // described by one. ReadStringAfterEq reports which label the next line carries
                // and returns that line in s1, so each branch parses s1 with the flag set. When
                // neither label appears, both branches are skipped and the upstream fields keep
                // their previous values.
                string[] slabels = new string[2] { "Connection Up Reach", "Connection Up SA" };
                sb = HECRAS4p10_File.ReadStringAfterEq(reader, slabels, out s1, ref line, ref extraLabelsOffAllowed, ref bytesCount);
                if (sb[0])
                {
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[0] + "=", ref s1, sb[0], ref line, ref extraLabelsOffAllowed, 1, out fields, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    // Set explicitly so that the flag follows the record just read rather than a
                    // value left by an earlier call.
                    okRRUp = true; 
                    ReUp = fields[0];
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Connection Up River=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    RiUp = fields[0];
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Connection Up RS=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    RSUp = fields[0];
                }
                else if (sb[1])
                {
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[1] + "=", ref s1, sb[1], ref line, ref extraLabelsOffAllowed, 1, out fields, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    okRRUp = false;
                    SAUp = fields[0];
                }

                // Same reach-or-storage-area choice for the downstream end.
                slabels = new string[2] { "Connection Dn Reach", "Connection Dn SA" };
                sb = HECRAS4p10_File.ReadStringAfterEq(reader, slabels, out s1, ref line, ref extraLabelsOffAllowed, ref bytesCount);
                if (sb[0])
                {
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[0] + "=", ref s1, sb[0], ref line, ref extraLabelsOffAllowed, 1, out fields, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    okRRDn = true;
                    ReDn = fields[0];
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Connection Dn River=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    RiDn = fields[0];
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Connection Dn RS=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    RSDn = fields[0];
                }
                else if (sb[1])
                {
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[1] + "=", ref s1, sb[1], ref line, ref extraLabelsOffAllowed, 1, out fields, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    okRRDn = false;
                    SADn = fields[0];
                }
                
                // Routing type and RC family are always requested; OverFlow Method 2D is requested
                // only for versions 500 and above, the same threshold Write uses.
                fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Conn Routing Type=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, out fi, ref fnRet, ref bytesCount);
                if (!fOk) return fnRet;
                RoutingType = fi[0];
                fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Conn Use RC Family=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, out fb, ref fnRet, ref bytesCount);
                if (!fOk) return fnRet;
                UseRC_Family = fb[0];
                if (iProgramVersion >= 500)
                {
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Conn OverFlow Method 2D=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, out fb, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    OverFlowMethod2D = fb[0];
                }

                fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Conn Weir WD=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, out ff, ref fnRet, ref bytesCount);
                if (!fOk) return fnRet;
                CW_WD = ff[0];
                fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Conn Weir Coef=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, out ff, ref fnRet, ref bytesCount);
                if (!fOk) return fnRet;
                CW_Coef = ff[0];
                // These six labels are optional, but they are taken only in this relative order.
                // Each label that is found is parsed, and then the next line is examined again;
                // the checks only move forward. A line with a later label therefore skips the
                // earlier ones, which keep their constructor defaults. After Simple Spill Elev no
                // further look-ahead is done.
                slabels = new string[6] { "Conn Weir Is Ogee", "Conn Weir Design EG", "Conn Weir Design HT", "Conn Simple Spill Pos Coef", "Conn Simple Spill Neg Coef", "Conn Simple Spill Elev"  };
                sb = HECRAS4p10_File.ReadStringAfterEq(reader, slabels, out s1, ref line, ref extraLabelsOffAllowed, ref bytesCount);
                if (sb[0])
                {
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[0] + "=", ref s1, sb[0], ref line, ref extraLabelsOffAllowed, 1, out fields, out fi, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    CW_Is_Ogee = fi[0];
                    sb = HECRAS4p10_File.ReadStringAfterEq(reader, slabels, out s1, ref line, ref extraLabelsOffAllowed, ref bytesCount);
                }
                if (sb[1])
                {
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[1] + "=", ref s1, sb[1], ref line, ref extraLabelsOffAllowed, 1, out fields, out ff, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    CW_Design_EG = ff[0];
                    sb = HECRAS4p10_File.ReadStringAfterEq(reader, slabels, out s1, ref line, ref extraLabelsOffAllowed, ref bytesCount);
                }
                if (sb[2])
                {
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[2] + "=", ref s1, sb[2], ref line, ref extraLabelsOffAllowed, 1, out fields, out ff, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    CW_Design_HT = ff[0];
                    sb = HECRAS4p10_File.ReadStringAfterEq(reader, slabels, out s1, ref line, ref extraLabelsOffAllowed, ref bytesCount);
                }
                if (sb[3])
                {
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[3] + "=", ref s1, sb[3], ref line, ref extraLabelsOffAllowed, 1, out fields, out ff, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    SimpleSpillPosCoef = ff[0];
                    sb = HECRAS4p10_File.ReadStringAfterEq(reader, slabels, out s1, ref line, ref extraLabelsOffAllowed, ref bytesCount);
                }
                if (sb[4])
                {
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[4] + "=", ref s1, sb[4], ref line, ref extraLabelsOffAllowed, 1, out fields, out ff, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    SimpleSpillNegCoef = ff[0];
                    sb = HECRAS4p10_File.ReadStringAfterEq(reader, slabels, out s1, ref line, ref extraLabelsOffAllowed, ref bytesCount);
                }
                if (sb[5])
                {
                    fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[5] + "=", ref s1, sb[5], ref line, ref extraLabelsOffAllowed, 1, out fields, out ff, ref fnRet, ref bytesCount);
                    if (!fOk) return fnRet;
                    ConnSimpleSpillElev = ff[0];
                }

                // Weir Station elev data table:
                fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Conn Weir SE=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, out fi, ref fnRet, ref bytesCount);
                if (!fOk) return fnRet;
                CW_nStaElev = fi[0];
                CW_StaE = new float[CW_nStaElev];
                CW_Elev = new float[CW_nStaElev];
                // Five pairs fit on a line in 8-character fields, and PS shrinks on the last line.
                // For 7 pairs the first line gives pairs 0-4; then at count = 5, 5 + 4 >= 7 sets
                // PS = (7 - 5) * 2 = 4 for pairs 5-6. For exactly 5 pairs, 0 + 4 >= 5 is false, so
                // a single full line of 10 values is read.
                PS = 10;
                count = 0;
                while (count < CW_nStaElev)
                {
                    if (count + 4 >= CW_nStaElev) PS = (CW_nStaElev - count) * 2;
                    HECRAS4p10_File.ReadValuesFx(reader, errsMisc, 8, PS, ref extraLabelsOffAllowed, out fields, out ff, ref fnRet, ref bytesCount);
                    int m1 = count;
                    for (int j = 0; j < PS; j += 2)
                    {
                        CW_StaE[m1] = ff[j];
                        CW_Elev[m1] = ff[j + 1];
                        m1++;
                    }
                    count += 5;
                }

                // ----- Culvert:
                const int lenWeirParam = 5;
                int lenCulvParam = 15;
                // These are the nine labels of the trailing section. They may come in any order
                // and any number of times, and the loop ends at the first line that carries none
                // of them. Entry 5 is the whole gate header text, because that header line carries
                // no value of its own.
                slabels = new string[lenWeirParam + 4] { "Conn Weir HW RS Station", "Conn Weir TW RS Station", "Connection Culv", "Conn Culv Bottom Depth", "Conn Culv Depth Blocked", "Conn Gate Name Wd,H,Inv,GCoef,Exp_T,Exp_O,Exp_H,Type,WCoef,Is_Ogee,SpillHt,DesHd,#Openings", "Conn HTab HWMax", "Conn HTab TWMax", "Conn HTab MaxFlow" };
                bool OkAgain = true;
                while (OkAgain)
                {
                    sb = HECRAS4p10_File.ReadStringAfterEq(reader, slabels, out s1, ref line, ref extraLabelsOffAllowed, ref bytesCount);
                    // The HW station line keeps its first field as text in CW_HW_RS_StaN and
                    // replaces CW_HW_RS_Sta with the float array returned. It asks for as many
                    // values as the array currently holds, which is two by default.
                    if (sb[0])
                    {
                        CW_CulvParam[nCW_Culvs] = new string[lenCulvParam];
                        fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[0] + "=", ref s1, sb[0], ref line, ref extraLabelsOffAllowed, CW_HW_RS_Sta.Length, out fields, out CW_HW_RS_Sta, ref fnRet, ref bytesCount);
                        if (!fOk) return fnRet;
                        CW_HW_RS_StaN = fields[0];
                    }
                    else if (sb[1])
                    {
                        CW_CulvParam[nCW_Culvs] = new string[lenCulvParam];
                        fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[1] + "=", ref s1, sb[1], ref line, ref extraLabelsOffAllowed, CW_TW_RS_Sta.Length, out fields, out CW_TW_RS_Sta, ref fnRet, ref bytesCount);
                        if (!fOk) return fnRet;
                        CW_TW_RS_StaN = fields[0];
                    }
                    else if (sb[2])
                    {
                        // A culvert takes several lines in a row: the parameter line, the station
                        // values, and then the Bottom n line.
                        CW_CulvParam[nCW_Culvs] = new string[lenCulvParam];
                        fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[2] + "=", ref s1, sb[2], ref line, ref extraLabelsOffAllowed, CW_CulvParam[nCW_Culvs].Length, out CW_CulvParam[nCW_Culvs], ref fnRet, ref bytesCount);
                        if (!fOk) return fnRet;
                        // Element 11 of the culvert parameters, doubled, is the number of station
                        // values that follow; for example "3" gives six floats. int.Parse throws
                        // on non-numeric text, which ends reading through the catch.
                        n = int.Parse(CW_CulvParam[nCW_Culvs][lenCulvParam0]) * 2;
                        CW_CulvSta[nCW_Culvs] = new float[n];
                        PS = 10;
                        count = 0;
                        // Ten values fit on a line. For n = 14 the first line takes 10; then at
                        // count = 10, 20 >= 14 sets PS = 4. For n = 10, 0 + 10 >= 10 already
                        // holds, so PS = 10 and one line is read.
                        while (count < n)
                        {
                            if (count + 10 >= n) PS = n - count;
                            fOk = HECRAS4p10_File.ReadValuesFx(reader, errsMisc, 8, PS, ref extraLabelsOffAllowed, out fields, out ff, ref fnRet, ref bytesCount);
                            if (!fOk) return fnRet;
                            int m1 = count;
                            for (int j = 0; j < PS; j++)
                            {
                                CW_CulvSta[nCW_Culvs][m1] = ff[j];
                                m1++;
                            }
                            count += 10;
                        }
                        // The Bottom n line must come straight after the station lines. nCW_Culvs
                        // is raised only after it, so a culvert is counted only once it is
                        // complete.
                        fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "Conn Culv Bottom n=", ref s1, false, ref line, ref extraLabelsOffAllowed, 1, out fields, out ff, ref fnRet, ref bytesCount);
                        if (!fOk) return fnRet;
                        CW_CulvBottom_n[nCW_Culvs] = ff[0];
                        nCW_Culvs++;
                    }
                    else if (sb[3])
                    {
                        // Bottom Depth belongs to the culvert read last, hence the index nCW_Culvs
                        // - 1; before any culvert has been read this index is -1, which throws and
                        // ends reading through the catch.
                        fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[3] + "=", ref s1, sb[3], ref line, ref extraLabelsOffAllowed, 1, out fields, out ff, ref fnRet, ref bytesCount);
                        if (!fOk) return fnRet;
                        CW_CulvBottomDepth[nCW_Culvs - 1] = ff[0];
                    }
                    else if (sb[4])
                    {
                        // Depth Blocked follows the same rule as Bottom Depth: it goes to the last
                        // culvert read, and it needs one to exist.
                        fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[4] + "=", ref s1, sb[4], ref line, ref extraLabelsOffAllowed, 1, out fields, out ff, ref fnRet, ref bytesCount);
                        if (!fOk) return fnRet;
                        CW_CulvDepthBlocked[nCW_Culvs - 1] = ff[0];
                    }
                    else if (sb[5])
                    {
                        // The gate header carries no values; they come on the next line, which is
                        // read with an empty label and the flag false after extraLabelsOffAllowed
                        // is cleared. The 23 slots leave room beyond the 14 header columns.
                        GateParam[nGates] = new string[lenGateParam0 + 10];
                        extraLabelsOffAllowed = false;
                        fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, "", ref s1, false, ref line, ref extraLabelsOffAllowed, GateParam[nGates].Length, out GateParam[nGates], ref fnRet, ref bytesCount);
                        if (!fOk) return fnRet;
                        // Element 13, the "#Openings" column, gives the count of opening values on
                        // the following lines.
                        n = int.Parse(GateParam[nGates][lenGateParam0]);
                        GateOpeningsSta[nGates] = new float[n];
                        PS = 10;
                        count = 0;
                        // Ten openings fit on a line. For 15 openings the first line takes 10,
                        // because 0 + 9 >= 15 is false; then at count = 10, 19 >= 15 sets PS = 5.
                        // A single opening gives PS = 1 at once.
                        while (count < n)
                        {
                            if (count + 9 >= n) PS = n - count;
                            HECRAS4p10_File.ReadValuesFx(reader, errsMisc, 8, PS, ref extraLabelsOffAllowed, out fields, out ff, ref fnRet, ref bytesCount);
                            int m1 = count;
                            for (int j = 0; j < PS; j++)
                            {
                                GateOpeningsSta[nGates][m1] = ff[j];
                                m1++;
                            }
                            count += 10;
                        }
                        nGates++;
                    }
                    else if (sb[6] || sb[7] || sb[8])
                    {
                        // HTab limits come after the gates as Write puts them, or before the
                        // stations, culverts and gates as in the 4.0 and 4.1 records above.
                        int h = sb[6] ? 6 : sb[7] ? 7 : 8;
                        // h selects both the label and the target field; for example, a "Conn HTab
                        // TWMax" line sets sb[7], so h = 7 and the value goes to C_HTab_TWMax.
                        fOk = HECRAS4p10_File.ReadValuesAfterLabel(reader, errsMisc, slabels[h] + "=", ref s1, true, ref line, ref extraLabelsOffAllowed, 1, out fields, out ff, ref fnRet, ref bytesCount);
                        if (!fOk) return fnRet;
                        if (h == 6) C_HTab_HWMax = ff[0]; else if (h == 7) C_HTab_TWMax = ff[0]; else C_HTab_MaxFlow = ff[0];
                    }
                    else OkAgain = false;
                }
            }
            catch (Exception exc)
            {
                // Any exception ends the read here, such as a number that fails to parse or a
                // culvert or gate past the 20 slots. The fields filled so far stay set, the
                // message is appended, and the stream is left wherever reading stopped.
                fnRet = fnRet + Environment.NewLine + "  Error while reading the file. " + exc.Message + " => Connection parameters not read completely.";
            }
            return fnRet;
        }

        /// <summary>
        /// Writes connection to HECRAS4p10 project file
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="iProgramVersion"></param>
        public bool Write(StreamWriter writer, float iProgramVersion)
        {
            // Becomes false when any write throws; no message is produced, and lines already sent
            // stay in the writer.
            bool fnRet = true;
            try
            {
                // The name is padded to 16 characters. Coordinates use "0.0#########", so at least
                // one decimal always appears: 12 prints "12.0" and 1234.5 prints "1234.5".
                writer.WriteLine("Connection=" + Name.PadRight(16) + "," + XY[0].ToString("0.0#########", CultureInfo.InvariantCulture) + "," + XY[1].ToString("0.0#########", CultureInfo.InvariantCulture));
                writer.WriteLine("Connection Desc=" + Desc);
                // Versions below 500 get a space after the label and another after the count;
                // later versions get neither.
                if (iProgramVersion < 500)
                    writer.WriteLine("Connection Line= " + nLine.ToString("0", CultureInfo.InvariantCulture) + " ");
                else
                    writer.WriteLine("Connection Line=" + nLine.ToString("0", CultureInfo.InvariantCulture));
                // Two points per line, each value 16 characters wide, which is the layout Read
                // expects. For nLine = 3 the first line holds points 0 and 1, and the second holds
                // point 2 only.
                int count = 0;
                while (count < nLine)
                {
                    string s3 = "";
                    int PE = count;
                    while ((PE - count <= 1) && (PE < nLine))
                    {
                        s3 = s3 + HECRAS4p10_File.ValueToString(XLine[PE]).PadLeft(16) + HECRAS4p10_File.ValueToString(YLine[PE]).PadLeft(16);
                        PE++;
                    }
                    writer.WriteLine(s3);
                    count += 2;
                }
                writer.WriteLine("Connection Last Edited Time=" + LastEdited);
                // Same version threshold as Read, so a file written for version 505 or later
                // carries the Near Repeats line that Read will ask for.
                if (iProgramVersion >= 505)
                    writer.WriteLine("Conn Near Repeats=" + NearR.ToString("0", CultureInfo.InvariantCulture));
                // Writes the reach form or the storage area form, as Read recorded it in okRRUp,
                // with names right-padded to 16 characters; the downstream end follows with
                // okRRDn.
                if (okRRUp)
                {
                    writer.WriteLine("Connection Up Reach=" + ReUp.PadRight(16));
                    writer.WriteLine("Connection Up River=" + RiUp.PadRight(16));
                    writer.WriteLine("Connection Up RS=" + RSUp.PadRight(16));
                }
                else
                    writer.WriteLine("Connection Up SA=" + SAUp.PadRight(16));
                if (okRRDn)
                {
                    writer.WriteLine("Connection Dn Reach=" + ReDn.PadRight(16));
                    writer.WriteLine("Connection Dn River=" + RiDn.PadRight(16));
                    writer.WriteLine("Connection Dn RS=" + RSDn.PadRight(16));
                }
                else
                    writer.WriteLine("Connection Dn SA=" + SADn.PadRight(16));                    
                writer.WriteLine("Conn Routing Type= " + RoutingType.ToString("0", CultureInfo.InvariantCulture) + " ");
                string s1 = UseRC_Family ? "True" : "False";
                writer.WriteLine("Conn Use RC Family=" + s1);
                if (iProgramVersion >= 500)
                {
                    s1 = OverFlowMethod2D ? "True" : "False";
                    writer.WriteLine("Conn OverFlow Method 2D=" + s1);
                }

                // "0.####" keeps at most four decimals and drops trailing zeros, so 1.7 prints
                // "1.7" and 3 prints "3"; the weir width goes through ValueToString instead.
                writer.WriteLine("Conn Weir WD=" + HECRAS4p10_File.ValueToString(CW_WD));
                writer.WriteLine("Conn Weir Coef=" + CW_Coef.ToString("0.####", CultureInfo.InvariantCulture));
                // Is Ogee, Design EG and Design HT are left out while they hold the constructor
                // defaults -1, 0 and 0. Read then finds them missing and restores the same
                // defaults.
                if (CW_Is_Ogee != -1)
                    writer.WriteLine("Conn Weir Is Ogee= " + CW_Is_Ogee.ToString("0", CultureInfo.InvariantCulture) + " ");
                if (CW_Design_EG != 0)
                    writer.WriteLine("Conn Weir Design EG=" + CW_Design_EG.ToString("0.####", CultureInfo.InvariantCulture));
                if (CW_Design_HT != 0)
                    writer.WriteLine("Conn Weir Design HT=" + CW_Design_HT.ToString("0.####", CultureInfo.InvariantCulture));
                // Both spill coefficients are always written, even when zero, because Read's
                // optional chain expects them before Simple Spill Elev.
                writer.WriteLine("Conn Simple Spill Pos Coef=" + SimpleSpillPosCoef.ToString("0.####", CultureInfo.InvariantCulture));
                writer.WriteLine("Conn Simple Spill Neg Coef=" + SimpleSpillNegCoef.ToString("0.####", CultureInfo.InvariantCulture));
                if (!float.IsNaN(ConnSimpleSpillElev))  // HECRAS 5.06 only
                    writer.WriteLine("Conn Simple Spill Elev=" + ConnSimpleSpillElev.ToString("0.####", CultureInfo.InvariantCulture));
                // Five pairs per line in 8-character fields, mirroring Read: 7 pairs give one line
                // with pairs 0-4 and one with pairs 5-6.
                writer.WriteLine("Conn Weir SE= " + CW_nStaElev.ToString("0", CultureInfo.InvariantCulture) + " ");
                count = 0;
                while (count < CW_nStaElev)
                {
                    string fileText = "";
                    int count2 = count;
                    while ((count2 - count <= 4) && (count2 < CW_nStaElev))
                    {
                        fileText = fileText + HECRAS4p10_File.ValueToString(CW_StaE[count2]).PadLeft(8) + HECRAS4p10_File.ValueToString(CW_Elev[count2]).PadLeft(8);
                        count2++;
                    }
                    writer.WriteLine(fileText);
                    count += 5;
                }
                // The station lines are written only when either array holds two different values,
                // so with the constructor's [0, 0] in both, nothing is written. Each line prints
                // the stored text, padded to 8 when not empty, then a comma and element 1.
                if ((CW_HW_RS_Sta.Max() != CW_HW_RS_Sta.Min()) || (CW_TW_RS_Sta.Max() != CW_TW_RS_Sta.Min()))
                {
                    string s2;
                    if (CW_HW_RS_StaN.Length > 0) s2 = CW_HW_RS_StaN.PadRight(8); else s2 = CW_HW_RS_StaN;
                    writer.WriteLine("Conn Weir HW RS Station=" + s2 + "," + HECRAS4p10_File.ValueToString(CW_HW_RS_Sta[1]));
                    if (CW_TW_RS_StaN.Length > 0) s2 = CW_TW_RS_StaN.PadRight(8); else s2 = CW_TW_RS_StaN;
                    writer.WriteLine("Conn Weir TW RS Station=" + s2 + "," + HECRAS4p10_File.ValueToString(CW_TW_RS_Sta[1]));
                }
                // For each culvert: the parameter line, the station values, then Bottom n always
                // and the two depth lines only when nonzero. This is the order Read expects after
                // a culvert line.
                for (int i = 0; i < nCW_Culvs; i++)
                {
                    writer.WriteLine("Connection Culv=" + HECRAS4p10_File.ToStringCom(CW_CulvParam[i]));
                    for (int j = 0; j < CW_CulvSta[i].Length; j += 10)
                    {
                        // len is the last index copied, j + 9 or Length - 1, the same convention
                        // as Math1D.Copy(XLine, 0, nLine - 1) in GetM11Branch. Fourteen values
                        // give indexes 0-9 and then 10-13, at most ten per line.
                        int len = ((j + 10 >= CW_CulvSta[i].Length) ? CW_CulvSta[i].Length - 1 : j + 9);
                        float[] ff = Math1D.Copy(CW_CulvSta[i], j, len);
                        HECRAS4p10_File.WriteValuesFx(writer, 8, ff.Length, ff);
                    }
                    writer.WriteLine("Conn Culv Bottom n=" + CW_CulvBottom_n[i].ToString("0.########", CultureInfo.InvariantCulture));
                    if (CW_CulvBottomDepth[i] != 0)
                        writer.WriteLine("Conn Culv Bottom Depth=" + CW_CulvBottomDepth[i].ToString("0.########", CultureInfo.InvariantCulture));
                    if (CW_CulvDepthBlocked[i] != 0)
                        writer.WriteLine("Conn Culv Depth Blocked=" + CW_CulvDepthBlocked[i].ToString("0.########", CultureInfo.InvariantCulture));
                }
                // For each gate: the fixed header line that Read matches in full, the parameter
                // line, then the openings.
                for (int i = 0; i < nGates; i++)
                {
                    writer.WriteLine("Conn Gate Name Wd,H,Inv,GCoef,Exp_T,Exp_O,Exp_H,Type,WCoef,Is_Ogee,SpillHt,DesHd,#Openings");
                    
                    writer.WriteLine(HECRAS4p10_File.ToStringCom(GateParam[i]));
                    for (int j = 0; j < GateOpeningsSta[i].Length; j += 10)
                    {
                        string s2 = "";
                        int PE = j;
                        // PE - j <= 9 stops after ten values or at the end of the array; for 15
                        // openings this writes 10 and then 5.
                        while ((PE - j <= 9) && (PE < GateOpeningsSta[i].Length))
                        {
                            s2 = s2 + HECRAS4p10_File.ValueToString((GateOpeningsSta[i])[PE]).PadLeft(8);
                            PE++;
                        }
                        writer.WriteLine(s2);
                    }
                }
                // The HTab limits come last and only when nonzero; Read's trailing loop accepts
                // them there as well.
                if (C_HTab_HWMax != 0)
                    writer.WriteLine("Conn HTab HWMax=" + C_HTab_HWMax.ToString("0.########", CultureInfo.InvariantCulture));
                if (C_HTab_TWMax != 0)
                    writer.WriteLine("Conn HTab TWMax=" + C_HTab_TWMax.ToString("0.########", CultureInfo.InvariantCulture));
                if (C_HTab_MaxFlow != 0)
                    writer.WriteLine("Conn HTab MaxFlow=" + C_HTab_MaxFlow.ToString("0.########", CultureInfo.InvariantCulture));
                // A blank line closes the record; Flush pushes it to the stream before the method
                // returns.
                writer.WriteLine();
                writer.Flush();
            }
            catch
            {
                fnRet = false;
            }
            return fnRet;
        }

        /// <summary>
        /// Creates Mike11 Branchfrom  Connection info
        /// Converts the connection polyline to a domain coordinate straight line-segment branch
        /// If the connection polyline was not visible, creayes a default centered on the display window. 
        /// </summary>
        /// <param name="branchName"></param> given Mike11 branch name (with suffixes that make it unique)
        /// <param name="topoId0"></param> given Mike11 branch central topologyID  (with suffixes that make it unique)
        /// <param name="fXY"></param> x y scale factor, thismust be fScale to get the line in domian coorinates. 
        /// <param name="fElev"></param>   elev scale factor
        /// <param name="dDec"></param>   deci
        /// <param name="viewingRectangle"></param> left, right, top, bottom
        /// <param name="fy"></param> y scale factor must be fscale again
        /// <param name="SA"></param> may be null                
        public void GetM11Branch(string branchName, string topoId0, double fXY, float fElev, int dDec, double[] viewingRectangle, double fy, HECRAS4p10_StorArea[] SA, int nSA)
        {
            // The branch is always a straight two-point segment of nominal length 2, with
            // chainages 0 and 2 and its centre recorded at 1; only the centre and direction depend
            // on the connection data.
            double defLen = 2;
            Br = new MIKE11_Branch();
            Br.Name = branchName;
            Br.TopoId = topoId0;
            Br.nP = 2;
            Br.Px = new double[Br.nP];
            Br.Py = new double[Br.nP];
            Br.PokUserDefined = new bool[2] { true, true };
            Br.PChainage = new double[2] { 0, defLen };
            ChainageStr = defLen / 2;
            double jDist = defLen / 2;
            double dx = jDist;
            double dy = jDist;
            double mX;
            double mY;
            double ang12 = 0;
            // With a line, its points set the centre, and with two or more points they also set
            // the direction. Both arrays are first replaced by copies of their first nLine values,
            // so the averages use exactly those points.
            if (nLine > 0)  
            {
                XLine = Math1D.Copy(XLine, 0, nLine - 1);
                YLine = Math1D.Copy(YLine, 0, nLine - 1);
                if (nLine > 1)
                {
                    // A LineL built from the points supplies aX and aY, and Atan2(aX, -aY) is
                    // taken as the branch angle.
                    PointL[] mPts = PointL1D.GetPointLArray(XLine, YLine);
                    LineL CutLn = new LineL(mPts);
                    ang12 = Math.Atan2(CutLn.aX, -CutLn.aY);
                    // Angles above pi/2 are turned by -pi. The segment is symmetric about its
                    // centre, so this only swaps its ends: 3pi/4 becomes -pi/4, cos and sin both
                    // change sign, and Px[0] and Px[1] exchange.
                    if (ang12 > Math.PI / 2) ang12 = ang12 - Math.PI;
                }
                // The centre is the mean of the line points, scaled by fXY.
                mX = XLine.Average() * fXY;
                mY = YLine.Average() * fXY;
            }
            else
            {
                // Without a line, XY is used only when both coordinates are positive; otherwise
                // the centre comes from the viewing rectangle.
                if ( (XY[0] > 0) && (XY[1] > 0))
                {
                    mX = XY[0] * fXY;
                    mY = XY[1] * fXY;
                }
                else  // no point in display, no line
                {
                    // With rectangle left 0, right 100, top 80, bottom 20, fy = 0.1 and fXY = 1:
                    // dely = 60 * 0.1 = 6, mX = 50, and mY = 50 + 6 = 56. The centre is thus
                    // shifted from the rectangle middle by fy times its height.
                    double dely = (viewingRectangle[2] - viewingRectangle[3]) * fy;
                    mX = ((viewingRectangle[1] + viewingRectangle[0]) / 2) * fXY;
                    mY = (((viewingRectangle[2] + viewingRectangle[3]) / 2) + dely) * fXY;                    
                    // create an artificial line from connection "empty" location :
                }
            }
            // dx and dy start at 1, so the ends lie one unit on each side of the centre along
            // ang12, and this offset is not scaled by fXY. With ang12 = 0 (one point, or no line)
            // the branch runs horizontally from mX - 1 to mX + 1 at height mY.
            dx = dx * Math.Cos(ang12);
            dy = dy * Math.Sin(ang12);
            Br.Px[0] = mX - dx;
            Br.Px[1] = mX + dx;
            Br.Py[0] = mY - dy;
            Br.Py[1] = mY + dy;
            // + 2 XSs
            int n = HECRAS4p10_StorArea.GetKSA(SAUp, SA, nSA);
            if (n != -1)
                if (SA[n].Br != null)
                {
                    // The upstream end joins the storage area branch at its last chainage point.
                    // The area's cross section is copied to chainage 0 of this branch, and the
                    // area branch name appended to the id keeps the copy apart from the area's own
                    // section.
                    Br.OkConnUp = true;
                    Br.BranchNameConnUp = SA[n].Br.Name;
                    Br.BranchChainConnUp = SA[n].Br.PChainage[SA[n].Br.nP - 1];
                    XsUp = SA[n].Xs.Copy();
                    XsUp.BranchName = Br.Name;
                    XsUp.Chainage = Br.PChainage[0];
                    XsUp.XsId = XsUp.XsId + "_" + Br.BranchNameConnUp;
                }
            // The downstream end mirrors this: the join is at the area branch's first chainage
            // point, and the copied section sits at this branch's last chainage, 2.
            n = HECRAS4p10_StorArea.GetKSA(SADn, SA, nSA);
            if (n != -1)
                if (SA[n].Br != null)
                {
                    Br.OkConnDn = true;
                    Br.BranchNameConnDn = SA[n].Br.Name;
                    Br.BranchChainConnDn = SA[n].Br.PChainage[0];
                    XsDn = SA[n].Xs.Copy();
                    XsDn.BranchName = Br.Name;
                    XsDn.Chainage = Br.PChainage[Br.nP - 1];
                    XsDn.XsId = XsDn.XsId + "_" + Br.BranchNameConnDn;
                }
        }

        /// <summary>
        /// Uses the ConnStaE / ConnElev of this connection
        /// stoing the flatter reagion of the weir in WeirLevel and corresponding width in WeirWidth:
        /// </summary>
        /// <param name="tol"></param> length tolerance for "flatter" e.g. 0.3 for dist=1.2 => max level range where level=at both end points
        public void GetWeirLevelWidth(float tol)  
        {
            // Delegates to HECRAS4p10_Xsection.GetLevelWidthFromProfile with the weir table that
            // Read filled; both outputs are replaced on each call, and before Read runs CW_StaE
            // and CW_Elev are null.
            HECRAS4p10_Xsection.GetLevelWidthFromProfile(CW_StaE, CW_Elev, CW_nStaElev, tol,  out WeirLevel, out WeirWidth);
        }

        /// <summary>
        /// Parse HW connection 'Gate' parameter string. As such as "Gate1              ,4   ,-100  ,0.8   ,0.2   ,0.7   ,0.7   ,0   ,3   ,-1  ,0   ,0   ,10" 
        /// </summary>
        /// <returns></returns> "" or message test
        public static string ParseGateParam(string[] gateParam, out string gateName, out float rectW, out float rectH, out float invElev, out float gCoef, out float expT, out float expO, out float expH, out int gType,
                                out float wCoef, out int isOgee, out float spillHt, out float desHd, out int nOpenings, out float TH, out float SOCoef) // '{ "Gate1       ", "10  ", "5    ", "0.8 ", "0.2 ", "0.7 ", "0.7 ", "0   ", "3    ", "-1 ", "0    ", "0   ", "1 " };
        {
            // Every field is tried even after an earlier failure, and each failed field adds one
            // message line, so the caller gets all problems at once. Indexes follow the gate
            // header columns, from name at 0 to #Openings at 13, with TH at 14 and SOCoef at 15,
            // so the array must hold at least 16 elements.
            string fnRet = "";  
            // Trim removes the padding that follows the name in the fixed-width file.
            gateName = gateParam[0].Trim();
            bool fOk = Math0D.TryParse(gateParam[1],  1, out rectW);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  Width= '" + gateParam[1] + "' not parsed.";
            fOk = Math0D.TryParse(gateParam[2], 2, out rectH);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  Height= '" + gateParam[2] + "' not parsed.";
            fOk = Math0D.TryParse(gateParam[3], 0, out invElev);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  Invert Elevation= '" + gateParam[3] + "' not parsed.";
            fOk = Math0D.TryParse(gateParam[4], 0.8f, out gCoef);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  GCoef= '" + gateParam[4] + "' not parsed.";
            fOk = Math0D.TryParse(gateParam[5], 0.2f, out expT);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  Exp_T= '" + gateParam[5] + "' not parsed.";
            fOk = Math0D.TryParse(gateParam[6], 0.7f, out expO);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  Exp_O= '" + gateParam[6] + "' not parsed.";
            fOk = Math0D.TryParse(gateParam[7], 0.7f, out expH);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  Exp_H= '" + gateParam[7] + "' not parsed.";
            // Integer fields get their fallback assigned here when parsing fails: gate type 0, Is
            // Ogee -1, openings 1. Float fields instead hand a value to Math0D.TryParse, such as 1
            // for width, 2 for height and 0.8 for GCoef.
            fOk = int.TryParse(gateParam[8], out gType);
            if (!fOk)
            { gType = 0; fnRet = fnRet + Environment.NewLine + "  Gate type= '" + gateParam[8] + "' not parsed."; }
            fOk = Math0D.TryParse(gateParam[9], 3.0f, out wCoef);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  WCoef= '" + gateParam[9] + "' not parsed.";
            fOk = int.TryParse(gateParam[10], out isOgee);
            if (!fOk)
            { isOgee = -1; fnRet = fnRet + Environment.NewLine + "  Is_Ogee= '" + gateParam[10] + "' not parsed."; }
            fOk = Math0D.TryParse(gateParam[11], 0, out spillHt);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  SpillHt= '" + gateParam[11] + "' not parsed.";
            fOk = Math0D.TryParse(gateParam[12], 0, out desHd);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  DesHd= '" + gateParam[12] + "' not parsed.";
            fOk = int.TryParse(gateParam[13], out nOpenings);
            if (!fOk)
            { nOpenings = 1; fnRet = fnRet + Environment.NewLine + "  nOpenings= '" + gateParam[13] + "' not parsed."; }
            fOk = Math0D.TryParse(gateParam[14], 0,  out TH);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  TH= '" + gateParam[14] + "' not parsed.";
            fOk = Math0D.TryParse(gateParam[15], 0.8f, out SOCoef);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  SOCoef= '" + gateParam[15] + "' not parsed.";
            return fnRet;
        }

        static public string ParseCulvertParam(string[] culvertParam, out int shapeType, out float rectH, out float rectW 
            , out float len, out float nManning, out float inLossCoeff, out float outLossCoeff, out int chartNo, out int scaleNo
            , out float elevUp, out float elevDn, out int nBarrels, out string culvertName)
        {
            // Follows the same pattern as ParseGateParam over thirteen elements, 0 to 12, with the
            // name last; every field is tried, and each failure adds one message line.
            string fnRet = "";
            // Shape type falls back to 1 when it is not an integer; it is parsed first because the
            // span check below depends on it.
            bool fOk = int.TryParse(culvertParam[0], out shapeType);
            if (!fOk)
            { shapeType = 1; fnRet = fnRet + Environment.NewLine + "  Shape type= '" + culvertParam[0] + "' not parsed."; }
            fOk = Math0D.TryParse(culvertParam[1],  1, out rectH);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  Rise/Diameter= '" + culvertParam[1] + "' not parsed.";
            // The rise value just parsed is handed over for the span, so a blank span passes rectH
            // along, and only shape 2 reports the failure.
            fOk = Math0D.TryParse(culvertParam[2], rectH, out rectW);
            if (!fOk) // It's allowed to give nothing for circular culvert
                if (shapeType == 2) // box culvert
                    fnRet = fnRet + Environment.NewLine + "  Span= '" + culvertParam[2] + "' not parsed.";
            fOk = Math0D.TryParse(culvertParam[3], 10, out len);
            if (!fOk) 
                fnRet = fnRet + Environment.NewLine + "  Length= '" + culvertParam[3] + "' not parsed.";
            fOk = Math0D.TryParse(culvertParam[4], 0.010f, out nManning);
            if (!fOk)
                fnRet = fnRet + Environment.NewLine + "  Manning's n for Top= '" + culvertParam[4] + "' not parsed.";
            fOk = Math0D.TryParse(culvertParam[5], 0.1f, out inLossCoeff);
            if (!fOk) 
                fnRet = fnRet + Environment.NewLine + " Entrance Loss Coeff.= '" + culvertParam[5] + "' not parsed.";
            fOk = Math0D.TryParse(culvertParam[6], 0.1f, out outLossCoeff);
            if (!fOk) fnRet = fnRet + Environment.NewLine + " Exit Loss Coeff.= '" + culvertParam[6] + "' not parsed.";
            // Integer fallbacks are assigned here on failure: chart 8, scale 1 and, below, barrels
            // 1.
            fOk = int.TryParse(culvertParam[7], out chartNo);
            if (!fOk)
            {
                chartNo = 8; fnRet = fnRet + Environment.NewLine + "  Chart #= '" + culvertParam[7] + "' not parsed.";
            }
            fOk = int.TryParse(culvertParam[8], out scaleNo);
            if (!fOk)
            { scaleNo = 1; fnRet = fnRet + Environment.NewLine + "  Scale #= '" + culvertParam[8] + "' not parsed."; }
            fOk = Math0D.TryParse(culvertParam[9],  0, out elevUp);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  Upstream Invert Elevation= '" + culvertParam[9] + "' not parsed.";
            fOk = Math0D.TryParse(culvertParam[10],  0, out elevDn);
            if (!fOk) fnRet = fnRet + Environment.NewLine + "  Downstream Invert Elevation= '" + culvertParam[10] + "' not parsed.";
            // Element 11 is read here as the number of barrels, while Read doubles the same
            // element to size the culvert's station list.
            fOk = int.TryParse(culvertParam[11], out nBarrels);
            if (!fOk)
            {
                nBarrels = 1; fnRet = fnRet + Environment.NewLine + "  Number of Barrels= '" + culvertParam[11] + "' not parsed.";
            }
            // The name is element 12 and is only trimmed, so it never adds a message.
            culvertName = culvertParam[12].Trim();
            return fnRet;
        }
    }
}
