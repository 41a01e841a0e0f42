using System;
using System.Globalization;

namespace EvnoMex
{
    /// <summary>
    /// One MIKE11 cross section: its identification, an optional cut line and a profile of
    /// ProfileN points stored column by column.
    /// </summary>
    public class MIKE11_Xsection
    {
        public string BranchName;
        public string TopoId;
        public string XsId;
        public double Chainage;
        /// <summary>
        /// 2 means that coordXY holds the cut line ends as x1, y1, x2, y2.
        /// </summary>
        public int CoordOp;
        public double[] coordXY;
        //---
        public int ProfileN;
        /// <summary>
        /// Station and level of each point.
        /// </summary>
        public double[] ProfileC1_X, ProfileC2_Z;
        /// <summary>
        /// Resistance of each point. It applies to the segment that ends at the point.
        /// </summary>
        public double[] ProfileC3_R;
        /// <summary>
        /// Marker bits of each point, combined with OR: 1 is marker 1 (left end), 2 is marker 2
        /// (lowest point), 4 is marker 3 (right end), 8 is marker 4 (left bank) and 16 is marker 5
        /// (right bank).
        /// </summary>
        public byte[] ProfileC4_M;
        public int[] ProfileC5;
        public double[] ProfileC6;
        public int[] ProfileC7;
        //---
        /// <summary>
        /// [0] says how the resistance is given (1 when uniform in the left bank, channel and
        /// right bank zones, 2 per point); [1] is its type (1 Manning's n, 2 Manning's M).
        /// </summary>
        public int[] ResistanceNuOp;
        /// <summary>
        /// Five resistance values: [1] of the left end, [3] of the right end, the others of the
        /// lowest point.
        /// </summary>
        public double[] ResistanceNuX;
        /// <summary>
        /// Index of the point carrying marker 1, 2 and 3, or -1 if none. Filled by Check.
        /// </summary>
        public int[] KMarkers;
        /// <summary>
        /// Number of levels for the level table; 0 if not given.
        /// </summary>
        public int nHLevels;

        /// <summary>
        /// Markers found missing by the last Check, as sentences; "" if none.
        /// </summary>
        private string checkMsg;

        //-----------------------------------------------------
        //begin constructors ... ... ...
        //-----------------------------------------------------
        public MIKE11_Xsection()
        {
            BranchName = "";
            TopoId = "";
            XsId = "";
            Chainage = 0;
            CoordOp = 0;
            coordXY = new double[4];
            //---
            ProfileN = 0;
            ProfileC1_X = new double[0];
            ProfileC2_Z = new double[0];
            ProfileC3_R = new double[0];
            ProfileC4_M = new byte[0];
            ProfileC5 = new int[0];
            ProfileC6 = new double[0];
            ProfileC7 = new int[0];
            //---
            ResistanceNuOp = new int[2];
            ResistanceNuX = new double[5];
            KMarkers = new int[] { -1, -1, -1 };
            nHLevels = 0;
            checkMsg = "";
        }

        /// <summary>
        /// Deep copy: every array is copied.
        /// </summary>
        public MIKE11_Xsection Copy()
        {
            MIKE11_Xsection Cp = new MIKE11_Xsection();

            Cp.BranchName = BranchName;
            Cp.TopoId = TopoId;
            Cp.XsId = XsId;
            Cp.Chainage = Chainage;
            Cp.CoordOp = CoordOp;
            Cp.coordXY = Math1D.Copy(coordXY);
            //---
            Cp.ProfileN = ProfileN;
            Cp.ProfileC1_X = Math1D.Copy(ProfileC1_X);
            Cp.ProfileC2_Z = Math1D.Copy(ProfileC2_Z);
            Cp.ProfileC3_R = Math1D.Copy(ProfileC3_R);
            Cp.ProfileC4_M = Math1D.Copy(ProfileC4_M);
            Cp.ProfileC5 = Math1D.Copy(ProfileC5);
            Cp.ProfileC6 = Math1D.Copy(ProfileC6);
            Cp.ProfileC7 = Math1D.Copy(ProfileC7);
            //---
            Cp.ResistanceNuOp = Math1D.Copy(ResistanceNuOp);
            Cp.ResistanceNuX = Math1D.Copy(ResistanceNuX);
            Cp.KMarkers = Math1D.Copy(KMarkers);
            Cp.nHLevels = nHLevels;
            Cp.checkMsg = checkMsg;
            //---
            return Cp;
        }

        /// <summary>
        /// Fills KMarkers anew from the marker bits in ProfileC4_M: the first point carrying
        /// marker 1, 2 and 3, or -1. Missing markers are kept for GetErrorMsg.
        /// </summary>
        public void Check()
        {
            checkMsg = "";
            KMarkers = new int[] { -1, -1, -1 };
            for (int i = 0; i < ProfileN; i++)
            {
                // Bits 1, 2 and 4 are markers 1, 2 and 3.
                for (int k = 0; k < 3; k++)
                    if (KMarkers[k] == -1 && (ProfileC4_M[i] & (1 << k)) != 0)
                        KMarkers[k] = i;
            }
            for (int k = 0; k < 3; k++)
                if (KMarkers[k] == -1)
                    AddProblem("Marker " + (k + 1) + " is missing.");
        }

        private void AddProblem(string s)
        {
            checkMsg += (checkMsg.Length > 0 ? " " : "") + s;
        }

        /// <summary>
        /// One-line message about this section. okId adds its identification (branch, chainage
        /// and XsId); okProblems adds the missing markers found by the last Check. The parts are joined
        /// by a space, and the result is "" when neither has anything to say.
        /// </summary>
        public string GetErrorMsg(bool okId, bool okProblems)
        {
            string s = "";
            if (okId)
                s = "Cross section of branch '" + BranchName + "' at chainage " +
                    Chainage.ToString("0.###", CultureInfo.InvariantCulture) + " (XsId '" + XsId + "').";
            if (okProblems && checkMsg.Length > 0)
                s += (s.Length > 0 ? " " : "") + checkMsg;
            return s;
        }
    }
}
