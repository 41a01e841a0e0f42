/*
 * Holds one river reach from a HEC-RAS geometry file: its river and reach names, centreline
 * vertices, label position, reverse-text flag and optional upstream and downstream storage areas.
 * Read parses these lines in a fixed order, and Write emits them back with the same widths. The
 * vertices become a PolylineL whose per-vertex perimeter values are kept in ChainagesFromXY.
 * GetChainagesFromXY can recompute them with an offset. FindJunctionIndexes writes junction
 * indexes into each reach's kJunctions, where [0] is the upstream end and [1] is the downstream
 * end.
 */
using System;
using System.IO;
using System.Globalization;

namespace EvnoMex
{
  public class HECRAS4p10_RiverReach
  {
    /// <summary>
    /// [0] is the river name and [1] the reach name; both are used in messages and written back
    /// padded to 16.
    /// </summary>
    public string[] Names; //long River Name in 30 chars + "\" + road in 24 chars = 55
    public int nVertices;
    public PointL[] Vertices; //: Reach XY=5, then pairs of points
    public double[] ReachTextXY;  //: Rch Text X Y= fielX Y
    public int ReverseRiverText;  //: Reverse River Text=  0
    public string ReachUpstrSA;
    public string ReachDnstrSA;

    public double[] ChainagesFromXY;
    /// <summary>
    /// Stays at -1 until FindJunctionIndexes assigns a junction to that end.
    /// </summary>
    public int[] kJunctions;
    public int kBranches;
    public int kRR;
    public int kXsectionUp = -1;
    public int kXsectionDn = -1;
    public double[] fXY_div_FDn = new double[] { 1, 1 };

    public PolylineL VerticesPL;

    public HECRAS4p10_RiverReach()
    {
      Names = new string[2];
      nVertices = 0;
      Vertices = null;
      ReachTextXY = new double[2];
      ReverseRiverText = 0;
      ReachUpstrSA = "";
      ReachDnstrSA = "";
      ChainagesFromXY = null;
      kJunctions = new int[]{ -1, -1 };
      kBranches = -1;
      kRR = -1;
      kXsectionUp = -1;
      kXsectionDn = -1;
      fXY_div_FDn = new double[]{ 1, 1 };
      VerticesPL = null;
    }
    /// <summary>
    /// s1 must hold the "River Reach=" line; the returned text collects read messages, and an
    /// exception keeps whatever was parsed before it.
    /// </summary>
    public string Read(StreamReader reader, string s1, ref long bytesCount)
    {
      string txt = "";

      string[] stArray;
      double[] fa;
      string s2 = "";

      bool wasReadingError = false;
      string lbl;

      //River Reach         =Pool-Riffle1      ,Pool-Riffle1               
      //Reach XY            =5 #Sta/XY Points
      //-258.222  905901.7   -209.593  905890.4  
      //410.7443  905222.3   907.6444  905216.9
      //90.34539  905844.5   
      //Rch Text X Y        =-258.221843963 ,1177.99582637 , Text Position
      //Reverse River Text  = 0,Alt Names=0
      //Reach Upstream Storage Area=SA/2Conn1          ,                               ,
      //Reach Downstream Storage Area=SA/2Conn1          ,                               ,


      bool ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, "River Reach=", ref s1, true,
                ref s2, ref wasReadingError, 2, out stArray, ref txt, ref bytesCount);
      if (!ok)
        return txt;

      Names = stArray;
      lbl = "River Reach " + Names[0] + "," + Names[1];

      try
      {
        ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, "Reach XY=", ref s1, false,
          ref s2, ref wasReadingError, 1, out stArray, out fa, ref txt, ref bytesCount);
        if (!ok)
          return txt;
        nVertices = (int)fa[0];

        Vertices = new PointL[nVertices];
        // Vertices come two per line (four values of width 16); an odd final vertex gets a line of
        // two values. For 5 vertices, lines at ixy 0, 2 and 4 read 4, 4 and 2 values.
        int nXY0 = 4;
        for (int ixy = 0; ixy < nVertices; ixy += 2)
        {
          if (ixy + 1 == nVertices)
            nXY0 = 2;
          HECRAS4p10_File.ReadValuesFx(reader, lbl, 16, nXY0, ref wasReadingError,
            out stArray, out fa, ref txt, ref bytesCount);
          for (int i = ixy, j = 0; j < nXY0; i++, j += 2)
            Vertices[i] = new PointL(fa[j + 0], fa[j + 1]);
        }
        VerticesPL = new PolylineL(Vertices);
        // Chainages are computed right after reading, so they reflect the file coordinates with no
        // offset.
        ChainagesFromXY = VerticesPL.GetPerimeterAtVertices();


        //Rch Text X Y        =-258.221843963 ,1177.99582637 , Text Position
        ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, "Rch Text X Y=", ref s1, false,
          ref s2, ref wasReadingError, 2, out stArray, out fa, ref txt, ref bytesCount);
        if (!ok)
          return txt;
        ReachTextXY = fa;

        //Reverse River Text  = 0,Alt Names=0
        ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, "Reverse River Text=", ref s1, false,
          ref s2, ref wasReadingError, 1, out stArray, out fa, ref txt, ref bytesCount);
        if (!ok)
          return txt;
        ReverseRiverText = (int)fa[0];

        //Reach Upstream Storage Area=SA/2Conn1          ,                               ,
        //Reach Downstream Storage Area=SA/2Conn1          ,                               ,

        string[] arrLbl_SA = new string[] { 
          "Reach Upstream Storage Area",
          "Reach Downstream Storage Area"};
        // Both storage area lines are optional, but upstream must come before downstream. After
        // reading upstream, the next line is checked again for the downstream label.
        bool[] ok2 = HECRAS4p10_File.ReadStringAfterEq(reader, arrLbl_SA, out s1, ref s2, ref wasReadingError, ref bytesCount);

        if (ok2[0])
        {
          ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, arrLbl_SA[0] + "=", ref s1, ok2[0],
            ref s2, ref wasReadingError, 1, out stArray, ref txt, ref bytesCount);
          if (!ok)
            return txt;
          // Only the first comma-separated value is kept, and Write outputs just that name.
          ReachUpstrSA = stArray[0];
          ok2 = HECRAS4p10_File.ReadStringAfterEq(reader, arrLbl_SA, out s1, ref s2, ref wasReadingError, ref bytesCount);
        }
        if (ok2[1])
        {
          ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, arrLbl_SA[1] + "=", ref s1, ok2[1],
            ref s2, ref wasReadingError, 1, out stArray, ref txt, ref bytesCount);
          if (!ok)
            return txt;
          ReachDnstrSA = stArray[0];
        }
      }
      #region Catch
      catch (Exception myEx)
      {
        txt = txt + Environment.NewLine + "  Error while reading the file. " + myEx.Message
          + " => River Reach parameters not read completely.";
      }
      #endregion Catch
      return txt;
    }
    public bool Write(StreamWriter writer)
    {
      bool ok = true;
      try
      {
        // Names must be non-null here, or the PadRight call throws and Write returns false.
        writer.WriteLine("River Reach=" + Names[0].PadRight(16) + "," + Names[1].PadRight(16));
        writer.WriteLine("Reach XY= " + nVertices.ToString("0", CultureInfo.InvariantCulture) + " ");
        string str;

        // Writes two X/Y pairs per row, each value padded to 16, the same layout Read parses.
        for (int i = 0; i < nVertices; i += 2)
        {
          str = "";
          for (int j = i; j - i <= 1 && j < nVertices; j++)
            str = str +
              HECRAS4p10_File.ValueToString(Vertices[j].X).PadLeft(16) +
              HECRAS4p10_File.ValueToString(Vertices[j].Y).PadLeft(16);
          writer.WriteLine(str);
        }

        writer.WriteLine("Rch Text X Y=" +
          ReachTextXY[0].ToString("0.#######", CultureInfo.InvariantCulture) + "," + ReachTextXY[1].ToString("0.#######", CultureInfo.InvariantCulture));

        str = "Reverse River Text=";
        // Non-negative values get a leading space, giving "Reverse River Text= 0 ".
        if (ReverseRiverText >= 0)
          str += " ";
        str += ReverseRiverText.ToString("0", CultureInfo.InvariantCulture) + " ";
        writer.WriteLine(str);
        //Reach Upstream Storage Area=AB/JA               ,                               ,
        //Reach Downstream Storage Area=D19/D20             

        if (ReachUpstrSA.Length > 0)
          writer.WriteLine("Reach Upstream Storage Area=" + ReachUpstrSA);
        if (ReachDnstrSA.Length > 0)
          writer.WriteLine("Reach Downstream Storage Area=" + ReachDnstrSA);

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
    /// Builds the polyline on first use, recomputes the vertex chainages and shifts them by
    /// chainage0 when it is non-zero. Returns the value at the last vertex, so nVertices must be at
    /// least 1.
    /// </summary>
    public double GetChainagesFromXY(double chainage0)
    {
      if (VerticesPL == null)
        VerticesPL = new PolylineL(Vertices);
      ChainagesFromXY = VerticesPL.GetPerimeterAtVertices();
      if (chainage0 != 0)
        ChainagesFromXY = Math1D.AddOffset(ChainagesFromXY, chainage0);

      return ChainagesFromXY[nVertices-1];
    }

    /// <summary>
    /// Returns an empty string if either array is null. Otherwise it returns one message per reach
    /// end claimed by a second junction.
    /// </summary>
    public static string FindJunctionIndexes(HECRAS4p10_RiverReach[] riverReaches, HECRAS4p10_Junction[] junctions)
    {
      string txt = "";
      if (junctions != null && riverReaches != null)
      {
        int j, i, jr, ju;
        for (j = 0; j < junctions.Length; j++)
        {
          for (i = 0; i < junctions[j].nUpRiverReaches; i++)
          {
            // An index of -1 means the junction lists no reach in that slot, and it is skipped.
            if (junctions[j].UpRiverReachesIndex[i] > -1)
            {
              ju = junctions[j].UpRiverReachesIndex[i];
              // A reach flowing into junction j has its downstream end there. The first junction
              // to claim an end keeps it, and later claims only add a message. kJunctions must be
              // -1 before the call, or a repeat call reports every link as a duplicate.
              if (riverReaches[ju].kJunctions[1] == -1)
                riverReaches[ju].kJunctions[1] = j;
              else
                txt = txt + Environment.NewLine + "Downstream end of River= " + riverReaches[ju].Names[0] + ", Reach= " + riverReaches[ju].Names[1]
                  + " has duplicated connection in Junctions " + junctions[j].Name + " and " + junctions[riverReaches[ju].kJunctions[1]].Name + ".";
            } 
          }
          for (i = 0; i < junctions[j].nDnRiverReaches; i++)
          {
            if (junctions[j].DnRiverReachesIndex[i] > -1)
            {
              jr = junctions[j].DnRiverReachesIndex[i];
              // A reach leaving junction j has its upstream end there, stored in kJunctions[0].
              if (riverReaches[jr].kJunctions[0] == -1)
                riverReaches[jr].kJunctions[0] = j;
              else
                txt = txt + Environment.NewLine + "Upstream end of River= " + riverReaches[jr].Names[0] + ", Reach= " + riverReaches[jr].Names[1]
                  + " has duplicated connection in Junctions " + junctions[j].Name + " and " + junctions[riverReaches[jr].kJunctions[0]].Name + ".";
            } 
          }
        }
      }
      return txt;
    }
  }
}
