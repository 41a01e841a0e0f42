namespace EvnoMex
{
    /// <summary>
    /// One MIKE11 pump: its start/stop control and either a constant discharge or a table of
    /// nQDH head differences and discharges.
    /// </summary>
    public class MIKE11_Pump
    {
        /// <summary>
        /// [0] stop level, [1] start level, [2] and [3] times (the importer multiplies them by 60).
        /// </summary>
        public double[] controlParameters;
        /// <summary>
        /// When set, the pump gives the constant PumpData_Discharge; otherwise the dH/q table.
        /// </summary>
        public bool PumpData_okDischarge;
        public double PumpData_Discharge;
        public int nQDH;
        public double[] dH, q;

        //-----------------------------------------------------
        //begin constructors ... ... ...
        //-----------------------------------------------------
        public MIKE11_Pump()
        {
            controlParameters = new double[4];
            PumpData_okDischarge = false;
            PumpData_Discharge = 0;
            nQDH = 0;
            dH = new double[0];
            q = new double[0];
        }
    }
}
