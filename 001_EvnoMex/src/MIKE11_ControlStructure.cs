namespace EvnoMex
{
    /// <summary>
    /// One MIKE11 control structure of Param_NoGates equal gates.
    /// </summary>
    public class MIKE11_ControlStructure
    {
        /// <summary>
        /// Gate type, 0 to 4; 2 is the discharge type and 3 the radial gate.
        /// </summary>
        public int Param_GateType;
        public int Param_NoGates;
        public double Param_GateWidth, Param_GateHeight;
        public double Param_SillLevel;
        public double Param_MaxValue;
        /// <summary>
        /// Radial gate parameters; [1] is the trunnion height.
        /// </summary>
        public double[] radialGateParam;

        //-----------------------------------------------------
        //begin constructors ... ... ...
        //-----------------------------------------------------
        public MIKE11_ControlStructure()
        {
            Param_GateType = 0;
            Param_NoGates = 1;
            Param_GateWidth = 0;
            Param_GateHeight = 0;
            Param_SillLevel = 0;
            Param_MaxValue = 0;
            radialGateParam = new double[2];
        }
    }
}
