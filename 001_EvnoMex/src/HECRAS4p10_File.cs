using System;
using System.Globalization;
using System.IO;

namespace EvnoMex
{
    /// <summary>
    /// Text helpers shared by the record classes of a HEC-RAS 4.10 geometry file. Reads keep a
    /// one-line look-ahead: a line read to test it against labels and not used stays pending in
    /// `line` (with `pending` true), and the next read takes it instead of a new line.
    /// </summary>
    public static class HECRAS4p10_File
    {
        /// <summary>
        /// Fixed-width values fill lines of 80 characters: ten of width 8, five of width 16.
        /// </summary>
        const int LineWidth = 80;

        //==========================================================================
        // Reading
        //==========================================================================
        /// <summary>
        /// Takes the pending line, or reads a new one, and tells which label it carries: the text
        /// before its first '=' (the whole line if it has none) equals that label. A matched line
        /// is used up and returned in lineLabel; a line that matches none stays pending.
        /// </summary>
        public static bool[] ReadStringAfterEq(StreamReader reader, string[] labels, out string lineLabel,
            ref string line, ref bool pending, ref long bytesCount)
        {
            bool[] found = new bool[labels.Length];
            lineLabel = NextLine(reader, ref line, ref pending, ref bytesCount);
            if (lineLabel == null)
                return found;
            int eq = lineLabel.IndexOf('=');
            string head = (eq < 0 ? lineLabel : lineLabel.Substring(0, eq)).Trim();
            for (int i = 0; i < labels.Length; i++)
                found[i] = head.Equals(labels[i].Trim(), StringComparison.OrdinalIgnoreCase);
            pending = Array.IndexOf(found, true) < 0;
            return found;
        }

        /// <summary>
        /// Reads the comma-separated values of a labelled line into exactly n trimmed fields
        /// (missing ones empty, extra ones dropped); a single text value (n = 1) is the whole text,
        /// commas and all. With found set, lineLabel was already matched by ReadStringAfterEq: its
        /// values are the text after its first '=' and label is not checked. Otherwise the pending
        /// or next line must start with label, and the values follow it; if not, a message naming
        /// descr is added and false is returned.
        /// </summary>
        public static bool ReadValuesAfterLabel(StreamReader reader, string descr, string label, ref string lineLabel,
            bool found, ref string line, ref bool pending, int n, out string[] sValues, ref string msg, ref long bytesCount)
        {
            return ReadFieldsAfterLabel(reader, descr, label, ref lineLabel, found, ref line, ref pending, n, n > 1,
                out sValues, ref msg, ref bytesCount);
        }

        static bool ReadFieldsAfterLabel(StreamReader reader, string descr, string label, ref string lineLabel,
            bool found, ref string line, ref bool pending, int n, bool split, out string[] sValues, ref string msg,
            ref long bytesCount)
        {
            sValues = new string[n];
            string text;
            if (found)
            {
                int eq = lineLabel.IndexOf('=');
                text = lineLabel.Substring(eq + 1);
            }
            else
            {
                lineLabel = NextLine(reader, ref line, ref pending, ref bytesCount);
                pending = false;
                if (lineLabel == null || !lineLabel.StartsWith(label, StringComparison.Ordinal))
                {
                    msg += Environment.NewLine + "  " + descr + ": line starting with '" + label + "' not found" +
                        (lineLabel == null ? " before the end of the file." : ", found '" + lineLabel + "'.");
                    return false;
                }
                text = lineLabel.Substring(label.Length);
            }
            string[] fields = split ? text.Split(',') : new[] { text };
            for (int i = 0; i < n; i++)
                sValues[i] = i < fields.Length ? fields[i].Trim() : "";
            return true;
        }

        /// <summary>As ReadValuesAfterLabel, with the fields parsed as floats; a blank field is NaN.</summary>
        public static bool ReadValuesAfterLabel(StreamReader reader, string descr, string label, ref string lineLabel,
            bool found, ref string line, ref bool pending, int n, out string[] sValues, out float[] values, ref string msg,
            ref long bytesCount)
        {
            bool ok = ReadFieldsAfterLabel(reader, descr, label, ref lineLabel, found, ref line, ref pending, n, true,
                out sValues, ref msg, ref bytesCount);
            values = ok ? ParseFloats(sValues, descr, ref msg) : new float[n];
            return ok;
        }

        /// <summary>As ReadValuesAfterLabel, with the fields parsed as doubles; a blank field is NaN.</summary>
        public static bool ReadValuesAfterLabel(StreamReader reader, string descr, string label, ref string lineLabel,
            bool found, ref string line, ref bool pending, int n, out string[] sValues, out double[] values, ref string msg,
            ref long bytesCount)
        {
            bool ok = ReadFieldsAfterLabel(reader, descr, label, ref lineLabel, found, ref line, ref pending, n, true,
                out sValues, ref msg, ref bytesCount);
            values = ok ? ParseDoubles(sValues, descr, ref msg) : new double[n];
            return ok;
        }

        /// <summary>As ReadValuesAfterLabel, with the fields parsed as integers; a blank field is 0.</summary>
        public static bool ReadValuesAfterLabel(StreamReader reader, string descr, string label, ref string lineLabel,
            bool found, ref string line, ref bool pending, int n, out string[] sValues, out int[] values, ref string msg,
            ref long bytesCount)
        {
            bool ok = ReadFieldsAfterLabel(reader, descr, label, ref lineLabel, found, ref line, ref pending, n, true,
                out sValues, ref msg, ref bytesCount);
            values = new int[n];
            for (int i = 0; ok && i < n; i++)
                if (sValues[i].Length > 0 && !int.TryParse(sValues[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out values[i]))
                    msg += NotParsed(descr, sValues[i]);
            return ok;
        }

        /// <summary>As ReadValuesAfterLabel, with the fields parsed as booleans ("True"/"False" or "T"/"F").</summary>
        public static bool ReadValuesAfterLabel(StreamReader reader, string descr, string label, ref string lineLabel,
            bool found, ref string line, ref bool pending, int n, out string[] sValues, out bool[] values, ref string msg,
            ref long bytesCount)
        {
            bool ok = ReadFieldsAfterLabel(reader, descr, label, ref lineLabel, found, ref line, ref pending, n, true,
                out sValues, ref msg, ref bytesCount);
            values = ok ? ParseBools(sValues) : new bool[n];
            return ok;
        }

        /// <summary>
        /// Reads n fixed-width values over one or more new lines, LineWidth / width to a line. A
        /// blank field, or one past the end of a short line, is NaN. Returns false at the end of
        /// the file.
        /// </summary>
        public static bool ReadValuesFx(StreamReader reader, string descr, int width, int n, ref bool pending,
            out string[] sValues, out float[] values, ref string msg, ref long bytesCount)
        {
            bool ok = ReadFields(reader, descr, width, n, ref pending, out sValues, ref msg, ref bytesCount);
            values = ParseFloats(sValues, descr, ref msg);
            return ok;
        }

        /// <summary>As the float form, for values that need double precision (coordinates).</summary>
        public static bool ReadValuesFx(StreamReader reader, string descr, int width, int n, ref bool pending,
            out string[] sValues, out double[] values, ref string msg, ref long bytesCount)
        {
            bool ok = ReadFields(reader, descr, width, n, ref pending, out sValues, ref msg, ref bytesCount);
            values = ParseDoubles(sValues, descr, ref msg);
            return ok;
        }

        /// <summary>
        /// Reads n space-separated T/F flags from a new line, as the Permanent Ineff line is
        /// written.
        /// </summary>
        public static bool ReadValuesSp(StreamReader reader, string descr, int n, ref bool pending,
            out string[] sValues, out bool[] values, ref string msg, ref long bytesCount)
        {
            pending = false;
            string s = reader.ReadLine();
            sValues = new string[n];
            if (s == null)
            {
                msg += Environment.NewLine + "  " + descr + ": end of the file before " + n + " values.";
                values = new bool[n];
                return false;
            }
            bytesCount += s.Length + Environment.NewLine.Length;
            string[] fields = s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < n; i++)
                sValues[i] = i < fields.Length ? fields[i] : "";
            values = ParseBools(sValues);
            return true;
        }

        static string NextLine(StreamReader reader, ref string line, ref bool pending, ref long bytesCount)
        {
            if (!pending)
            {
                line = reader.ReadLine();
                if (line != null)
                    bytesCount += line.Length + Environment.NewLine.Length;
            }
            return line;
        }

        static bool ReadFields(StreamReader reader, string descr, int width, int n, ref bool pending,
            out string[] sValues, ref string msg, ref long bytesCount)
        {
            pending = false;
            sValues = new string[n];
            int perLine = LineWidth / width;
            for (int i = 0; i < n; i += perLine)
            {
                string s = reader.ReadLine();
                if (s == null)
                {
                    msg += Environment.NewLine + "  " + descr + ": end of the file before " + n + " values.";
                    for (int k = i; k < n; k++)
                        sValues[k] = "";
                    return false;
                }
                bytesCount += s.Length + Environment.NewLine.Length;
                for (int k = i, p = 0; k < n && k < i + perLine; k++, p += width)
                    sValues[k] = p < s.Length ? s.Substring(p, Math.Min(width, s.Length - p)).Trim() : "";
            }
            return true;
        }

        static float[] ParseFloats(string[] sValues, string descr, ref string msg)
        {
            float[] values = new float[sValues.Length];
            for (int i = 0; i < sValues.Length; i++)
            {
                values[i] = float.NaN;
                if (sValues[i].Length > 0 && !float.TryParse(sValues[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    values[i] = float.NaN;
                    msg += NotParsed(descr, sValues[i]);
                }
            }
            return values;
        }

        static double[] ParseDoubles(string[] sValues, string descr, ref string msg)
        {
            double[] values = new double[sValues.Length];
            for (int i = 0; i < sValues.Length; i++)
            {
                values[i] = double.NaN;
                if (sValues[i].Length > 0 && !double.TryParse(sValues[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    values[i] = double.NaN;
                    msg += NotParsed(descr, sValues[i]);
                }
            }
            return values;
        }

        static bool[] ParseBools(string[] sValues)
        {
            bool[] values = new bool[sValues.Length];
            for (int i = 0; i < sValues.Length; i++)
                values[i] = sValues[i].Equals("T", StringComparison.OrdinalIgnoreCase) ||
                    sValues[i].Equals("True", StringComparison.OrdinalIgnoreCase);
            return values;
        }

        static string NotParsed(string descr, string field)
        {
            return Environment.NewLine + "  " + descr + ": value '" + field + "' not parsed.";
        }

        //==========================================================================
        // Writing
        //==========================================================================
        /// <summary>
        /// Writes n values in fields of the given width, LineWidth / width to a line, as
        /// ReadValuesFx reads them. NaN is written blank.
        /// </summary>
        public static void WriteValuesFx(StreamWriter writer, int width, int n, float[] values)
        {
            int perLine = LineWidth / width;
            for (int i = 0; i < n; i += perLine)
            {
                string s = "";
                for (int k = i; k < n && k < i + perLine; k++)
                    s += float.IsNaN(values[k]) ? new string(' ', width) : Math0D.ToStringPad(values[k], width - 2, 0, width);
                writer.WriteLine(s);
            }
        }

        /// <summary>Joins the fields with commas; a null field is written empty.</summary>
        public static string ToStringCom(string[] values)
        {
            return string.Join(",", values);
        }

        /// <summary>
        /// The fields from index start on, each after a comma, to follow a field written before
        /// them: "Name" + ToStringCom(fields, 1) gives the line that ToStringCom(fields) would.
        /// </summary>
        public static string ToStringCom(string[] values, int start)
        {
            string s = "";
            for (int i = start; i < values.Length; i++)
                s += "," + values[i];
            return s;
        }

        /// <summary>Joins the values with commas; NaN is written empty.</summary>
        public static string ToStringCom(float[] values)
        {
            string[] s = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
                s[i] = ValueToString(values[i]);
            return ToStringCom(s);
        }

        /// <summary>
        /// The shortest text that reads back to the value: a float passed as a double is written
        /// as the float it was (1.1f gives "1.1"). NaN is written empty.
        /// </summary>
        public static string ValueToString(double value)
        {
            if (double.IsNaN(value))
                return "";
            float f = (float)value;
            if (f == value)
                return f.ToString("R", CultureInfo.InvariantCulture);
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
