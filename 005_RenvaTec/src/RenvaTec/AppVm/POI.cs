/*
 * Describes a point of interest: a name, a centre point cp and a min/max box, each held as an x,y
 * pair parsed from a seven-field comma line. Given an existing file path instead, the constructor
 * takes cp from the first line starting with '0' and uses that same point as the box. loadTxt then
 * reads the file's timing lines into pec and its outlines into course, stored as offsets from cp.
 */
using QuavoZa;
using TellaVia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace RenvaTec.AppVm
{
	public class POI
	{
		public string name = "";
		public double[] cp;
		public double[] min;
		public double[] max;

		public List<List<float[]>> course = new List<List<float[]>>();
		public List<string> pec { get; private set; } = new List<string>();

		/// <summary>
		/// Builds a POI named unkown.txt, centred on the given point, with a box from 0,0 to 0,0.
		/// </summary>
		public static POI UnkownPOI(double lonxDeg, double latyDeg)
		{
			return new POI("unkown.txt," + lonxDeg.ToString() + "," + latyDeg.ToString() + ",0,0,0,0");
		}

		public static List<string> UnkownPOILines(double lonxDeg, double latyDeg)
		{
			return new List<string>()
			{
				 ";cp," + lonxDeg.ToString() + "," + latyDeg.ToString()
				, "0,0,0,0,0"
			};

		}
		public POI(string lineOrPath)
		{
			var line = "";
			List<string> txtLines = null;

			// とりあえず nmea txt
			if (File.Exists(lineOrPath)) {
				using (var fs = new FileStream(lineOrPath, FileMode.Open, FileAccess.Read))
				using (var sr = new StreamReader(fs)) {

					txtLines = new List<string>();
					while (!sr.EndOfStream) {
						var txt = sr.ReadLine();
						txtLines.Add(txt);
						// The first line beginning with '0' needs at least three fields. Its
						// second and third fields become cp, min and max alike.
						if (line.Length == 0 && txt != null && txt.Length > 0 && txt[0] == '0') {
							var splitted = txt.Split(',');
							line = lineOrPath + "," + splitted[1] + "," + splitted[2] + "," + splitted[1] + "," + splitted[2] + "," + splitted[1] + "," + splitted[2];
						}
					}

					if (line.Length == 0) {
						throw new FormatException("nolines");
					}
				}
			}
			else {
				line = lineOrPath;
			}

			if (line == null) {
				throw new FormatException("line null");
			}
			if (line.Length == 0) {
				throw new FormatException("line length 0 : " + line + " // " + lineOrPath);
			}

			var splits = line.Split(',');

			if (splits.Length < 7) {
				throw new FormatException("line lt 7");
			}

			name = splits[0];

			cp = new double[2];
			cp[0] = Convert.ToDouble(splits[1]);
			cp[1] = Convert.ToDouble(splits[2]);

			min = new double[2];
			min[0] = Convert.ToDouble(splits[3]);
			min[1] = Convert.ToDouble(splits[4]);

			max = new double[2];
			max[0] = Convert.ToDouble(splits[5]);
			max[1] = Convert.ToDouble(splits[6]);

			// Corners are swapped per axis so that min is never greater than max; x values 5 and 2
			// become min 2, max 5.
			for (var i = 0; i < 2; i += 1) {
				if (min[i] > max[i]) {
					var left = min[i];
					min[i] = max[i];
					max[i] = left;
				}
			}

			// The file's timing lines and outlines; the outlines are offsets from cp, so they
			// are read once cp is set.
			if (txtLines != null) {
				this.loadTxt(txtLines);
			}
		}

		public void loadTxt(List<string> lines)
		{
			// Before the first empty line, lines starting with one or two digits and a comma go to
			// pec. Each empty line ends the current outline and starts a new section.
			var pecPtn = new Regex(@"^[0-9]{1,2},");
			int section = 0;
			List<float[]> curCourseList = new List<float[]>();
			foreach (var line in lines) {
				if (pecPtn.IsMatch(line) && section == 0) {
					pec.Add(line);
				}
				else if (line.Length == 0) {
					section += 1;
					if (curCourseList.Count > 0) {
						course.Add(curCourseList);
					}
					curCourseList = new List<float[]>();
				}
				else if (section > 0) {
					var posSplit = line.Split(',');
					// Only two-field lines count as outline points, and lines whose numbers fail
					// to parse are skipped.
					if (posSplit.Length == 2) {
						try {
							var posx = Convert.ToDouble(posSplit[0]);
							var posy = Convert.ToDouble(posSplit[1]);

							var x = FLSingleton.getLineLengthDeg(this.cp[0], this.cp[1], posx, this.cp[1]);
							var y = FLSingleton.getLineLengthDeg(this.cp[0], this.cp[1], this.cp[0], posy);

							// An offset is made negative when the point lies below cp on that
							// axis.
							if (this.cp[0] > posx) {
								x *= -1;
							}
							if (this.cp[1] > posy) {
								y *= -1;
							}

							var xy = new float[] { (float)x, (float)y };
							curCourseList.Add(xy);
						}
						catch (Exception) { }
					}
				}
			}

			// The last outline has no empty line after it to close it, so it is added here.
			if (curCourseList.Count > 0) {
				course.Add(curCourseList);
			}
		}
	}
}
