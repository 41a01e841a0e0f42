namespace EvnoMex
{
    /// <summary>
    /// One MIKE11 branch: a polyline of nP points with a chainage at each, and optional links of
    /// its upstream and downstream ends to other branches.
    /// </summary>
    public class MIKE11_Branch
    {
        public string Name;
        public string TopoId;
        public int nP;
        public double[] Px, Py;
        /// <summary>
        /// True where the point's chainage is given by the user and not computed from the line.
        /// </summary>
        public bool[] PokUserDefined;
        public double[] PChainage;
        //---
        /// <summary>
        /// The upstream end is linked to branch BranchNameConnUp at chainage BranchChainConnUp.
        /// </summary>
        public bool OkConnUp;
        public string BranchNameConnUp;
        public double BranchChainConnUp;
        /// <summary>
        /// The downstream end is linked to branch BranchNameConnDn at chainage BranchChainConnDn.
        /// </summary>
        public bool OkConnDn;
        public string BranchNameConnDn;
        public double BranchChainConnDn;

        //-----------------------------------------------------
        //begin constructors ... ... ...
        //-----------------------------------------------------
        public MIKE11_Branch()
        {
            Name = "";
            TopoId = "";
            nP = 0;
            Px = new double[0];
            Py = new double[0];
            PokUserDefined = new bool[0];
            PChainage = new double[0];
            //---
            OkConnUp = false;
            BranchNameConnUp = "";
            BranchChainConnUp = 0;
            OkConnDn = false;
            BranchNameConnDn = "";
            BranchChainConnDn = 0;
        }
    }
}
