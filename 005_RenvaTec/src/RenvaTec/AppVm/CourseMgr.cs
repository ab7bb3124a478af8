/*
 * Loads points of interest from text lines, one POI per non-empty line, and throws FormatException
 * when none are found. getPoiList keeps the POIs within limitMetric of a given position and
 * returns them nearest first.
 */
using System;

using System.Collections.Generic;

using System.Linq;





namespace RenvaTec.AppVm {
	public class CourseMgr {

		public List<POI> pois { get; private set; } = new List<POI>();

		public CourseMgr(List<string> lines) {

			int pointCount = 0;

			foreach (string line in lines) {

				if (line.Length == 0) {

					continue;

				}

				pois.Add(new POI(line));

				pointCount++;

			}

			if (pointCount == 0) {

				throw new FormatException("CourseMgr lines zero.");

			}

		}



		public List<POI> getPoiList(double lonxDeg, double latyDeg, float limitMetric) {

			var tmpList = new List<POI>();

			foreach (var poi in pois) {

				var len = TellaVia.FLSingleton.getLineLengthDeg(lonxDeg, latyDeg, poi.cp[0], poi.cp[1]);

				// Names containing "okegawa" count as 10% farther, but only for this filter; the
				// sort below uses the unscaled length.
				if (poi.name.Contains("okegawa")) {

					len *= 1.1;

				}

				if (len > limitMetric) { continue; }

				tmpList.Add(poi);

			}

			var retList = new List<POI>();

			foreach (var poi in tmpList.OrderBy(s => (TellaVia.FLSingleton.getLineLengthDeg(s.cp[0], s.cp[1], lonxDeg, latyDeg)))) {

				retList.Add(poi);

			}

			return retList;

		}

	}

}
