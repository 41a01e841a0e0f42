/*
 * Holds one pump station from a HEC-RAS geometry file and moves it between the text format and
 * MIKE11 objects. Read parses the station's block line by line into fixed-size arrays, and Write
 * emits the same labels and column widths. After the fixed header and From/To/Reference lines come
 * any number of Group, Group Pump, Group HQ, TW Min and Pump Rule lines. Pump and HQ lines attach
 * to the most recently read Group. GetM11Branch builds a short two-point MIKE11 branch at the
 * station and links its ends to storage areas or cross sections. ImportFromMIKE11 fills a group
 * and a pump from a MIKE11 pump.
 */
using System;
using System.IO;
using System.Globalization;

namespace EvnoMex
{
  public class HECRAS4p10_Pump
  {
    public string Name;

    /// <summary>
    /// Seven comma-separated values after "Pump Station="; [0] is the name, and GetM11Branch reads
    /// [1],[2] and [5],[6] as coordinate pairs.
    /// </summary>
    public string[] PS_Header;
    /// <summary>
    /// Five values each; GetM11Branch uses [3] as a storage area name, or else [0], [1] and the
    /// station in [2] to find a cross section.
    /// </summary>
    public string[] PS_From;
    public string[] PS_To;
    public string[] PS_Reference;

    /// <summary>
    /// NaN means no TW Min line was read, and Write then omits the line.
    /// </summary>
    public float TWmin; // 5.0

    /// <summary>
    /// Groups live in parallel arrays indexed by group with room for 20 entries; nothing grows
    /// them, so a 21st group, pump or rule goes out of range.
    /// </summary>
    public int nGroup;
    public string[][] PS_Group;
    public int[] nGroupP;
    public string[][][] PS_GroupP;

    /// <summary>
    /// Only the first nGroupHQ[g] entries of GroupH[g]/GroupQ[g] are meaningful; ImportFromMIKE11
    /// can leave the arrays longer than that count.
    /// </summary>
    public int[] nGroupHQ;
    public float[][] GroupH;
    public float[][] GroupQ; //: Pump Station Group HQ= 15 #, then pairs of points - Elevation to Flow

    public int nPumpRule;
    public string[][] PumpRule; //: <"water surface at ", Condition="higher or equal", ElemRW="LR", Condition 2="higher or equal">, StartCondition 2 "StartRW 2"

    public float fStation; 
    public string sStation; 
    public int kXsectionUp = -1;
    public int kXsectionDn = -1;

    /// <summary>
    /// Br, XsUp, XsDn and ChainageStr stay null or zero until GetM11Branch fills them.
    /// </summary>
    public double Chainage = double.NaN;
    public double ChainageFromGIS_CutLine = double.NaN;
    public MIKE11_Branch Br;
    public MIKE11_Xsection XsUp;
    public MIKE11_Xsection XsDn;
    public double ChainageStr;

    public HECRAS4p10_Pump()
    {
      Name = "";

      PS_Header = new string[7];
      PS_From = new string[5];
      PS_To = new string[5];
      PS_Reference = new string[5];

      TWmin = float.NaN;

      nGroup = 0;
      PS_Group = new string[20][];
      nGroupP = new int[20];
      PS_GroupP = new string[20][][];

      nGroupHQ = new int[20];
      GroupH = new float[20][];
      GroupQ = new float[20][];

      nPumpRule = 0;
      PumpRule = new string[20][];

      fStation = 0;
      sStation = "";
      kXsectionUp = -1;
      kXsectionDn = -1;

      Chainage = double.NaN;
      ChainageFromGIS_CutLine = double.NaN;
      Br = null;
      XsUp = null;
      XsDn = null;
      ChainageStr = 0;
    }
    /// <summary>
    /// s1 must be the line holding "Pump Station="; the return value collects read messages rather
    /// than flagging success.
    /// </summary>
    public string Read(StreamReader reader, string s1, ref long bytesCount)
    {
      string txt = "";

      string[] stArray;
      float[] fa;
      int[] ia;
      string s2 = "";
      bool wasReadingError = false;
      string lbl;
      string[] arrLbl;

      bool success = true;


      //Pump Station=Pump1            ,1.122      ,2.63722    ,HardCrnr     ,50         ,

      bool ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, "Pump Station=", ref s1, true,
        ref s2, ref wasReadingError, PS_Header.Length, out PS_Header, ref txt, ref bytesCount); 
      if (!ok)
        return txt;

      Name = PS_Header[0];
      lbl = "Pump Station " + Name;

      //Pump Station From=              , Reach 1                       ,5.31       ,119        ,SA_2               ,
      //Pump Station To=                ,Pump2                          ,0          ,0  
      //Pump Station Reference=         ,Reach 2                        ,20         ,21       
      //Pump Station TW Min=5.13
      //Pump Station Group=Pump1        ,2          ,Elevation  ,Relative to Datum  ,2
      //Pump Station Group Pump=Pump1        ,1.666      ,0          
      //Pump Station Group HQ= 3 
      //-0.0143138           0          0.3           10         0.6         190                                                  
      //Pump Rule= "water surface at ","higher or equal","LR","higher or equal","0:10","StartRW 2"
      //Pump Rule= "Pump1 flow rate greater than","0","LR","higher or equal","0:20","StartRW 3"
      //Pump Rule= "Pump1 is operating at specified flow rate","LR","higher or equal","0:30","StartRW 4"

      try
      {
        // From, To and Reference must follow the header in this order, since each read expects its
        // label on the next line.
        ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, "Pump Station From=", ref s1, false,
            ref s2, ref wasReadingError, PS_From.Length, out PS_From, ref txt, ref bytesCount);
        if (!ok)
          return txt;
        ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, "Pump Station To=", ref s1, false,
          ref s2, ref wasReadingError, PS_To.Length, out PS_To, ref txt, ref bytesCount);
        if (!ok)
          return txt;

        ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, "Pump Station Reference=", ref s1, false,
          ref s2, ref wasReadingError, PS_Reference.Length, out PS_Reference, ref txt, ref bytesCount);
        if (!ok)
          return txt;

        arrLbl = new string[]{
          "Pump Station TW Min",
          "Pump Station Group",
          "Pump Station Group Pump",
          "Pump Station Group HQ",
          "Pump Rule"}; ;

        int kG = 0;

        // Loops while the next line starts with one of the five optional labels; the first other
        // line ends the block.
        while (success)
        {
          bool[] ok2 = HECRAS4p10_File.ReadStringAfterEq(reader, arrLbl, out s1, ref s2, ref wasReadingError, ref bytesCount);

          if (ok2[0])
          {
            // A TW Min value that does not parse leaves TWmin at the fallback passed as the second
            // argument.
            ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, arrLbl[0] + "=", ref s1, ok2[0],
          ref s2, ref wasReadingError, 1, out stArray, ref txt, ref bytesCount);
            if (!ok)
              return txt;
            Math0D.TryParse(stArray[0], 0f, out TWmin);
          }
          else if (ok2[1])
          {
            // kG remembers this group so that later Group Pump and HQ lines are stored under it.
            PS_Group[nGroup] = new string[5];
            PS_GroupP[nGroup] = new string[20][];
            ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, arrLbl[1] + "=", ref s1, ok2[1],
              ref s2, ref wasReadingError, PS_Group[nGroup].Length, out PS_Group[nGroup], ref txt, ref bytesCount);
            if (!ok)
              return txt;
            kG = nGroup;
            nGroup++;
          }
          else if (ok2[2])
          {
            // Adds the next pump slot to the current group; a pump line before any group line goes
            // to group 0, whose pump array was never allocated.
            PS_GroupP[kG][nGroupP[kG]] = new string[3];
            ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, arrLbl[2] + "=", ref s1, ok2[2],
              ref s2, ref wasReadingError, PS_GroupP[kG][nGroupP[kG]].Length, out PS_GroupP[kG][nGroupP[kG]], ref txt, ref bytesCount);
            if (!ok)
              return txt;
            nGroupP[kG]++;
          }
          else if (ok2[3])
          {
            //Pump Station Group HQ= 32, then pairs of points
            ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, arrLbl[3] + "=", ref s1, ok2[3],
              ref s2, ref wasReadingError, 1, out stArray, out ia, ref txt, ref bytesCount);
            if (!ok)
              return txt;
            nGroupHQ[kG] = ia[0];
            GroupH[kG] = new float[nGroupHQ[kG]];
            GroupQ[kG] = new float[nGroupHQ[kG]];

            // HQ pairs come five to a line (ten values of width 8); only the last line is
            // shortened. With 7 points: hq=0 reads 10 values (points 0–4), then hq=5 reads
            // (7-5)*2=4 values (points 5–6). With 3 points the first line already reads 6 values.
            int nPt = 10;
            for (int hq = 0; hq < nGroupHQ[kG]; hq += 5)
            {
              if (hq + 4 >= nGroupHQ[kG])
                nPt = (nGroupHQ[kG] - hq) * 2;
              HECRAS4p10_File.ReadValuesFx(reader, lbl, 8, nPt, ref wasReadingError, out stArray, out fa, ref txt, ref bytesCount);
              // Values alternate elevation and flow, so i steps by two while j advances one point.
              for (int j = hq, i = 0; i < nPt; j++, i += 2)
              {
                GroupH[kG][j] = fa[i];
                GroupQ[kG][j] = fa[i + 1];
              }
            }
          }
          else if (ok2[4])
          {
            //Pump Rule= "water surface at ","higher or equal","LR","higher or equal","0:10","StartRW 2"
            PumpRule[nPumpRule] = new string[17];
            ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, arrLbl[4] + "=", ref s1, ok2[4],
              ref s2, ref wasReadingError, PumpRule[nPumpRule].Length, out PumpRule[nPumpRule], ref txt, ref bytesCount);
            if (!ok)
              return txt;
            nPumpRule++;
          }
          else
            success = false;
        } //while(success)
      }
      #region Catch
      catch (Exception myEx)
      {
        // Any exception ends parsing; fields read so far are kept and the message is appended to
        // the returned text.
        txt = txt + Environment.NewLine + "  Error while reading the file. " + myEx.Message + " => Connection parameters not read completely.";
      }
      #endregion Catch

      return txt;
    }
    /// <summary>
    /// Writes the block in the layout Read expects and returns false if any write throws.
    /// </summary>
    public bool Write(StreamWriter writer)
    {
      bool ok = true;
      try
      {

        // The name is padded to 16 and ToStringCom supplies the remaining header fields starting
        // at index 1.
        writer.WriteLine("Pump Station=" + Name.PadRight(16) +
          HECRAS4p10_File.ToStringCom(PS_Header, 1));// "1.122      ,2.63722    ,HardCrnr     ,50         ,

        // Null entries become empty fields, so the line always keeps its five comma-separated
        // positions.
        writer.WriteLine("Pump Station From=" + (PS_From[0] != null ?PS_From[0].PadRight(16) : "") + "," + (PS_From[1] != null ? PS_From[1].PadRight(16) : "") + "," + (PS_From[2] != null ? PS_From[2].PadRight(8) : "") + "," + (PS_From[3] != null ? PS_From[3].PadRight(16) : "") + "," + PS_From[4]);
        writer.WriteLine("Pump Station To="  + (PS_To[0] != null ? PS_To[0].PadRight(16) : "") + "," + (PS_To[1] != null ? PS_To[1].PadRight(16) : "") + "," + (PS_To[2] != null ? PS_To[2].PadRight(8) : "") + "," + (PS_To[3] != null ? PS_To[3].PadRight(16) : "") + "," + PS_To[4]);
        writer.WriteLine("Pump Station Reference=" + (PS_Reference[0] != null ? PS_Reference[0].PadRight(16) : "") + "," + (PS_Reference[1] != null ? PS_Reference[1].PadRight(16) : "") + "," + (PS_Reference[2] != null ? PS_Reference[2].PadRight(8) : "") + "," + (PS_Reference[3] != null ? PS_Reference[3].PadRight(16) : "") + "," + PS_Reference[4]);

        if (!float.IsNaN(TWmin))
          writer.WriteLine("Pump Station TW Min=" + TWmin.ToString("0.###", CultureInfo.InvariantCulture));

        int ig, i;
        for (ig = 0; ig < nGroup; ig++)
        {
          //Pump Station Group=Pump1        ,2          ,Elevation  ,Relative to Datum  ,2
          writer.WriteLine("Pump Station Group=" + PS_Group[ig][0].PadRight(16) +
            HECRAS4p10_File.ToStringCom(PS_Group[ig],1)); 

          //Pump Station Group Pump=Pump1        ,1.666      ,0 
          for (i = 0; i < nGroupP[ig]; i++)
            writer.WriteLine("Pump Station Group Pump=" +
              PS_GroupP[ig][i][0].PadRight(16) + HECRAS4p10_File.ToStringCom(PS_GroupP[ig][i],1));

          // Rows hold up to five H/Q pairs with each value left-padded to 8, matching the 8-wide
          // fields Read parses. Seven points give a row of 5 pairs and a row of 2.
          writer.WriteLine("Pump Station Group HQ= " + nGroupHQ[ig].ToString("0", CultureInfo.InvariantCulture) + " ");
          for (i = 0; i < nGroupHQ[ig]; i += 5)
          {
            string st = "";
            for (int j = i; j - i <= 4 && j < nGroupHQ[ig]; j++)
              st = st + HECRAS4p10_File.ValueToString(GroupH[ig][j]).PadLeft(8) + HECRAS4p10_File.ValueToString(GroupQ[ig][j]).PadLeft(8);
            writer.WriteLine(st);
          }

        }

        for (i = 0; i < nPumpRule; i++)
          writer.WriteLine("Pump Rule=" +
            HECRAS4p10_File.ToStringCom(PumpRule[i])); 
        
        // A blank line ends the station block.
        writer.WriteLine();
        writer.Flush();
      }
      #region catch
      catch
      {
        ok = false;
      }
      #endregion
      return ok;

    }
    /// <summary>
    /// Only branchName, topoId0, fXY, Viewing_Rectangle, fy and the storage area and cross-section
    /// arrays are read here.
    /// </summary>
    public void GetM11Branch(string branchName, string topoId0, double fXY, float fElev, int dDec, double[] Viewing_Rectangle, double fy,
      HECRAS4p10_StorArea[] sA, int nSA, HECRAS4p10_Xsection[] xS, int nXS)
    {
      // The branch runs from chainage 0 to 2, and ChainageStr marks its midpoint at 1.
      double chainage = 2.0;

      Br = new MIKE11_Branch();
      Br.Name = branchName;
      Br.TopoId = topoId0;
      Br.nP = 2;
      Br.Px = new double[Br.nP];
      Br.Py = new double[Br.nP];
      Br.PokUserDefined = new bool[] { true, true };


      Br.PChainage = new double[] { 0, chainage };
      ChainageStr = chainage * .5;

      double x0 = 0, y0 = 0, seg = chainage * .5, seg1 = seg, angle = 0;

      int n = 0;
      // Each header coordinate pair that parses adds one point to the average. A pair that fails
      // to parse is skipped silently and not counted in n.
      if (PS_Header[1].Length > 0 && PS_Header[2].Length > 0)
      {
        try
        {
          double x2d = double.Parse(PS_Header[1], CultureInfo.InvariantCulture);
          double y2d = double.Parse(PS_Header[2], CultureInfo.InvariantCulture);
          x0 = x0 + x2d;
          y0 = y0 + y2d;
          n++;
        }
        catch { }
      }
      if (PS_Header[5].Length > 0 && PS_Header[6].Length > 0)
      {
        try
        {
          double x2d = double.Parse(PS_Header[5], CultureInfo.InvariantCulture);
          double y2d = double.Parse(PS_Header[6], CultureInfo.InvariantCulture);
          x0 = x0 + x2d;
          y0 = y0 + y2d;
          n++;
        }
        catch { }
      }
      if (n > 0)
      {
        // With only the first pair parsed (1.122, 2.63722), n=1 and the centre is (1.122*fXY,
        // 2.63722*fXY).
        x0 = x0 * fXY / n;
        y0 = y0 * fXY / n;
      }
      else
      {
        // With no coordinates, the centre of the viewing rectangle is used, with y moved by the
        // rectangle's [2]-[3] span times fy.
        double dy = (Viewing_Rectangle[2] - Viewing_Rectangle[3]) * fy;
        x0 = (Viewing_Rectangle[1] + Viewing_Rectangle[0]) * .5 * fXY;
        y0 = ((Viewing_Rectangle[2] + Viewing_Rectangle[3]) * .5 + dy) * fXY;
      }

      // angle is 0, so cos gives 1 and sin gives 0. The branch is horizontal, from x0-1 to x0+1 at
      // height y0, and the half-length is not scaled by fXY.
      seg1 = seg1 * Math.Cos(angle);
      seg = seg * Math.Sin(angle);
      Br.Px[0] = x0 - seg1;
      Br.Px[1] = x0 + seg1;
      Br.Py[0] = y0 - seg;
      Br.Py[1] = y0 + seg;


      // A storage area name takes priority over a river station lookup for the upstream end.
      if (PS_From[3].Length > 0)
      {
        int kSA = HECRAS4p10_StorArea.GetKSA(PS_From[3], sA, nSA);
        if (kSA != -1)
        {
          Br.OkConnUp = true;
          Br.BranchNameConnUp = sA[kSA].Br.Name;
          // The upstream end links to the last chainage of the storage area's branch.
          Br.BranchChainConnUp = sA[kSA].Br.PChainage[sA[kSA].Br.nP - 1];

          // The copied section is renamed to this branch at chainage 0, and its id gets the
          // connected branch name appended to keep it distinct.
          XsUp = sA[kSA].Xs.Copy();
          XsUp.BranchName = Br.Name;
          XsUp.Chainage = Br.PChainage[0];
          XsUp.XsId = XsUp.XsId + "_" + Br.BranchNameConnUp;
        }

      }
      else
      {
        float rs = float.NaN;
        // The '*' is stripped before parsing the station; if the station is empty or fails to
        // parse, rs stays NaN and no connection is made.
        if (PS_From[2].Length > 0)
          Math0D.TryParse(PS_From[2].Replace("*", ""), float.NaN, out rs);
        if (!float.IsNaN(rs))
        {
          int kXs = HECRAS4p10_Xsection.GetKSA(PS_From[0], PS_From[1], rs, xS, nXS);
          if (kXs >= 0)
          {
            Br.OkConnUp = true;
            Br.BranchNameConnUp = xS[kXs].Xs.BranchName;
            Br.BranchChainConnUp = xS[kXs].Xs.Chainage ;

            XsUp = xS[kXs].Xs.Copy();
            XsUp.BranchName = Br.Name;
            XsUp.Chainage = Br.PChainage[0];
            XsUp.XsId = XsUp.XsId + "_" + Br.BranchNameConnUp;
          }
        }
      }


      if (PS_To[3].Length > 0)
      {
        int kSA = HECRAS4p10_StorArea.GetKSA(PS_To[3], sA, nSA);
        if (kSA != -1)
        {
          Br.OkConnDn = true;
          Br.BranchNameConnDn = sA[kSA].Br.Name;
          // The downstream end links to the first chainage of the storage area's branch, and XsDn
          // sits at this branch's last chainage.
          Br.BranchChainConnDn = sA[kSA].Br.PChainage[0];

          XsDn = sA[kSA].Xs;
          XsDn = sA[kSA].Xs.Copy();
          XsDn.BranchName = Br.Name;
          XsDn.Chainage = Br.PChainage[Br.nP - 1];
          XsDn.XsId = XsDn.XsId + "_" + Br.BranchNameConnDn;
        }
      }
      else
      {
        float rs = float.NaN;
        if (PS_To[2].Length > 0)
          Math0D.TryParse(PS_To[2].Replace("*", ""), float.NaN, out rs);
        if (!float.IsNaN(rs))
        {
          int kXs = HECRAS4p10_Xsection.GetKSA(PS_To[0], PS_To[1], rs, xS, nXS);
          if (kXs >= 0)
          {
            Br.OkConnDn = true;
            Br.BranchNameConnDn = xS[kXs].Xs.BranchName;
            Br.BranchChainConnDn = xS[kXs].Xs.Chainage;

            XsDn = xS[kXs].Xs.Copy();
            XsDn.BranchName = Br.Name;
            XsDn.Chainage = Br.PChainage[Br.nP - 1];
            XsDn.XsId = XsDn.XsId + "_" + Br.BranchNameConnDn;
          }
        }
      }
    }
    /// <summary>
    /// Elevations are scaled by fElev, discharges by fElev cubed and times by 60, each rounded to
    /// three decimals.
    /// </summary>
    public string ImportFromMIKE11(MIKE11_Pump P, float fElev)
    {
      string st = "";
      float H_Off = (float)Math.Round(P.controlParameters[0] * fElev,3);

      float H_On = (float)Math.Round(P.controlParameters[1] * fElev, 3);

      float time1 = (float)Math.Round(P.controlParameters[2] * 60,3);
      float time2 = (float)Math.Round(P.controlParameters[3] * 60,3);

      float fPwr = fElev * fElev * fElev;
      float mwh = (float)Math.Round(P.PumpData_Discharge * fPwr,3);

      //PUMP GROUPS DATA :
      int gr = nGroup > 0 ? nGroup - 1 : 0;
      bool ok;
      if (nGroup == 0)
      {
        nGroup++;
        // The new group has four fields: a generated name, "False" and the two converted times.
        PS_Group[gr] = new string[4];
        PS_Group[gr][0] = "Group #" + nGroup.ToString();
        PS_Group[gr][1] = (false).ToString();
        PS_Group[gr][2] = time1.ToString("0.###", CultureInfo.InvariantCulture);
        PS_Group[gr][3] = time2.ToString("0.###", CultureInfo.InvariantCulture);


        PS_GroupP[gr] = new string[20][];
        // A constant discharge becomes a flat curve from H=0 to H=1000 at that flow.
        if (P.PumpData_okDischarge)
        {
          nGroupHQ[gr] = 2;
          GroupH[gr] = new float[]{ 0, 1000 };
          GroupQ[gr] = new float[]{ mwh, mwh };
        }
        else
        {
          // The extra slot covers the H=0 point that may be prepended. Points with negative head
          // are dropped. For example, dH = [-1, 0.5, 2] and q = [3, 3, 2] give (0, 3), (0.5, 3)
          // and (2, 2), each scaled, so ihq=3 in an array of 4.
          nGroupHQ[gr] = P.nQDH + 1;//necessary q points
          GroupH[gr] = new float[nGroupHQ[gr]];
          GroupQ[gr] = new float[nGroupHQ[gr]];

          ok = false;
          int ihq = 0;
          for (int i = 0; i < P.nQDH; i++)
          {
            if (P.dH[i] >= 0)
            {
              if (ihq == 0 && P.dH[i] != 0)
              {
                GroupH[gr][ihq] = 0;
                GroupQ[gr][ihq] = (float)Math.Round(P.q[i] * fPwr,3);
                ihq++;
              }
              GroupH[gr][ihq] = (float)Math.Round(P.dH[i] * fElev,3);
              GroupQ[gr][ihq] = (float)Math.Round(P.q[i] * fPwr,3);
              ihq++;
            }
            else
            {
              if (i < P.nQDH - 1)
                ok = ok || P.q[i] != P.q[i + 1];
            }
          }
          nGroupHQ[gr] = ihq;
        }
      }

      // Adds a pump named "Pump #1" with its on level before its off level.
      int q1 = nGroupP[gr];
      nGroupP[gr]++;
      PS_GroupP[gr][q1] = new string[3];
      PS_GroupP[gr][q1][0] = "Pump #1";
      PS_GroupP[gr][q1][1] = H_On.ToString("0.###", CultureInfo.InvariantCulture);
      PS_GroupP[gr][q1][2] = H_Off.ToString("0.###", CultureInfo.InvariantCulture);

      return st.Trim();
    }
  }
}
