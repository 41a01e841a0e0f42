namespace EvnoMex
{
    /// <summary>
    /// One MIKE11 culvert of one or more equal barrels.
    /// </summary>
    public class MIKE11_Culvert
    {
        /// <summary>
        /// 0 rectangular, 1 circular, 2 irregular level-width, 3 irregular cross-section.
        /// </summary>
        public int geometryType;
        public double rectangularWidth, rectangularHeight;
        public double circularDiameter;
        public double length;
        public double mannings_n;
        public double upStreamInvert, dnStreamInvert;
        /// <summary>
        /// Number of barrels.
        /// </summary>
        public int number;

        //-----------------------------------------------------
        //begin constructors ... ... ...
        //-----------------------------------------------------
        public MIKE11_Culvert()
        {
            geometryType = 0;
            rectangularWidth = 0;
            rectangularHeight = 0;
            circularDiameter = 0;
            length = 0;
            mannings_n = 0;
            upStreamInvert = 0;
            dnStreamInvert = 0;
            number = 1;
        }

        /// <summary>
        /// Name of geometryType, or "unknown".
        /// </summary>
        public string GetGeometryTypeS()
        {
            switch (geometryType)
            {
                case 0: return "rectangular";
                case 1: return "circular";
                case 2: return "irregular level-width";
                case 3: return "irregular cross-section";
                default: return "unknown";
            }
        }
    }
}
