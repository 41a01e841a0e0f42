namespace EvnoMex
{
    /// <summary>
    /// One MIKE11 bridge: the upstream and downstream profiles with markers, the FHWA and USBPR
    /// loss data and the overflow data.
    /// </summary>
    public class MIKE11_Bridge
    {
        /// <summary>
        /// Upstream profile of nXZResMark points: station, level and marker (1 left end, 3 right
        /// end).
        /// </summary>
        public int nXZResMark;
        public double[] aXZResMarkX, aXZResMarkZ;
        public int[] aXZResMarkM;
        /// <summary>
        /// Downstream profile, as the upstream one. Not used when geoFHW_UseSlope is set.
        /// </summary>
        public int nXZResMarkDown;
        public double[] aXZResMarkDownX, aXZResMarkDownZ;
        public int[] aXZResMarkDownM;
        //---
        public double geoFHW_OneWaterLength;
        /// <summary>
        /// When set, the downstream profile is the upstream one lowered by geoFHW_Slope times
        /// overflowLength.
        /// </summary>
        public bool geoFHW_UseSlope;
        public double geoFHW_Slope;
        //---
        /// <summary>
        /// Waterway blocked by piers, as a ratio.
        /// </summary>
        public double lossFHWA_PierBp, lossUSBPR_PierBp;
        /// <summary>
        /// Resistance type: 0 means the value is Manning's M (1/n), otherwise Manning's n.
        /// </summary>
        public int lossFHWA_ResistType, lossUSBPR_ResistType;
        public double lossFHWA_ResistValue, lossUSBPR_ResistValue;
        //---
        public double overflowLength;
        public double overflowLevelTop;
        public double submergenceLevelBottom;

        //-----------------------------------------------------
        //begin constructors ... ... ...
        //-----------------------------------------------------
        public MIKE11_Bridge()
        {
            nXZResMark = 0;
            aXZResMarkX = new double[0];
            aXZResMarkZ = new double[0];
            aXZResMarkM = new int[0];
            nXZResMarkDown = 0;
            aXZResMarkDownX = new double[0];
            aXZResMarkDownZ = new double[0];
            aXZResMarkDownM = new int[0];
            //---
            geoFHW_OneWaterLength = 0;
            geoFHW_UseSlope = false;
            geoFHW_Slope = 0;
            //---
            lossFHWA_PierBp = 0;
            lossUSBPR_PierBp = 0;
            lossFHWA_ResistType = 0;
            lossUSBPR_ResistType = 0;
            lossFHWA_ResistValue = 0;
            lossUSBPR_ResistValue = 0;
            //---
            overflowLength = 0;
            overflowLevelTop = 0;
            submergenceLevelBottom = 0;
        }
    }
}
