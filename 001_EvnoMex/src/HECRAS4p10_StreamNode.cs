/*
 * Keeps the values of one Stream Node= line and writes them back, comma-joined after the same
 * label and followed by a blank line.
 */
using System.Linq;

namespace EvnoMex
{
    /// <summary>Stream Node</summary>
    public class HECRAS4p10_StreamNode
    {
        /// <summary>
        /// Read replaces this array with the helper's output, and its default length of five sets
        /// how many values are requested.
        /// </summary>
        public string[] Header;
        //==========================================================================
        // Constructor
        //==========================================================================
        /// <summary>Constructor</summary>
        public HECRAS4p10_StreamNode()
        {
            // Default values
            Header = new string[5];
        }
        //==========================================================================
        // Read / Write
        //==========================================================================
        /// <summary>Read Stream Node from reader</summary>
        public string Read(System.IO.StreamReader reader, string s1, ref long bytesCount)
        {
            // Both exits return the same s, so a failed lookup shows only in the returned text.
            string s = "";
            string s00 = ""; bool s00Empty = false;
            // Stream Node (name)
            if (!HECRAS4p10_File.ReadValuesAfterLabel(reader, s1, "Stream Node=", ref s1, true, ref s00, ref s00Empty, Header.Length, out Header, ref s, ref bytesCount))
                return s;
            return s;
        }

        /// <summary>Write Stream Node to writer</summary>
        public bool Write(System.IO.StreamWriter writer)
        {
            bool r0 = true;
            try
            {
                // Any exception while writing makes the method return false.
                writer.WriteLine("Stream Node=" + HECRAS4p10_File.ToStringCom(Header));
                writer.WriteLine();
                writer.Flush();
            }
            catch
            {
                r0 = false;
            }
            return r0;
        }
    }
}
