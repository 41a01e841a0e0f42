/*
 * Holds one inline structure record: a weir station/elevation profile, twelve weir parameters,
 * gate groups with their opening stations, culverts with their stations and optional bottom
 * values, a flap-gate count, and the indices and chainage that place it in a network. Read parses
 * the labelled lines of the record from a text stream after the caller has parsed the header line,
 * and Write emits the same labelled layout in the same order. The two ImportFromMIKE11 overloads
 * fill the profile and append gates from MIKE11_Weir and MIKE11_ControlStructure data, scaling
 * lengths by fElev. nGates and nIWCulvs act as counters into fixed 20-slot arrays, and every
 * method that adds or walks gates or culverts relies on them.
 */
using System.IO;
using System.Globalization;

namespace EvnoMex
{
    public class HECRAS4p10_InStruct
    {
        /// <summary>
        /// GetIndexUpM11chain compares element 0 with a river name, so element 0 must hold the
        /// river this record belongs to.
        /// </summary>
        public string[] RiverReachNames;
        public float fStation;   // = RM
        /// <summary>
        /// Write emits this string, not fStation, padded to 8 characters, so the station text read
        /// in is what gets written back.
        /// </summary>
        public string sStation;   // = String representation of RiverMile
        public string NodeName;
        public string NodePhoto;
        public string Desc;
        public string LastEdited;
        public float IwPilotFlow;

        /// <summary>
        /// Count of station/elevation pairs; Write loops up to this count over StaE and Elev, so it
        /// must not exceed their length.
        /// </summary>
        public int nStaElev;
        public float[] StaE;
        public float[] Elev;
        /// <summary>
        /// Twelve values written after the header "IW
        /// Dist,WD,Coef,Skew,MaxSub,Min_El,Is_Ogee,SpillHt,DesHd", so index 1 is WD, index 2 is
        /// Coef and index 4 is MaxSub.
        /// </summary>
        public float[] WeirParam;
        public int nGates;
        /// <summary>
        /// Raw string fields per gate, in the order ParseGateParam decodes them; index 1 is the
        /// opening width and index 13 the number of openings.
        /// </summary>
        public string[][] GateParam;
        /// <summary>
        /// One station per gate opening; row ig has as many entries as GateParam[ig][13] states.
        /// </summary>
        public float[][] GateOpeningsSta;
        public int nIWCulvs;
        /// <summary>
        /// Raw string fields per culvert; index 11 is a count whose double gives the number of
        /// floats in the matching IWCulvSta row.
        /// </summary>
        public string[][] IWCulvParam;
        public float[][] IWCulvSta;
        public float[] IWCulvBottom_n;
        /// <summary>
        /// NaN marks an absent value; Write only emits values greater than zero, and NaN fails that
        /// test, so absent entries produce no line.
        /// </summary>
        public float[] IWCulvBottom_Depth;
        public float[] IWCulvBottom_Blocked;
        /// <summary>
        /// Only read and written when iProgramVersion is at least 420.
        /// </summary>
        public int nFlapGates;

        public int kRiverReaches;
        public int kXsectionUp;
        /// <summary>
        /// Starts at -1 and nothing here changes it.
        /// </summary>
        public int kXsectionDn;
        /// <summary>
        /// NaN until set from outside; GetIndexUpM11chain matches records against it.
        /// </summary>
        public double Chainage;
        public double ChainageFromGIS_CutLine;
        public float[] DeckLevel;  // Values are deduced from Weir Profile, if any
        /// <summary>
        /// Filled together with DeckLevel by GetDeckLevelWidth; null until then.
        /// </summary>
        public float[] DeckWidth;


        public HECRAS4p10_InStruct(string[] riverReachNames0, int kRiverReaches0, int kXsections0)
        {
            RiverReachNames = riverReachNames0;
            fStation = 0f;
            sStation = "";
            NodeName = "";
            NodePhoto = "";
            Desc = "";
            LastEdited = "";
            IwPilotFlow = 0f;
            nStaElev = 0;
            StaE = null;
            Elev = null;
            // Defaults: Coef (index 2) is 2.6 and MaxSub (index 4) is 0.95, and ImportFromMIKE11
            // for a weir can overwrite Coef.
            WeirParam = new float[12];
            WeirParam[2] = 2.6f;
            WeirParam[4] = 0.95f;
            nGates = 0;
            // Fixed capacity of 20 gates and 20 culverts; Read and both imports store into the
            // slot given by the current count.
            GateParam = new string[20][];
            GateOpeningsSta = new float[20][];
            nIWCulvs = 0;
            IWCulvParam = new string[20][];
            IWCulvSta = new float[20][];
            IWCulvBottom_n = new float[20];
            // NaN marks a bottom depth or blocked depth not given, which Read leaves in place when
            // the optional line is missing.
            IWCulvBottom_Depth = Math1D.Uniform(20, float.NaN);
            IWCulvBottom_Blocked = Math1D.Uniform(20, float.NaN);
            nFlapGates = 0;
            kRiverReaches = kRiverReaches0;
            kXsectionUp = kXsections0;
            kXsectionDn = -1;
            Chainage = double.NaN;
            ChainageFromGIS_CutLine = double.NaN;
            DeckLevel = null;
            DeckWidth = null;
        }


        /// <summary>
        /// The caller must already have parsed the record's header line into sValues and fValues,
        /// with the station at index 1. Returns an empty string on success, otherwise the helper's
        /// message, or the exception text when anything throws. prevLine and bLinePrevious carry a
        /// line that has been read but not consumed, so that the next helper call starts from it.
        /// </summary>
        public string Read(StreamReader reader, string[] sValues, float[] fValues, ref long bytesCount, int iProgramVersion)
        {
            string msg = "";
            this.fStation = fValues[1];
            this.sStation = sValues[1];

            int[] ia;
            string label = "InStruct at Station=" + this.sStation;
            string line;
            string prevLine = "";
            bool bLinePrevious = false;

            try
            {
                //  Optional entries at beginning of InStruct
                string[] str = { "Node Photo", "BEGIN DESCRIPTION:", "Node Name", "Node Last Edited Time" };
                // The returned flags tell which of the four labels the next line starts with. The
                // optional entries are checked in this fixed order after each read, so one that
                // appears out of this order is not taken.
                bool[] bFields = HECRAS4p10_File.ReadStringAfterEq(reader, str, out line, ref prevLine, ref bLinePrevious, ref bytesCount);

                if (bFields[0])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, label, str[0] + "=", ref line, bFields[0], ref prevLine, ref bLinePrevious,
                       1, out sValues, ref msg, ref bytesCount)) { return msg; }
                    this.NodePhoto = sValues[0];
                    bFields = HECRAS4p10_File.ReadStringAfterEq(reader, str, out line, ref prevLine, ref bLinePrevious, ref bytesCount);
                }
                if (bFields[1])
                {
                    // The description is read raw, line by line, until END DESCRIPTION: in any
                    // letter case, and the lines are joined with the platform newline.
                    prevLine = reader.ReadLine();
                    while (!prevLine.Equals("END DESCRIPTION:", System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (this.Desc.Length > 0) this.Desc += System.Environment.NewLine;
                        this.Desc += prevLine;
                        prevLine = reader.ReadLine();
                    }
                    // The END line has been consumed, so no held line remains for the next lookup.
                    bLinePrevious = false;
                    bFields = HECRAS4p10_File.ReadStringAfterEq(reader, str, out line, ref prevLine, ref bLinePrevious, ref bytesCount);
                }
                if (bFields[2])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, label, str[2] + "=", ref line, bFields[2], ref prevLine, ref bLinePrevious,
                        1, out sValues, ref msg, ref bytesCount))
                    { return msg; }
                    this.NodeName = sValues[0];
                    bFields = HECRAS4p10_File.ReadStringAfterEq(reader, str, out line, ref prevLine, ref bLinePrevious, ref bytesCount);
                }
                if (bFields[3])
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, label, str[3] + "=", ref line, bFields[3], ref prevLine, ref bLinePrevious,
                        1, out sValues, ref msg, ref bytesCount))
                    { return msg; }
                    this.LastEdited = sValues[0];
                }

                // The pilot flow line is required, and a failed read ends parsing with the
                // helper's message.
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, label, "IW Pilot Flow=", ref line, false, ref prevLine, ref bLinePrevious,
                       1, out sValues, out fValues, ref msg, ref bytesCount)) { return msg; }
                this.IwPilotFlow = fValues[0];

                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, label, "#Inline Weir SE=", ref line, false, ref prevLine, ref bLinePrevious,
                       1, out sValues, out ia, ref msg, ref bytesCount)) { return msg; }
                this.nStaElev = ia[0];

                this.StaE = new float[this.nStaElev];
                this.Elev = new float[this.nStaElev];
                // Each profile line holds five station/elevation pairs in 8-character fields, so
                // it has 10 values. When only a partial line is left, n5 shrinks to twice the
                // remaining pairs; for example, with nStaElev=12 the reads take 10, 10 and then
                // (12-10)*2=4 values.
                int n5 = 10;
                for (int ist = 0; ist < this.nStaElev; ist += 5)
                {
                    if (ist + 4 >= this.nStaElev) n5 = (this.nStaElev - ist) * 2;
                    HECRAS4p10_File.ReadValuesFx(reader, label, 8, n5, ref bLinePrevious, out sValues, out fValues, ref msg, ref bytesCount);
                    int i0 = ist;
                    for (int k = 0; k < n5; k += 2)
                    {
                        this.StaE[i0] = fValues[k];
                        this.Elev[i0] = fValues[k + 1];
                        i0++;
                    }
                }

                // The line read here is the column header that Write puts before the weir values,
                // and the values line follows it.
                prevLine = reader.ReadLine();
                if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, label, "", ref line, false, ref prevLine, ref bLinePrevious,
                       this.WeirParam.Length, out sValues, out this.WeirParam, ref msg, ref bytesCount)) { return msg; }


                bool bGate = true;
                while (bGate)
                {
                    prevLine = reader.ReadLine();
                    // Each gate group starts with this exact header in any letter case. The first
                    // line that does not match is kept, with bLinePrevious set, so the culvert
                    // search below starts from it.
                    bGate = prevLine.Equals("IW Gate Name Wd,H,Inv,GCoef,Exp_T,Exp_O,Exp_H,Type,WCoef,Is_Ogee,SpillHt,DesHd,#Openings", System.StringComparison.OrdinalIgnoreCase);
                    if (bGate)
                    {
                        this.GateParam[this.nGates] = new string[23];
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, label, "", ref line, false, ref prevLine, ref bLinePrevious,
                            this.GateParam[this.nGates].Length, out this.GateParam[this.nGates], ref msg, ref bytesCount)) { return msg; }
                        // Index 13 holds the opening count, which sizes the station row. int.Parse
                        // throws on a non-number, and the catch below turns that into the returned
                        // message.
                        int noOpen = int.Parse(this.GateParam[this.nGates][13]);

                        this.GateOpeningsSta[this.nGates] = new float[noOpen];
                        n5 = 10;
                        for (int ist = 0; ist < noOpen; ist += n5)
                        {
                            // Openings are read ten per line, and the last chunk is cut to the
                            // remainder; for example, 23 openings are read as 10, 10 and 3.
                            if (ist + n5 - 1 >= noOpen) n5 = noOpen - ist;
                            HECRAS4p10_File.ReadValuesFx(reader, label, 8, n5, ref bLinePrevious, out sValues, out fValues, ref msg, ref bytesCount);
                            int i0 = ist;

                            for (int k = 0; k < n5; k++)
                            {
                                this.GateOpeningsSta[this.nGates][i0] = fValues[k];
                                i0++;
                            }
                        }
                        this.nGates++;
                    }
                    else
                        bLinePrevious = true;
                }

                str = new string[] { "IW Culv" };
                bGate = true;
                while (bGate)
                {
                    bFields = HECRAS4p10_File.ReadStringAfterEq(reader, str, out line, ref prevLine, ref bLinePrevious, ref bytesCount);
                    if (bFields[0])
                    {
                        this.IWCulvParam[this.nIWCulvs] = new string[15];
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, label, str[0] + "=", ref line, bFields[0], ref prevLine, ref bLinePrevious,
                           this.IWCulvParam[this.nIWCulvs].Length, out this.IWCulvParam[this.nIWCulvs], ref msg, ref bytesCount))
                        { return msg; }

                        // The count at index 11 is doubled, so 6 gives 12 floats read as 10 and
                        // then 2.
                        int noOpen = int.Parse(this.IWCulvParam[this.nIWCulvs][11]) * 2;
                        this.IWCulvSta[this.nIWCulvs] = new float[noOpen];
                        n5 = 10;
                        for (int ist = 0; ist < noOpen; ist += n5)
                        {
                            if (ist + n5 - 1 >= noOpen) n5 = noOpen - ist;
                            if (!HECRAS4p10_File.ReadValuesFx(reader, label, 8, n5, ref bLinePrevious, out sValues, out fValues, ref msg, ref bytesCount)) { return msg; }
                            int i0 = ist;

                            for (int k = 0; k < n5; k++)
                            {
                                this.IWCulvSta[this.nIWCulvs][i0] = fValues[k];
                                i0++;
                            }
                        }
                        // The bottom n line is required for every culvert, while the depth and
                        // blocked lines that follow are optional, in that order, and stay NaN when
                        // absent.
                        if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, label, "IW Culv Bottom n=", ref line, false, ref prevLine, ref bLinePrevious,
                           1, out sValues, out fValues, ref msg, ref bytesCount)) { return msg; }
                        this.IWCulvBottom_n[this.nIWCulvs] = fValues[0];
                        string[] str2 = new string[] { "IW Culv Bottom Depth", "IW Culv Depth Blocked" };
                        bool[] bFields2 = HECRAS4p10_File.ReadStringAfterEq(reader, str2, out line, ref prevLine, ref bLinePrevious, ref bytesCount);
                        if (bFields2[0])
                        {
                            if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, label, str2[0] + "=", ref line, bFields2[0], ref prevLine, ref bLinePrevious,
                            1, out sValues, out fValues, ref msg, ref bytesCount))
                            {
                                return msg;
                            }
                            this.IWCulvBottom_Depth[this.nIWCulvs] = fValues[0];
                            bFields2 = HECRAS4p10_File.ReadStringAfterEq(reader, str2, out line, ref prevLine, ref bLinePrevious, ref bytesCount);
                        }
                        if (bFields2[1])
                        {
                            if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, label, str2[1] + "=", ref line, bFields2[1], ref prevLine, ref bLinePrevious,
                            1, out sValues, out fValues, ref msg, ref bytesCount))
                            {
                                return msg;
                            }
                            this.IWCulvBottom_Blocked[this.nIWCulvs] = fValues[0];
                        }
                        this.nIWCulvs++;
                    }
                    else
                    {
                        // The culvert loop ends on the first line not labelled IW Culv, and that
                        // line stays with the helpers for the next lookup.
                        bGate = false;
                    }
                }

                // Flap gates exist only in files of version 420 or later, and Write uses the same
                // test.
                if (iProgramVersion >= 420)
                {
                    if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, label, "Inline Weir Flap Gates=", ref line, false, ref prevLine, ref bLinePrevious,
                       1, out sValues, out ia, ref msg, ref bytesCount)) { return msg; }
                    this.nFlapGates = ia[0];
                }
            }
            catch (System.Exception ex)
            {
                // Fields parsed before the failure keep their values, so a partly filled record
                // comes back along with the message.
                msg = msg + System.Environment.NewLine + "  Error while reading the file. " + ex.Message + " => InStruct parameters not read completely.";
            }

            return msg;
        }


        /// <summary>
        /// Returns false if any write throws and gives no detail; the record is written in the
        /// order that Read expects.
        /// </summary>
        public bool Write(StreamWriter writer, int iProgramVersion)
        {
            bool bOk = true;

            try
            {
                // Header line with type code 5 and the station padded to 8 characters.
                writer.WriteLine("Type RM Length L Ch R = 5 ," + sStation.PadRight(8) + ",,,");
                //  Optional entries at beginning of InStruct
                if (this.NodePhoto.Length > 0)
                    writer.WriteLine("Node Photo=" + this.NodePhoto);
                if (this.Desc.Length > 0)
                {
                    writer.WriteLine("BEGIN DESCRIPTION:");
                    writer.WriteLine(Desc);
                    writer.WriteLine("END DESCRIPTION:");
                }
                if (this.NodeName.Length > 0)
                    writer.WriteLine("Node Name=" + this.NodeName);
                // Unlike photo, description and name, this line is always written, even when
                // empty.
                writer.WriteLine("Node Last Edited Time=" + this.LastEdited);

                writer.WriteLine("IW Pilot Flow=" + this.IwPilotFlow.ToString("0.####", CultureInfo.InvariantCulture));
                writer.WriteLine("#Inline Weir SE= " + this.nStaElev.ToString("0", CultureInfo.InvariantCulture) + " ");
                // Five pairs go on each line, as Read expects. Zero is formatted directly as "0"
                // right-aligned in 8 characters, and other values go through Math0D.ToStringPad
                // with a field width of 8.
                for (int i = 0; i < this.nStaElev; i += 5)
                {
                    string line = "";
                    for (int k = i; k - i <= 4 && k < this.nStaElev; k++)
                    {
                        if (this.StaE[k] == 0) line += this.StaE[k].ToString("0.######", CultureInfo.InvariantCulture).PadLeft(8);
                        else line += Math0D.ToStringPad(this.StaE[k], 6, 0, 8, true);
                        if (this.Elev[k] == 0) line += this.Elev[k].ToString("0.######", CultureInfo.InvariantCulture).PadLeft(8);
                        else line += Math0D.ToStringPad(this.Elev[k], 6, 0, 8, true);
                    }
                    writer.WriteLine(line);
                }
                writer.WriteLine("IW Dist,WD,Coef,Skew,MaxSub,Min_El,Is_Ogee,SpillHt,DesHd");
                writer.WriteLine(HECRAS4p10_File.ToStringCom(WeirParam));

                for (int ig = 0; ig < this.nGates; ig++)
                {
                    writer.WriteLine("IW Gate Name Wd,H,Inv,GCoef,Exp_T,Exp_O,Exp_H,Type,WCoef,Is_Ogee,SpillHt,DesHd,#Openings");
                    writer.WriteLine(HECRAS4p10_File.ToStringCom(this.GateParam[ig]));
                    // Ten opening stations go on each line, matching the chunking in Read.
                    for (int i0 = 0; i0 < this.GateOpeningsSta[ig].Length; i0 += 10)
                    {
                        string line = "";
                        for (int i = i0; (i - i0) <= 9 && i < this.GateOpeningsSta[ig].Length; i++)
                        {
                            if (this.GateOpeningsSta[ig][i] == 0) line += this.GateOpeningsSta[ig][i].ToString("0.######", CultureInfo.InvariantCulture).PadLeft(8);
                            else line += Math0D.ToStringPad(this.GateOpeningsSta[ig][i], 6, 0, 8, true);
                        }
                        writer.WriteLine(line);
                    }
                }

                for (int ic = 0; ic < this.nIWCulvs; ic++)
                {
                    writer.WriteLine("IW Culv=" + HECRAS4p10_File.ToStringCom(this.IWCulvParam[ic]));
                    for (int i = 0; i < this.IWCulvSta[ic].Length; i += 10)
                    {
                        // iend is the last index of the chunk; for 12 values it is 9 and then 11,
                        // giving lines of 10 and 2 values.
                        int iend = (i + 9 < this.IWCulvSta[ic].Length ? i + 9 : this.IWCulvSta[ic].Length - 1);
                        float[] f1 = Math1D.Copy(this.IWCulvSta[ic], i, iend);
                        HECRAS4p10_File.WriteValuesFx(writer, 8, f1.Length, f1);
                    }
                    writer.WriteLine("IW Culv Bottom n=" + this.IWCulvBottom_n[ic].ToString("0.########", CultureInfo.InvariantCulture));
                    // Zero, negative and NaN values are all skipped, so Read will leave NaN for
                    // them on the next load.
                    if (this.IWCulvBottom_Depth[ic] > 0.0f)
                        writer.WriteLine("IW Culv Bottom Depth=" + this.IWCulvBottom_Depth[ic].ToString("0.########", CultureInfo.InvariantCulture));
                    if (this.IWCulvBottom_Blocked[ic] > 0.0f)
                        writer.WriteLine("IW Culv Depth Blocked=" + this.IWCulvBottom_Blocked[ic].ToString("0.########", CultureInfo.InvariantCulture));
                }

                if (iProgramVersion >= 420)
                {
                    writer.WriteLine("Inline Weir Flap Gates= " + this.nFlapGates.ToString("0", CultureInfo.InvariantCulture) + " ");
                }
                // A blank line closes the record, and Flush pushes the buffered text to the
                // stream.
                writer.WriteLine();
                writer.Flush();
            }
            catch
            {
                bOk = false;
            }

            return bOk;
        }


        /// <summary>
        /// Decodes the first 16 raw gate fields into typed values. Each field that fails to parse
        /// adds a line to the returned message but does not stop the others. Float fields pass a
        /// fallback to Math0D.TryParse, for example 0.6 for GCoef. The integer fields set explicit
        /// fallbacks: type 0, Is_Ogee -1 and one opening. An empty return means every field parsed.
        /// </summary>
        public static string ParseGateParam(string[] gateParam, out string gateName, out float rectW, out float rectH, out float invElev, out float gCoef,
            out float expT, out float expO, out float expH, out int gType, out float wCoef, out int isOgee, out float spillHt, out float desHd, out int nOpenings,
            out float TH, out float SOCoef)
        {
            string msg = "";
            gateName = gateParam[0].Trim();
            if (!Math0D.TryParse(gateParam[1], 1.0f, out rectW)) { msg += System.Environment.NewLine + "  Width= '" + gateParam[1] + "' not parsed."; }
            if (!Math0D.TryParse(gateParam[2], 1.0f, out rectH)) { msg += System.Environment.NewLine + "  Height= '" + gateParam[2] + "' not parsed."; }
            if (!Math0D.TryParse(gateParam[3], 0.0f, out invElev)) { msg += System.Environment.NewLine + "  Invert Elevation= '" + gateParam[3] + "' not parsed."; ; }
            if (!Math0D.TryParse(gateParam[4], 0.6f, out gCoef)) { msg += System.Environment.NewLine + "  GCoef= '" + gateParam[4] + "' not parsed."; }
            if (!Math0D.TryParse(gateParam[5], 0.2f, out expT)) { msg += System.Environment.NewLine + "  Exp_T= '" + gateParam[5] + "' not parsed."; }
            if (!Math0D.TryParse(gateParam[6], 0.7f, out expO)) { msg += System.Environment.NewLine + "  Exp_O= '" + gateParam[6] + "' not parsed."; }
            if (!Math0D.TryParse(gateParam[7], 0.7f, out expH)) { msg += System.Environment.NewLine + "  Exp_H= '" + gateParam[7] + "' not parsed."; }
            if (!int.TryParse(gateParam[8], out gType)) { gType = 0; msg += System.Environment.NewLine + "  Gate type= '" + gateParam[8] + "' not parsed."; }
            if (!Math0D.TryParse(gateParam[9], 3.0f, out wCoef)) { msg += System.Environment.NewLine + "  WCoef= '" + gateParam[9] + "' not parsed."; }
            if (!int.TryParse(gateParam[10], out isOgee)) { isOgee = -1;  msg += System.Environment.NewLine + "  Is_Ogee= '" + gateParam[10] + "' not parsed."; }
            if (!Math0D.TryParse(gateParam[11], 0.0f, out spillHt)) { msg += System.Environment.NewLine + "  SpillHt= '" + gateParam[11] + "' not parsed."; }
            if (!Math0D.TryParse(gateParam[12], 0.0f, out desHd)) { msg += System.Environment.NewLine + "  DesHd= '" + gateParam[12] + "' not parsed."; }
            if (!int.TryParse(gateParam[13], out nOpenings)) { nOpenings = 1; msg += System.Environment.NewLine + "  nOpenings= '" + gateParam[13] + "' not parsed."; }
            if (!Math0D.TryParse(gateParam[14], 0.0f, out TH)) { msg += System.Environment.NewLine + "  TH= '" + gateParam[14] + "' not parsed."; }
            if (!Math0D.TryParse(gateParam[15], 0.8f, out SOCoef)) { msg += System.Environment.NewLine + "  SOCoef= '" + gateParam[15] + "' not parsed."; }

            return msg;
        }


        public void GetDeckLevelWidth(float tol)
        {
            // Call this after the weir profile is set. It passes the first nStaElev pairs and tol
            // to the profile routine, which writes DeckLevel and DeckWidth.
            HECRAS4p10_Xsection.GetLevelWidthFromProfile(this.StaE, this.Elev, this.nStaElev, tol, out DeckLevel, out DeckWidth);
        }


        /// <summary>
        /// Types 0 and 1 take a profile either from a level/width table shifted by the geometry
        /// datum (geometryType 0) or from cross-section X, while types 2 to 4 build a flat or
        /// notched crest from formula parameters. Without any profile a flat dummy is stored, and
        /// the returned message says why.
        /// </summary>
        public string ImportFromMIKE11(MIKE11_Weir W, MIKE11_Xsection X, float fElev)
        {
            string msg = "";
            bool bHasProfile = false;

            if (W.type == 0 || W.type == 1)
            {
                if (W.geometryType == 0)
                {
                    bHasProfile = true;
                    double[] levels = Math1D.AddOffset(W.geometryLevels, W.geometryDatum);
                    HECRAS4p10_Xsection.GetProfileFromLevelWidth(Math1D.ToFloat(levels), Math1D.ToFloat(W.geometryWidths), W.geometryLevels.Length, out this.StaE, out this.Elev);
                }
                else if (X != null)
                {
                    bHasProfile = true;
                    // A marker of -1 means unset, so the profile then runs to the first or last
                    // point of X.
                    int iStart = X.KMarkers[0] == -1 ? 0 : X.KMarkers[0];
                    int iEnd = X.KMarkers[2] == -1 ? X.ProfileC1_X.Length - 1 : X.KMarkers[2];
                    this.StaE = Math1D.ToFloat(Math1D.Copy(X.ProfileC1_X, iStart, iEnd));
                    this.Elev = Math1D.ToFloat(Math1D.Copy(X.ProfileC2_Z, iStart, iEnd));
                }
                else
                    msg = "Profile from Cross Section DB, which is not provided";
            }
            else
            {
                if (W.type <= 4)
                {
                    // Lengths here are multiplied by fElev immediately, and cw stays 2.6 unless
                    // type 2 or 3 supplies a coefficient.
                    float width = 0, length = 0, cw = 2.6f, height = 0;
                    if (W.type == 2)
                    {
                        length = (float)W.weirFormulaParam[0] * fElev;
                        width = (float)W.weirFormulaParam[1] * fElev;
                        cw = (float)W.weirFormulaParam[2];
                        height = (float)W.weirFormulaParam[4] * fElev;
                    }
                    else if (W.type == 3)
                    {
                        length = (float)W.weirFormula2Param[0] * fElev;
                        height = (float)W.weirFormula2Param[1] * fElev;
                        cw = (float)W.weirFormula2Param[2];
                    }
                    else if (W.type == 4)
                    {
                        length = (float)W.weirFormula3Param[0] * fElev;
                        width = (float)W.weirFormula3Param[1] * fElev;
                        height = (float)W.weirFormula3Param[2] * fElev;
                    }
                    bHasProfile = true;

                    // The width value raises the two ends above the crest. For example, length 10,
                    // width 2 and height 5 give stations {0,0,10,10} and elevations {7,5,5,7}.
                    if (width > 0)
                    {
                        this.nStaElev = 4;
                        this.StaE = new float[] { 0.0f, 0.0f, length, length };
                        this.Elev = new float[] { (height + width), height, height, (height + width) };
                    }
                    else
                    {
                        this.nStaElev = 2;
                        this.StaE = new float[] { 0.0f, length };
                        this.Elev = new float[] { height, height };
                    }
                    this.WeirParam[2] = cw;
                }
                else
                    msg = "weir type not recognized ";
            }
            if (bHasProfile)
            {
                this.nStaElev = this.StaE.Length;
                // The formula values above were already multiplied by fElev, so only the
                // profiles of types 0 and 1 are scaled here.
                this.StaE = Math1D.RoundD(Math1D.MultFactor(this.StaE, W.type <= 1 ? fElev : 1), 3);
                this.Elev = Math1D.RoundD(Math1D.MultFactor(this.Elev, W.type <= 1 ? fElev : 1), 3);
            }
            else
            {
                // Fallback: a flat profile at elevation 0 spanning stations 0 to 10.
                this.nStaElev = 2;
                this.StaE = new float[] { 0.0f, 10.0f };
                this.Elev = new float[] { 0.0f, 0.0f };
                msg += " => dummy weir profile created";
            }
            // For example, fElev=1 gives WD=0.3048.
            this.WeirParam[1] = (0.3048f * fElev);   // we assume distance between end sections is about 1 ft ==> WeirParam[0] does no longer need to be set

            return msg;
        }

        /// <summary>
        /// Appends one gate group in the next free slot and maps Param_GateType: 0 becomes type 3,
        /// 1 and 4 become type 0, 3 becomes type 1, and 2 or any other value adds no gate. Fixed
        /// coefficients fill the fields not taken from CS.
        /// </summary>
        public string ImportFromMIKE11(MIKE11_ControlStructure CS, float fElev, float centerLine)
        {
            string msg = "";
            int gType = -1;
            if (CS.Param_GateType == 0) gType = 3;
            else if (CS.Param_GateType == 1) gType = 0;
            else if (CS.Param_GateType == 2) msg = "Discharge-type of MIKE11 Control Structure can not be converted";
            else if (CS.Param_GateType == 3)
            {
                gType = 1;
                msg = "Radial equation parameters are set by default";
            }
            else if (CS.Param_GateType == 4) gType = 0;
            if (gType >= 0)
            {
                int ig = this.nGates;
                this.nGates++;
                string name = "Gate #" + (ig + 1);
                float width = (float)System.Math.Round(CS.Param_GateWidth * fElev, 3);
                float height = (float)System.Math.Round(CS.Param_GateHeight * fElev, 3);
                // The height falls back first to MaxValue minus SillLevel; for example, GateHeight
                // 0, MaxValue 12, SillLevel 10 and fElev 1 give 2.
                if (height <= 0 && CS.Param_MaxValue - CS.Param_SillLevel > 0) // we assume that CS is a sluce gate
                {
                    height = (float)System.Math.Round((CS.Param_MaxValue - CS.Param_SillLevel) * fElev, 3);
                }
                if (height <= 0)
                {
                    height = (float)System.Math.Round(0.3048 * fElev, 3);  // we assume 1 ft
                    // This assignment replaces any earlier message, including the radial one.
                    msg = "An arbitrary height of 1 feet was assumed";
                }
                float invElev = (float)System.Math.Round(CS.Param_SillLevel * fElev, 3);
                float gCoef = 0.6f;
                float expT = 0.2f;
                float expO = 0.7f;
                float expH = 0.7f;
                float wCoef = 3.0f;
                int isOgee = -1;
                float spillHt = 0.0f;
                float desHd = 0.0f;
                int noOpen = CS.Param_NoGates;
                float th = (float)System.Math.Round(CS.radialGateParam[1] * fElev, 3);
                float soCoef = 0.8f;

                // Sixteen fields are written in the order that ParseGateParam reads back, all
                // formatted with the invariant culture.
                this.GateParam[ig] = new string[16];
                this.GateParam[ig][0] = name;
                this.GateParam[ig][1] = width.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][2] = height.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][3] = invElev.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][4] = gCoef.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][5] = expT.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][6] = expO.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][7] = expH.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][8] = gType.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][9] = wCoef.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][10] = isOgee.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][11] = spillHt.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][12] = desHd.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][13] = noOpen.ToString(CultureInfo.InvariantCulture); ;
                this.GateParam[ig][14] = th.ToString(CultureInfo.InvariantCulture);
                this.GateParam[ig][15] = soCoef.ToString(CultureInfo.InvariantCulture);

                this.GateOpeningsSta[ig] = new float[noOpen];
                // Openings sit side by side, centred on centerLine. For example, 3 openings 4 wide
                // around 100 land at 96, 100 and 104.
                this.GateOpeningsSta[ig][0] = (float)(centerLine - width / 2 * (noOpen - 1));
                for (int n = 1; n < noOpen; n++)
                {
                    this.GateOpeningsSta[ig][n] = this.GateOpeningsSta[ig][n - 1] + width;
                }
            }
            // WD is set only when still zero, so a value from an earlier weir import is kept.
            if (this.WeirParam[1] == 0) this.WeirParam[1] = (0.3048f * fElev);
            return msg;
        }


        /// <summary>
        /// Lays every gate opening side by side around the mean of the current opening stations, in
        /// gate then opening order. It needs at least two gate groups to act.
        /// </summary>
        public void RedefineCenterlines()
        {
            if (this.nGates <= 1) return;

            float sta = 0;
            int no = 0;
            float gateL = 0;
            for (int ig = 0; ig < this.nGates; ig++)
            {
                float gw = float.Parse(this.GateParam[ig][1], CultureInfo.InvariantCulture);
                int noOp = int.Parse(this.GateParam[ig][13]);
                for (int ifj = 0; ifj < noOp; ifj++)
                {
                    sta += this.GateOpeningsSta[ig][ifj];
                    no++;
                    gateL += gw;
                }
            }
            // For example, two single-opening gates 4 and 2 wide at stations 10 and 30 give a mean
            // of 20, a total width of 6 and a left edge at 17.
            sta /= no;
            float ifirst = sta - gateL / 2;

            float offset = 0.01f;
            for (int ig = 0; ig < this.nGates; ig++)
            {
                float gw = float.Parse(this.GateParam[ig][1], CultureInfo.InvariantCulture);
                int noOp = int.Parse(this.GateParam[ig][13]);
                for (int ifj = 0; ifj < noOp; ifj++)
                {
                    // Each opening is centred half its width past the running edge, and the edge
                    // then moves past it plus a 0.01 gap. In the example above the centres become
                    // 19 and 22.01.
                    this.GateOpeningsSta[ig][ifj] = (float)System.Math.Round(ifirst + gw / 2, 3);
                    ifirst = this.GateOpeningsSta[ig][ifj] + gw / 2 + offset;
                }
            }
        }


        /// <summary>
        /// Scans the first nInS records and returns the index of the last one whose first river
        /// name matches in any letter case and whose Chainage is within chainTol of M11chain, or -1
        /// when none match.
        /// </summary>
        public static int GetIndexUpM11chain(string riverName, double M11chain, double chainTol, HECRAS4p10_InStruct[] InS, int nInS)
        {
            int ibest = -1;

            for (int i = 0; i < nInS; i++)
            {
                if (!(riverName.Equals(InS[i].RiverReachNames[0], System.StringComparison.OrdinalIgnoreCase))) continue;
                if (Math0D.IsEqualTol(InS[i].Chainage, M11chain, chainTol)) { ibest = i; }
            }

            return ibest;
        }
    }
}
