using System;
using System.IO;
using System.Globalization;

namespace EvnoMex {

	/// <summary>
	/// Junction in a HECRAS .g01 file. Read, write, modifiy, display
	/// </summary>
	public class HECRAS4p10_Junction {
		public string Name;// Junct Name=
		public string Desc;// Junct Desc=
		public double[] XY;// Junct X Y & Text X Y=
		public double[] XYtext;
		public int nUpRiverReaches;
		public string[][] UpRiverReaches;// Up River,Reach=
		public int nDnRiverReaches;
		public string[][] DnRiverReaches;// Dn River,Reach=
		public float[] LengthAcross;// Junct L&A=
		public float[] TributaryAngle;// Junct L&A=

		/// <summary>
		/// Read leaves these index arrays at 0. They are meaningful only after they are filled from
		/// FindRiversReachesIndexes or through AddUpRiverReaches and AddDnRiverReaches.
		/// </summary>
		public int[] UpRiverReachesIndex;// index for River Reaches
		public int[] DnRiverReachesIndex;// index for River Reaches
		
		/// <summary>
		/// Constructor with initialization
		/// </summary>
		public HECRAS4p10_Junction() {
			this.Name = "";
			this.Desc = "";
			this.XY = new double[2];
			this.XYtext = new double[2];
			this.nUpRiverReaches = 0;
			// Fixed capacity. A junction holds at most 10 up and 10 down reaches, here, in Read
			// and in the Add methods; an 11th throws IndexOutOfRangeException.
			this.UpRiverReaches = new string[10][];
			this.nDnRiverReaches = 0;
			this.DnRiverReaches = new string[10][];
			// NaN marks lengths and angles not read yet. Read replaces these arrays with ones
			// sized to the reach count.
			this.LengthAcross = Math1D.Uniform(20, float.NaN);
			this.TributaryAngle = Math1D.Uniform(20, float.NaN);
			this.UpRiverReachesIndex=new int[10];
			this.DnRiverReachesIndex = new int[10];
		}
		/// <summary>
		///  Reads all u/s and d/s cross sections, until the end is reached
		/// </summary>
		public string Read(StreamReader reader, string s1, ref long bytesCount) {
			string AllWarnings = "";
			this.Name = s1.Trim();
			string Label = "Junction " + this.Name;//already read

			string[] S;
			string Units = "";
			bool NewUnits = false;

			float[] values;
			double[] values_d;

			//
			//Junct Desc=
			bool ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, Label,
												"Junct Desc=",
												ref s1,//v1.29 read from data
												false, ref Units, ref NewUnits,
												1, out S, ref AllWarnings, ref bytesCount);

			// A missing label stops reading this junction, and the warnings gathered so far are
			// returned. Fields not reached keep their earlier values.
			if (!ok) //return file | do not exit when there is a missing label v1.26
				return AllWarnings;
			this.Desc = S[0];


			//
			//Junct X Y & Text X Y=
			ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, Label,
												"Junct X Y & Text X Y=",
												ref s1,//v1.29 read value from data
												false, ref Units, ref NewUnits,
												4, out S, out  values_d, ref AllWarnings, ref bytesCount);

			if (!ok) //return file | do not exit when there is a missing label v1.26
				return AllWarnings;
			// Four values in file order: junction X, Y, then text X, Y.
			this.XY[0] = values_d[0];
			this.XY[1] = values_d[1];
			this.XYtext[0] = values_d[2];
			this.XYtext[1] = values_d[3];

			string[] labels = new string[2] { "Up River,Reach", "Dn River,Reach" };
			bool[] foundIt = new bool[2] { true, true }; //Exit when reading Labels[0] no more found


			// The loop keeps going while the last label read was an up or down reach. It stops at
			// the first line that is neither, and that line stays in s1 for the L&A reads that
			// follow.
			while (foundIt[0] || foundIt[1]) {
				foundIt = HECRAS4p10_File.ReadStringAfterEq(reader,
																labels,
																out s1,//v1.29 read value from data
																ref Units, ref NewUnits,//v1.27
																ref bytesCount);

				if (foundIt[0]) { //U/S
					this.UpRiverReaches[this.nUpRiverReaches] = new string[2];
					ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, Label,
													labels[0] + "=", ref s1, foundIt[0],
													ref Units, ref NewUnits,
													2, out this.UpRiverReaches[this.nUpRiverReaches], ref AllWarnings, ref bytesCount);

					if (!ok) //return file | do not exit when there is a missing label v1.26
						return AllWarnings;
					this.nUpRiverReaches++;

				} else if (foundIt[1]) { //D/s
					this.DnRiverReaches[this.nDnRiverReaches] = new string[2];
					ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, Label,
													labels[1] + "=", ref s1, foundIt[1],
													ref Units, ref NewUnits,
													2, out this.DnRiverReaches[this.nDnRiverReaches], ref AllWarnings, ref bytesCount);

					if (!ok) //return file | do not exit when there is a missing label v1.26
						return AllWarnings;
					this.nDnRiverReaches++;
				}
			}

			try {
				//v1.29
				int n1 = this.nUpRiverReaches + this.nDnRiverReaches - 1;
				this.LengthAcross = new float[n1]; this.TributaryAngle = new float[n1];
				for (int k = 0; k < n1; k++) {
					//Junc L&A=1000,90
					ok = HECRAS4p10_File.ReadValuesAfterLabel(reader, Label,
													"Junc L&A=", ref s1, false,
													ref Units, ref NewUnits,
													2, out S, out values, ref AllWarnings, ref bytesCount);
					if (!ok) //return file | do not exit when there is a missing label v1.26
						return AllWarnings;
					this.LengthAcross[k] = values[0];
					this.TributaryAngle[k] = values[1];
				}

			} catch (Exception e) {
				AllWarnings = AllWarnings + Environment.NewLine +
					"  Error while reading the file. " + e.Message +
					" => Junction parameters not read completely.";
			} //a try v1.26

			// Several up and several down reaches at the same time are allowed but reported as a
			// warning.
			if (this.nUpRiverReaches > 1 && this.nDnRiverReaches > 1) {
				AllWarnings = AllWarnings + Environment.NewLine +
					"  Warning: " + Label + " has a number of Up River,Reach= " +
					this.nUpRiverReaches.ToString("0") + " and a number of Dn River,Reach= " +
					this.nDnRiverReaches.ToString("0");
			}
			return AllWarnings;
		}
		/// <summary>
		/// Writes all parameters
		/// </summary>
		public bool Write(StreamWriter writer) {
			bool ok = true;
			try {
				// Names are padded to 16 characters to match the fixed-width layout Read expects.
				writer.WriteLine("Junct Name=" + this.Name.PadRight(16));
				writer.WriteLine("Junct Desc=" + this.Desc);
				writer.WriteLine("Junct X Y & Text X Y=" +
					this.XY[0].ToString("0.###########", CultureInfo.InvariantCulture) + "," + this.XY[1].ToString("0.###########", CultureInfo.InvariantCulture) + "," +
					this.XYtext[0].ToString("0.###########", CultureInfo.InvariantCulture) + "," + this.XYtext[1].ToString("0.###########", CultureInfo.InvariantCulture));
				for (int j = 0; j < this.nUpRiverReaches; j++)
					writer.WriteLine("Up River,Reach=" + this.UpRiverReaches[j][0].PadRight(16) + "," + this.UpRiverReaches[j][1].PadRight(16));
				for (int j = 0; j < this.nDnRiverReaches; j++)
					writer.WriteLine("Dn River,Reach=" + this.DnRiverReaches[j][0].PadRight(16) + "," + this.DnRiverReaches[j][1].PadRight(16));

				// The number of L&A lines written follows the array length, not the reach counts.
				for (int j = 0; j < this.LengthAcross.Length; j++)
					writer.WriteLine("Junc L&A=" +
						HECRAS4p10_File.ValueToString(this.LengthAcross[j]) + "," +
						HECRAS4p10_File.ValueToString(this.TributaryAngle[j]));

				writer.WriteLine();
				writer.Flush();
			} catch {
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// Finds indexes of river reaches for *RiversReaches*
		/// </summary>
		public static string FindRiversReachesIndexes(string[][] upDnRiverReaches, int nUpDnRiverReaches, HECRAS4p10_RiverReach[] riverReaches,
						out int[] upDnRiverReachesIndex) {
			string AllWarnings = "";

			upDnRiverReachesIndex = new int[nUpDnRiverReaches];
			for (int j = 0; j < nUpDnRiverReaches; j++) {
				upDnRiverReachesIndex[j] = -1;
				for (int k = 0; k < riverReaches.Length; k++) {
					// Matching is case-insensitive on both river and reach name. The first match
					// wins, and the loop ends by moving k to the end.
					if (riverReaches[k].Names[0].Equals(upDnRiverReaches[j][0], StringComparison.OrdinalIgnoreCase) &&
						riverReaches[k].Names[1].Equals(upDnRiverReaches[j][1], StringComparison.OrdinalIgnoreCase)) {
						upDnRiverReachesIndex[j] = k;
						k = riverReaches.Length;
					}
				}
				// Index -1 means not found and adds one warning line per missing river and reach.
				if (upDnRiverReachesIndex[j] == -1)
					AllWarnings = AllWarnings + Environment.NewLine +
						"River= " + upDnRiverReaches[j][0] + ", Reach= " + upDnRiverReaches[j][1] + " not found.";
			}
			return AllWarnings;
		}
		/// <summary>
		/// Gets length of two river reaches
		/// </summary>
		public float GetLengthAcross(int kRiverReaches1, int kRiverReaches2) {
			float length = float.NaN;
			// NaN is returned for equal or negative indexes.
			if (kRiverReaches1 != kRiverReaches2 && kRiverReaches1 > -1 && kRiverReaches2 > -1) {
				int j1, j2;
				j1 = -1; j2 = -1;
				for (int j = 0; j < this.nUpRiverReaches; j++) {
					if (this.UpRiverReachesIndex[j] == kRiverReaches1) j1 = j;
					if (this.UpRiverReachesIndex[j] == kRiverReaches2) j2 = j;
				}
				// NaN is returned if neither index is among the up reaches.
				if (j1 == -1 && j2 == -1) { return length; }

				// A value is looked up only when exactly one index is an up reach; the other is
				// then searched for among the down reaches.
				if (j1 == -1 || j2 == -1) { // on the other branch
					for (int j = 0; j < this.nDnRiverReaches; j++) {
						if (this.DnRiverReachesIndex[j] == kRiverReaches1) j1 = j;
						if (this.DnRiverReachesIndex[j] == kRiverReaches2) j2 = j;
					}
					if (j1 == -1 || j2 == -1)
						return length;

					// The larger of the two positions selects the entry. For example, positions 0
					// and 1 give LengthAcross[1].
					int j3 = j1 < j2 ? j2 : j1;
					length = this.LengthAcross[j3];
				}
			}
			return length;
		}
		/// <summary>
		/// Adds up river-reaches
		/// </summary>
		public void AddUpRiverReaches(string[] RiverReachesNames, int RiverReachesIndex) {
			// The names are stored as a copy made by Math1D.Copy, and the count grows by one.
			this.UpRiverReaches[this.nUpRiverReaches] = Math1D.Copy(RiverReachesNames);
			this.UpRiverReachesIndex[this.nUpRiverReaches] = RiverReachesIndex;
			this.nUpRiverReaches++;
		}
		/// <summary>
		/// Adds dn river-reaches
		/// </summary>
		public void AddDnRiverReaches(string[] RiverReachesNames, int RiverReachesIndex) {
			this.DnRiverReaches[this.nDnRiverReaches] = Math1D.Copy(RiverReachesNames);
			this.DnRiverReachesIndex[this.nDnRiverReaches] = RiverReachesIndex;
			this.nDnRiverReaches++;
		}
		/// <summary>
		/// Returns index of river-reaches (-1 if not found)
		/// </summary>
		public int FindUpRiverReaches(int RiverReachesIndex) {
			// Only the first position with a matching index is returned.
			int r0 = -1;
			for (int j = 0; j < this.nUpRiverReaches; j++) {
				if (RiverReachesIndex == this.UpRiverReachesIndex[j]) {
					r0 = j;
					j = this.nUpRiverReaches;
				}
			}
			return r0;
		}
		/// <summary>
		/// Returns index of river-reaches (-1 if not found)
		/// </summary>
		public int FindDnRiverReaches(int RiverReachesIndex) {
			int r0 = -1;
			for (int j = 0; j < this.nDnRiverReaches; j++) {
				if (RiverReachesIndex == this.DnRiverReachesIndex[j]) {
					r0 = j;
					j = this.nDnRiverReaches;
				}
			}
			return r0;
		}
		/// <summary>
		/// Adds the reaches of J0 that this junction lacks, comparing by reach index only, not by
		/// name. Lengths and angles of J0 are not merged.
		/// </summary>
		public void MergeRiverReaches(HECRAS4p10_Junction J0) {
			for (int j = 0; j < J0.nUpRiverReaches; j++) {
				if (this.FindUpRiverReaches(J0.UpRiverReachesIndex[j]) == -1)
					this.AddUpRiverReaches(J0.UpRiverReaches[j], J0.UpRiverReachesIndex[j]);
			}
			for (int j = 0; j < J0.nDnRiverReaches; j++) {
				if (this.FindDnRiverReaches(J0.DnRiverReachesIndex[j]) == -1)
					this.AddDnRiverReaches(J0.DnRiverReaches[j], J0.DnRiverReachesIndex[j]);
			}
		}

		/// <summary>
		/// Finds first Junction with *UpRiversReaches* (else returns -1) ; or *DnRiversReaches* which equals the given index *kRiversReaches*
		/// </summary>
		public static int FindJunctionWithRiversReachesIndex(HECRAS4p10_Junction[] JA, int nJA, int kRiversReaches, bool okUp) {
			// Searches only the first nJA entries of JA. okUp selects between up and down reaches,
			// and the first junction found is returned.
			int k1 = -1;
			for (int j = 0; j < nJA; j++) {
				if ((okUp && JA[j].FindUpRiverReaches(kRiversReaches) > -1) ||
					(!okUp && JA[j].FindDnRiverReaches(kRiversReaches) > -1)) {
					k1 = j;
					j = nJA;//exit for
				}
			}
			return k1;
		}
	}

}
