namespace EvnoMex
{
    /// <summary>
    /// One MIKE11 weir. Types 0 and 1 take their profile from a level/width table or from a
    /// cross section; types 2, 3 and 4 from formula parameters.
    /// </summary>
    public class MIKE11_Weir
    {
        public int type;
        /// <summary>
        /// 0 means the geometry is the level/width table; otherwise a cross section.
        /// </summary>
        public int geometryType;
        /// <summary>
        /// Level/width table. The levels are relative to geometryDatum.
        /// </summary>
        public double geometryDatum;
        public double[] geometryLevels, geometryWidths;
        /// <summary>
        /// Type 2: [0] length, [1] width, [2] weir coefficient, [4] height.
        /// </summary>
        public double[] weirFormulaParam;
        /// <summary>
        /// Type 3: [0] length, [1] height, [2] weir coefficient.
        /// </summary>
        public double[] weirFormula2Param;
        /// <summary>
        /// Type 4: [0] length, [1] width, [2] height.
        /// </summary>
        public double[] weirFormula3Param;

        //-----------------------------------------------------
        //begin constructors ... ... ...
        //-----------------------------------------------------
        public MIKE11_Weir()
        {
            type = 0;
            geometryType = 0;
            geometryDatum = 0;
            geometryLevels = new double[0];
            geometryWidths = new double[0];
            weirFormulaParam = new double[5];
            weirFormula2Param = new double[3];
            weirFormula3Param = new double[3];
        }
    }
}
